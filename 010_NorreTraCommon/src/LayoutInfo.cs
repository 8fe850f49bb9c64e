/*
 * Describes one screen layout: background colour and image, the window list, border, client data
 * providers, date/time overlay, name, optional audio track, schedule items and transitions. The
 * constructor fills defaults for some members. OnDeserializing replaces missing optional lists
 * with empty ones. Clone produces a deep copy, so edits to the copy never reach the original's
 * nested objects.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Drawing;

namespace NorreTra.Common
{
    [Serializable]
    [DataContract]
    public class LayoutInfo : ICloneable
    {
        //
        // Constructors
        //
        public LayoutInfo()
        {
            // The colour is stored as a packed ARGB int. Opaque black is 0xFF000000, which reads
            // as -16777216 as a signed int.
            BackgroundColor = Color.Black.ToArgb();
            BackgroundImage = null;
            // BorderInfo, ClientDatas and DateTimeOverlayInfo are not set here and stay null,
            // which is why Clone checks each one.
            Windows = new List<WindowInfo>();
            Name = string.Empty;
            LayoutScheduleItems = new List<BaseScheduleItem>();
            Transitions = new List<TransitionInfo>();
        }

        //
        // Properties
        //
        [DataMember(IsRequired = true)]
        public int BackgroundColor { get; set; }

        [DataMember(IsRequired = true)]
        public ImageOverlayInfo BackgroundImage { get; set; }

        [DataMember(IsRequired = true)]
        public List<WindowInfo> Windows { get; set; }

        [DataMember(IsRequired = true)]
        public BorderInfo BorderInfo { get; set; }

        [DataMember(IsRequired = true)]
        public List<ClientDataProvider> ClientDatas { get; set; }

        [DataMember(IsRequired = true)]
        public DateTimeOverlayInfo DateTimeOverlayInfo { get; set; }

        [DataMember(IsRequired = true)]
        public string Name { get; set; }

        [DataMember(IsRequired = false)]
        public string AudioTrackName { get; set; }

        [DataMember(IsRequired = false)]
        public List<BaseScheduleItem> LayoutScheduleItems { get; set; }

        [DataMember(IsRequired = false)]
        public List<TransitionInfo> Transitions { get; set; }

        //
        // Methods
        //
        public object OnDeserializing(string fieldName, object value)
        {
            // When the incoming value is null, AudioTrackName stays null, but LayoutScheduleItems
            // and Transitions get fresh empty lists, and that list is returned. So these two lists
            // are non-null after deserialising data that lacks them. Any other field, or any
            // non-null value, is returned unchanged. A null fieldName throws.
            if (fieldName.Equals("AudioTrackName") && value == null)
            {
                this.AudioTrackName = null;
                return AudioTrackName;
            }

            if ( fieldName.Equals("LayoutScheduleItems") && value == null)
            {
                this.LayoutScheduleItems = new List<BaseScheduleItem>();
                return LayoutScheduleItems;
            }

            if ( fieldName.Equals("Transitions") && value == null)
            {
                this.Transitions = new List<TransitionInfo>();
                return Transitions;
            }
            
            return value;
        }

        public object Clone()
        {
            // MemberwiseClone copies the colour and the string references, which is enough because
            // strings are immutable. Every mutable nested reference is then replaced below.
            LayoutInfo copy = (LayoutInfo)MemberwiseClone();
            if (BackgroundImage != null)
            {
                copy.BackgroundImage = (ImageOverlayInfo)this.BackgroundImage.Clone();
            }
            if (this.BorderInfo != null)
            {
                copy.BorderInfo = (BorderInfo)this.BorderInfo.Clone();
            }
            if (this.DateTimeOverlayInfo != null)
            {
                copy.DateTimeOverlayInfo = (DateTimeOverlayInfo)this.DateTimeOverlayInfo.Clone();
            }

            // Each list is rebuilt with cloned items in the same order. A null list stays null in
            // the copy because MemberwiseClone already copied the null. A null element inside a
            // list throws when Clone is called on it.
            if (ClientDatas != null)
            {
                copy.ClientDatas = new List<ClientDataProvider>();
                ClientDatas.ForEach(item => { copy.ClientDatas.Add((ClientDataProvider)item.Clone()); });
            }

            if (Windows != null)
            {
                copy.Windows = new List<WindowInfo>();
                Windows.ForEach(item => { copy.Windows.Add((WindowInfo)item.Clone()); });
            }

            if (LayoutScheduleItems != null)
            {
                copy.LayoutScheduleItems = new List<BaseScheduleItem>();
                LayoutScheduleItems.ForEach(item => { copy.LayoutScheduleItems.Add((BaseScheduleItem)item.Clone()); });
            }

            if (Transitions != null)
            {
                copy.Transitions = new List<TransitionInfo>();
                Transitions.ForEach(item => { copy.Transitions.Add((TransitionInfo)item.Clone()); });
            }
            return copy;
        }
    }
}
