/*
 * A serializable border description (type, thickness and color) whose Has flags mark which fields
 * a partial update carries, so UpdateInfos copies only those fields onto an existing instance.
 * ShouldSerialize keeps the flags out of the serialized form, and Clone returns a shallow copy.
 */
using System;
using System.Runtime.Serialization;

namespace NorreTra.Common
{
    [Serializable]
    [DataContract]
    public class BorderInfo : ICloneable
    {
        /// <summary>
        /// Defaults are no border, thickness 3 and color 0. All Has flags start false.
        /// </summary>
        public BorderInfo()
        {
            this.borderType = BorderType.None;
            this.borderThickness = 3;
            this.borderColor = 0;
        }
        #region Properties
        [DataMember(IsRequired = true)]
        public BorderType borderType { get; set; }
        [DataMember(IsRequired = true)]
        public int borderThickness { get; set; }
        [DataMember(IsRequired = true)]
        public uint borderColor { get; set; }

        /// <summary>
        /// A null info is ignored. Each field is copied only when its Has flag on info is true, so
        /// an update with every flag false changes nothing. UniqueID is never copied.
        /// </summary>
        public void UpdateInfos(BorderInfo info)
        {
            if (info == null)
                return;

            if (info.HasType)
                this.borderType = info.borderType;
            if (info.HasColor)
                this.borderColor = info.borderColor;
            if (info.HasThickness)
                this.borderThickness = info.borderThickness;
        }

        [DataMember]
        public Guid UniqueID { get; set; }

        public bool HasType { get; set; }
        public bool HasColor { get; set; }
        public bool HasThickness { get; set; }

        /// <summary>
        /// Returns false for any name starting with "Has", so HasType, HasColor and HasThickness
        /// are dropped from the serialized form. Every other name gets true.
        /// </summary>
        public bool? ShouldSerialize(string fieldName)
        {
            return !fieldName.StartsWith("Has");
        }
        #endregion

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
