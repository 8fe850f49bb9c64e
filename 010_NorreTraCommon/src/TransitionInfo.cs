/*
 * Holds the data-contract models for two things: a single window transition, and a virtual wall
 * tree. A transition pairs Start and Stop values for a window's triggers, offsets, position,
 * cropping, rotation geometry, z-order and image adjustments. The wall tree runs from a wall to
 * its devices (keyed by string), to each device's layouts (keyed by string), to each layout's
 * window mappings (keyed by int), to a window's command options. Cloning a wall walks down that
 * chain: each level's copy constructor calls Clone on the level below, so the copy shares no
 * dictionaries or child objects with the source. TransitionInfo instead clones with a single
 * memberwise copy.
 */
using System;
using log4net;
using System.Net;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace NorreTra.Common
{
    /// <summary>
    /// Describes one transition of a window from a start state to a stop state; most settings come
    /// as Start/Stop pairs, and a null in a nullable member stays distinct from a real 0.
    /// </summary>
    [Serializable]
    [DataContract]
    public class TransitionInfo : ICloneable
    {
        /// <summary>
        /// This public field has no DataMember attribute and is marked NonSerialized, so neither
        /// the data-contract serializer nor the binary formatter writes it; after a round trip it
        /// reads 0. MemberwiseClone in Clone does copy it, so a clone keeps the ID while a
        /// serialized copy does not.
        /// </summary>
        [NonSerialized]
        public UInt32 TransitionID = 0;

        /// <summary>
        /// Sets both triggers and Status to Unknown, WindowIndex and TransitionID to 0, and the
        /// optional settings to null; the Geo* members are not touched here and keep their
        /// defaults.
        /// </summary>
        public TransitionInfo()
        {
                TransitionName = null;

                WindowIndex = 0;
                TransitionID = 0;

                StartTrigger = TransitionTrigger.Unknown;
                StartID = null;
                StartOffset = null;

                StopTrigger = TransitionTrigger.Unknown;
                StopID = null;
                StopOffset = null;

                StartPosition = null;
                StopPosition = null;

                SourceName = null;

                StartCropping = null;
                StopCropping = null;

                ZOrderChange = null;
                ZWindowIndex = null;

                StartAlpha = null;
                StopAlpha = null;

                StartBrightness = null;
                StopBrightness = null;

                StartContrast = null;
                StopContrast = null;

                StartHue = null;
                StopHue = null;

                StartSaturation = null;
                StopSaturation = null;

                StartAfter = null;
                AutoDelete = null;

                Status = TransitionStatus.Unknown;
        }

       /// <summary>
       /// IsRequired on every member means the data-contract deserializer throws a
       /// SerializationException when an element is absent from the payload; a null value is still
       /// written as a nil element, so unset nullable members satisfy the rule.
       /// </summary>
       [DataMember(IsRequired = true)]
        public string TransitionName
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public int WindowIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Start and stop each pair a trigger kind with an ID and an offset; the offsets are
        /// nullable, so "no offset" can be told apart from an offset of 0.
        /// </summary>
        [DataMember(IsRequired = true)]
        public TransitionTrigger StartTrigger
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public string StartID
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public int? StartOffset
        {
            get;
            set;
        }


        [DataMember(IsRequired = true)]
        public TransitionTrigger StopTrigger
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public string StopID
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public int? StopOffset
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public Rectangle StartPosition
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public Rectangle StopPosition
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public string SourceName
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public Rectangle StartCropping
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public Rectangle StopCropping
        {
            get;
            set;
        }

        /// <summary>
        /// The constructor never assigns the four Geo* pairs, so a new instance has an all-zero
        /// RectangleF here and null for the rotation center and angle below.
        /// </summary>
        [DataMember(IsRequired = true)]
        public RectangleF GeoNonRotatedDesktopRectStart
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public RectangleF GeoNonRotatedDesktopRectStop
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public PointF? GeoRotationCenterStart
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public PointF? GeoRotationCenterStop
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public float? GeoRotationAngleStart
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public float? GeoRotationAngleStop
        {
            get;
            set;
        }

        /// <summary>
        /// ZOrderChange and ZWindowIndex are both nullable and both start as null.
        /// </summary>
        [DataMember(IsRequired = true)]
        public TransitionZOrderChangeType? ZOrderChange
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public int? ZWindowIndex
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public int? StartAlpha
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public int? StopAlpha
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public int? StartBrightness
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public int? StopBrightness
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public int? StartContrast
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public int? StopContrast
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public int? StartHue
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public int? StopHue
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public int? StartSaturation
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public int? StopSaturation
        {
            get;
            set;
        }

        /// <summary>
        /// StartAfter and AutoDelete are nullable too and start as null, so an unset value can be
        /// told apart from a set one.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string StartAfter
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public bool? AutoDelete
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public TransitionStatus Status
        {
            get;
            set;
        }

        /// <summary>
        /// A shallow copy is enough for the members declared here, because they are strings, which
        /// cannot be changed in place, or value and nullable values that are copied by value. A
        /// reference-type member added later would be shared between the clone and the source.
        /// </summary>
        public object Clone()
        {
            var cloned = (TransitionInfo)MemberwiseClone();
            return cloned;
        }
    }
    #region Virtual Wall
    /// <summary>
    /// Top of the wall tree. It holds the output size, refresh rate and bezels, plus one
    /// VirtualWallDeviceInfo per key in DeviceInfoCollection.
    /// </summary>
    [Serializable]
    [DataContract]
    public class VirtualWallInfo : ICloneable
    {
        /// <summary>
        /// Keys are compared with CurrentCultureIgnoreCase, so "Dev1" and "dev1" name the same
        /// device. A dictionary built by a deserializer, or assigned through the setter, does not
        /// pass through this constructor and keeps whatever comparer it was created with.
        /// </summary>
        public VirtualWallInfo()
        {
            DeviceInfoCollection = new Dictionary<string, VirtualWallDeviceInfo>(StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Deep-copies the source. The scalar members are copied directly, and a fresh
        /// case-insensitive dictionary is filled with a Clone of each device. Both the source and
        /// its DeviceInfoCollection must be non-null, and every value in it must be non-null, or
        /// the loop throws a NullReferenceException.
        /// </summary>
        public VirtualWallInfo(VirtualWallInfo newWallInfo)
        {
            Name = newWallInfo.Name;
            OutputWidth = newWallInfo.OutputWidth;
            OutputHeight = newWallInfo.OutputHeight;
            OutputRefreshRate = newWallInfo.OutputRefreshRate;
            HorizontalBezel = newWallInfo.HorizontalBezel;
            VerticalBezel = newWallInfo.VerticalBezel;
            DeviceInfoCollection = new Dictionary<string, VirtualWallDeviceInfo>(StringComparer.CurrentCultureIgnoreCase);
            foreach (var deviceWallInfoItem in newWallInfo.DeviceInfoCollection)
            {
                // The indexer is used rather than Add. If the source dictionary was case-sensitive
                // and held both "A" and "a", the copy keeps only the entry enumerated last,
                // without throwing.
                DeviceInfoCollection[deviceWallInfoItem.Key] = (VirtualWallDeviceInfo)deviceWallInfoItem.Value.Clone();
            }
        }
        [DataMember(IsRequired = true)]
        public string Name
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public int? OutputWidth
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public int? OutputHeight
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public int? OutputRefreshRate
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public int? HorizontalBezel
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public int? VerticalBezel
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public Dictionary<string, VirtualWallDeviceInfo> DeviceInfoCollection
        {
            get;
            set;
        }
        /// <summary>
        /// Deep copy through the copy constructor, so changing a device in the clone leaves the
        /// source untouched.
        /// </summary>
        public object Clone()
        {
            return new VirtualWallInfo(this);
        }
    }
    /// <summary>
    /// One physical device in a wall, found by IP address, serial number and Index, with its place
    /// on the wall in DisplayPosition and its named layouts.
    /// </summary>
    [Serializable]
    [DataContract]
    public class VirtualWallDeviceInfo : ICloneable
    {
        public VirtualWallDeviceInfo()
        {
            // Layout names are also matched with CurrentCultureIgnoreCase, the same rule the wall
            // uses for device keys.
            VirtualWallLayoutInfoCollection = new Dictionary<string, VirtualWallLayoutInfo>(StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Follows the same pattern as the wall copy: scalars are copied, and each layout is cloned
        /// into a new case-insensitive dictionary. A null source, a null collection or a null
        /// layout value makes it throw.
        /// </summary>
        public VirtualWallDeviceInfo(VirtualWallDeviceInfo newDeviceInfo)
        {
            VirtualWallName = newDeviceInfo.VirtualWallName;
            IPAddress = newDeviceInfo.IPAddress;
            SerialNumber = newDeviceInfo.SerialNumber;
            Index = newDeviceInfo.Index;
            DisplayPosition = new Rectangle(newDeviceInfo.DisplayPosition);
            OutputLayoutWidth = newDeviceInfo.OutputLayoutWidth;
            OutputLayoutHeight = newDeviceInfo.OutputLayoutHeight;
            VirtualWallLayoutInfoCollection = new Dictionary<string, VirtualWallLayoutInfo>(StringComparer.CurrentCultureIgnoreCase);
            foreach (var virtualWallLayoutInfoItem in newDeviceInfo.VirtualWallLayoutInfoCollection)
            {
                // As in the wall copy, assigning through the indexer folds keys that differ only
                // in case, and the last one enumerated wins.
                VirtualWallLayoutInfoCollection[virtualWallLayoutInfoItem.Key] = (VirtualWallLayoutInfo)virtualWallLayoutInfoItem.Value.Clone();
            }
        }
        [DataMember(IsRequired = true)]
        public string VirtualWallName
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public string IPAddress
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public string SerialNumber
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public int Index
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public Rectangle DisplayPosition
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public uint? OutputLayoutWidth
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public uint? OutputLayoutHeight
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public Dictionary<string, VirtualWallLayoutInfo> VirtualWallLayoutInfoCollection
        {
            get;
            set;
        }
        /// <summary>
        /// Delegates to the copy constructor, which in turn clones every layout and, through them,
        /// every window mapping.
        /// </summary>
        public object Clone()
        {
            return new VirtualWallDeviceInfo(this);
        }
    }
    /// <summary>
    /// A named layout mapping window indices, as int keys, to their mappings.
    /// </summary>
    [Serializable]
    [DataContract]
    public class VirtualWallLayoutInfo : ICloneable
    {
        public VirtualWallLayoutInfo()
        {
            // Unlike the string-keyed levels above, this dictionary uses the default int comparer,
            // so keys match only when equal.
            WindowMappingInfoCollection = new Dictionary<int,VirtualWallWindowMappingInfo>();
        }

        /// <summary>
        /// Clones each mapping into a fresh dictionary; a null source, collection or mapping value
        /// throws.
        /// </summary>
        public VirtualWallLayoutInfo(VirtualWallLayoutInfo newLayoutInfo)
        {
            Name = newLayoutInfo.Name;
            WindowMappingInfoCollection = new Dictionary<int, VirtualWallWindowMappingInfo>();
            foreach (var virtualWallWindowMappingInfoItem in newLayoutInfo.WindowMappingInfoCollection)
            {
                WindowMappingInfoCollection[virtualWallWindowMappingInfoItem.Key] = (VirtualWallWindowMappingInfo)virtualWallWindowMappingInfoItem.Value.Clone();
            }
        }
        [DataMember(IsRequired = true)]
        public string Name
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public Dictionary<int, VirtualWallWindowMappingInfo> WindowMappingInfoCollection
        {
            get;
            set;
        }
        public object Clone()
        {
            return new VirtualWallLayoutInfo(this);
        }
    }
    /// <summary>
    /// Links one window on the virtual wall (its index, caption and z-order) to the matching window
    /// on a device (its index and z-order), along with the device address, the layout name and an
    /// optional command set for that device window.
    /// </summary>
    [Serializable]
    [DataContract]
    public class VirtualWallWindowMappingInfo : ICloneable
    {
        /// <summary>
        /// Each index and z-order starts at -1, which cannot be mistaken for any non-negative
        /// index. The strings and DeviceWindowCommandInfo are left null.
        /// </summary>
        public VirtualWallWindowMappingInfo()
        {
            VirtualWallWindowIndex = -1;
            DeviceWindowIndex = -1;
            VirtualWallZIndex = -1;
            DeviceZIndex = -1;
        }

        /// <summary>
        /// The command info is stored as the reference passed in, not a copy. The caller and this
        /// mapping share it until the mapping is cloned.
        /// </summary>
        public VirtualWallWindowMappingInfo(string deviceIPAddress, string layoutName, int virtualWallWindowIndex, string virtualWallWindowCaption, int deviceWindowIndex, int virtualWallZIndex, int deviceZIndex, WindowCommandInfo deviceWindowCommandInfo)
        {
            DeviceIPAddress = deviceIPAddress;
            LayoutName = layoutName;
            VirtualWallWindowIndex = virtualWallWindowIndex;
            VirtualWallWindowCaption = virtualWallWindowCaption;
            DeviceWindowIndex = deviceWindowIndex;
            VirtualWallZIndex = virtualWallZIndex;
            DeviceZIndex = deviceZIndex;
            DeviceWindowCommandInfo = deviceWindowCommandInfo;
        }

        public VirtualWallWindowMappingInfo(VirtualWallWindowMappingInfo newWindowMappingInfo)
        {
            DeviceIPAddress = newWindowMappingInfo.DeviceIPAddress;
            LayoutName = newWindowMappingInfo.LayoutName;
            VirtualWallWindowIndex = newWindowMappingInfo.VirtualWallWindowIndex;
            VirtualWallWindowCaption = newWindowMappingInfo.VirtualWallWindowCaption;
            DeviceWindowIndex = newWindowMappingInfo.DeviceWindowIndex;
            VirtualWallZIndex = newWindowMappingInfo.VirtualWallZIndex;
            DeviceZIndex = newWindowMappingInfo.DeviceZIndex;
            // The command info is the only member allowed to be null in the copy. Null stays null,
            // otherwise it is cloned, so a mapping without commands copies without throwing.
            DeviceWindowCommandInfo = newWindowMappingInfo.DeviceWindowCommandInfo == null ? null : (WindowCommandInfo)newWindowMappingInfo.DeviceWindowCommandInfo.Clone();
        }

        [DataMember(IsRequired = true)]
        public string DeviceIPAddress
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public string LayoutName
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public int VirtualWallWindowIndex
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public string VirtualWallWindowCaption
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public int DeviceWindowIndex
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public int VirtualWallZIndex
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public int DeviceZIndex
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public WindowCommandInfo DeviceWindowCommandInfo
        {
            get;
            set;
        }
        /// <summary>
        /// Produces an independent copy; only the command info needs cloning, because the other
        /// members are strings and ints.
        /// </summary>
        public object Clone()
        {
            return new VirtualWallWindowMappingInfo(this);
        }
    }

    /// <summary>
    /// A flat set of string options for a device window. Each named property holds one option's
    /// text.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WindowCommandInfo : ICloneable
    {
        /// <summary>
        /// Every option starts as an empty string, not null, so a new instance can be read or
        /// concatenated without null checks.
        /// </summary>
        public WindowCommandInfo()
        {
            POption = string.Empty;
            SOption = string.Empty;
            ROption = string.Empty;
            COption = string.Empty;
            BCOption = string.Empty;
            BTOption = string.Empty;
            BAOption = string.Empty;
            SCKOption = string.Empty;
            ISCKOption = string.Empty;
            DCKOption = string.Empty;
            FOption = string.Empty;
            GPOption = string.Empty;
            GRCOption = string.Empty;
            GRAOption = string.Empty;
            BOption = string.Empty;
            COOption = string.Empty;
            HOption = string.Empty;
            STOption = string.Empty;
        }

        /// <summary>
        /// Copies each of the options one by one. Strings cannot be changed in place, so this
        /// already gives an independent copy. A null argument throws on the first read.
        /// </summary>
        public WindowCommandInfo(WindowCommandInfo newWindowCommandInfo)
        {
            POption = newWindowCommandInfo.POption;
            SOption = newWindowCommandInfo.SOption;
            ROption = newWindowCommandInfo.ROption;
            COption = newWindowCommandInfo.COption;
            BCOption = newWindowCommandInfo.BCOption;
            BTOption = newWindowCommandInfo.BTOption;
            BAOption = newWindowCommandInfo.BAOption;
            SCKOption = newWindowCommandInfo.SCKOption;
            ISCKOption = newWindowCommandInfo.ISCKOption;
            DCKOption = newWindowCommandInfo.DCKOption;
            FOption = newWindowCommandInfo.FOption;
            GPOption = newWindowCommandInfo.GPOption;
            GRCOption = newWindowCommandInfo.GRCOption;
            GRAOption = newWindowCommandInfo.GRAOption;
            BOption = newWindowCommandInfo.BOption;
            COOption = newWindowCommandInfo.COOption;
            HOption = newWindowCommandInfo.HOption;
            STOption = newWindowCommandInfo.STOption;
        }
        [DataMember(IsRequired = true)]
        public string POption
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public string SOption
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public string ROption
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public string COption
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public string BCOption
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public string BTOption
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public string BAOption
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public string SCKOption
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public string ISCKOption
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public string DCKOption
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public string FOption
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public string GPOption
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public string GRCOption
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public string GRAOption
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public string BOption
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public string COOption
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public string HOption
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public string STOption
        {
            get;
            set;
        }
        /// <summary>
        /// Used by VirtualWallWindowMappingInfo's copy constructor. It returns a new instance
        /// through the copy constructor, so setting an option on the clone does not change the
        /// source.
        /// </summary>
        public object Clone()
        {
            return new WindowCommandInfo(this);
        }
    }
    #endregion
}
