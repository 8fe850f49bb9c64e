/*
 * Describes a display source for XmlSerializer and DataContractSerializer. The base class carries
 * the common settings, and each subclass overrides the read-only Type and adds its own members,
 * all under the root element name SourceInfo. Setters of several subclass members also raise a
 * matching Has flag, so an object records which of those members were assigned. Update merges
 * another object into this one by reflection, using those flags, null checks and default checks to
 * decide which members were given.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace NorreTra.Common
{
    [XmlInclude(typeof(SourceApplicationInfo))]
    [XmlInclude(typeof(SourceImageInfo))]
    [XmlInclude(typeof(SourceIPInfo))]
    [XmlInclude(typeof(SourceHTMLInfo))]
    [XmlInclude(typeof(SourceInputInfo))]
    [XmlInclude(typeof(SourceVideoStreamInfo))]
    [XmlInclude(typeof(SourceVLCInfo))]
    [Serializable]
    [XmlRoot(ElementName = "SourceInfo")]
    [DataContract]
    public class SourceInfo
    {
        
        public enum SourceRotation
        {
            /// <summary>
            /// Member values equal the angle in degrees, so an integer cast gives the rotation
            /// angle directly.
            /// </summary>
            Rotation_None = 0,
            Rotation_90 = 90,
            Rotation_180 = 180,
            Rotation_270 = 270,
            // The callers' other spellings of the same rotations.
            NONE = Rotation_None, none = Rotation_None, ROTATE_90 = Rotation_90, rotate90CW = Rotation_90,
            ROTATE_180 = Rotation_180, rotate180 = Rotation_180, ROTATE_270 = Rotation_270, rotate90CCW = Rotation_270
        }
        public SourceInfo(string name)
        {
            this.SourceName = name;
        }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor; each subclass shown here has
        /// one too.
        /// </summary>
        public SourceInfo()
        {

        }

        /// <summary>
        /// Takes over the settings that info carries, as SetSource sends only the ones given: a
        /// member with a Has flag when the flag is up, a reference or nullable member when it is
        /// not null, any other value when it is not its default; procamps part by part.
        /// </summary>
        public void Update(SourceInfo info)
        {
            Merge(this, info);
        }

        private static void Merge(object target, object source)
        {
            // Properties come from the target's runtime type and are read from source through the
            // same PropertyInfo. Source therefore has to be an instance of that type or of a type
            // derived from it.
            Type type = target.GetType();
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Read-only members such as Type and the computed Has properties are skipped, as
                // are indexers and every Has-prefixed name, so flags are never copied directly.
                if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0 || property.Name.StartsWith("Has"))
                    continue;
                object value = property.GetValue(source, null);
                // When a matching bool Has property exists, the flag alone decides. For example, a
                // URI explicitly set to null is copied, while one never assigned is skipped.
                PropertyInfo has = type.GetProperty("Has" + property.Name);
                if (has != null && has.PropertyType == typeof(bool))
                {
                    if (!(bool)has.GetValue(source, null))
                        continue;
                }
                else if (value == null || (property.PropertyType.IsValueType && Nullable.GetUnderlyingType(property.PropertyType) == null &&
                                           value.Equals(Activator.CreateInstance(property.PropertyType))))
                {
                    // Without a flag, null values are skipped, and so are non-nullable value types
                    // equal to their default. So Active false or RefreshRate 0 never overwrite the
                    // target, while a nullable Width of 0 is copied.
                    continue;
                }
                // Assigning through the setter also raises the target's own Has flag; copying URI,
                // for example, sets the target's HasURI.
                object current = property.GetValue(target, null);
                // A ProcAmpInfo is merged member by member into the target's existing instance
                // instead of replacing it. If the target holds none, it is replaced whole.
                if (value is ProcAmpInfo && current != null)
                    Merge(current, value);
                else
                    property.SetValue(target, value, null);
            }
        }

        [DataMember(IsRequired = true)]
        virtual public SourceType Type
        {
            // The base reports Undefined; subclasses override this with their own kind.
            get { return SourceType.Undefined; }
        }
        [DataMember(IsRequired = true)]
        public bool Active { get; set; }
        [DataMember(IsRequired = true)]
        public string SourceName { get; set; }
        [DataMember(IsRequired = true)]
        public uint? Width { get; set; }
        [DataMember(IsRequired = true)]
        public uint? Height { get; set; }
        [DataMember(IsRequired = true)]
        public uint RefreshRate { get; set; }

        [DataMember(IsRequired = true)]
        public SourceInfo.SourceRotation? Rotation { get; set; }

        [DataMember(IsRequired = true)]
        public Rectangle Cropping { get; set; }

        [DataMember(IsRequired = true)]
        public List<ClientDataProvider> ClientDatas { get; set; }

        /// <summary>
        /// Private backing property for ImageOverlayInfo; Merge and XmlSerializer see only the
        /// public wrapper.
        /// </summary>
        ImageOverlayInfo imageOverlayInfo { get; set; }

        [DataMember(IsRequired = true)]
        public List<TextOverlayInfo> TextOverlayInfoList { get; set; }

        /// <summary>
        /// True only for a non-null overlay with a non-empty ImageName, so Merge copies
        /// ImageOverlayInfo only in that case.
        /// </summary>
        public bool HasImageOverlayInfo
        {
            get { return null != imageOverlayInfo && String.IsNullOrEmpty(imageOverlayInfo.ImageName) == false; }
        }

        /// <summary>
        /// A null or empty list is never merged, so Update cannot clear the target's text overlays.
        /// </summary>
        public bool HasTextOverlayInfo
        {
            get { return null != TextOverlayInfoList && 0 < TextOverlayInfoList.Count; }
        }

        [DataMember(IsRequired = true)]
        public ImageOverlayInfo ImageOverlayInfo
        {
            get
            {
                return imageOverlayInfo;
            }
            set
            {
                imageOverlayInfo = value;
            }
        }

        /// <summary>
        /// Returns false for any name starting with Has and true otherwise; it never returns null.
        /// </summary>
        public bool? ShouldSerialize(string fieldName)
        {
            return false == fieldName.StartsWith("Has");
        }
    }

    [Serializable]
    [XmlRoot(ElementName = "SourceInfo")]
    [DataContract]
    public class SourceNoneInfo : SourceInfo
    {
        public SourceNoneInfo(string name) : base(name) { }

        public SourceNoneInfo() { }

        [DataMember(IsRequired = true)]
        public override SourceType Type
        {
            get { return SourceType.None; }
        }
    }

    [Serializable]
    [XmlRoot(ElementName = "SourceInfo")]
    [DataContract]
    public class SourceApplicationInfo : SourceInfo
    {
        string command;
        bool ignoreWindowStyleFlag;
        public SourceApplicationInfo(string name)
            : base(name)
        {

        }

        public SourceApplicationInfo()
        {
        }

        [DataMember(IsRequired = true)]
        public override SourceType Type
        {
            get { return SourceType.Application; }
        }
        /// <summary>
        /// Command has no Has flag, so Merge copies it only when it is not null.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Command
        {
            get { return command; }
            set
            {
                command = value;
            }
        }

        public bool HasIgnoreWindowStyleFlag { get; set; }

        [DataMember(IsRequired = true)]
        public bool IgnoreWindowStyleFlag
        {
            get
            {
                return ignoreWindowStyleFlag;
            }
            set
            {
                ignoreWindowStyleFlag = value;
                // Raising the flag on every assignment lets Merge copy an explicit false, which
                // the default check would otherwise skip.
                HasIgnoreWindowStyleFlag = true;
            }
        }
    }

    [Serializable]
    [XmlRoot(ElementName = "SourceInfo")]
    [DataContract]
    public class SourceHTMLInfo : SourceInfo
    {
        string uri;
        public SourceHTMLInfo(string name) : base(name) { }

        public SourceHTMLInfo()
        {
        }

        [DataMember(IsRequired = true)]
        override public SourceType Type
        {
            get { return SourceType.HTML; }
        }

        public bool HasURI { get; set; }

        [DataMember(IsRequired = true)]
        public string URI
        {
            get { return uri; }
            
            set
            {
                uri = value;
                HasURI = true;
            }
        }
        [DataMember(IsRequired = false)]
        public RenderingMode? RenderingMode
        {
            get;
            set;
        }

        public object OnDeserializing(string fieldName, object value)
        {
            // A missing RenderingMode is set to Opaque and that value is returned; every other
            // field's value passes through unchanged.
            if ((fieldName.Equals("RenderingMode") && value == null))
            {
                this.RenderingMode = global::NorreTra.Common.RenderingMode.Opaque;
                return this.RenderingMode;
            }
            return value;
        }
    }

    [Serializable]
    [XmlRoot(ElementName = "SourceInfo")]
    [DataContract]
    public class SourceImageInfo : SourceInfo
    {
        string path;

        public SourceImageInfo(string name) : base(name) { }

        public SourceImageInfo()
        {
        }

        [DataMember(IsRequired = true)]
        public override SourceType Type
        {
            get { return SourceType.Image; }
        }

        public bool HasPath { get; set; }
        [DataMember(IsRequired = true)]
        public string Path
        {
            get { return path; }
            set
            {
                path = value;
                HasPath = true;
            }
        }
    }
}
