/*
 * Holds one layout window's settings and records which of them were given on purpose. Property
 * setters store the value and raise the matching Has flag; ShouldSerialize looks those flags up by
 * name through reflection to decide which members are written, and Clone deep-copies the reference
 * members so a copy can be edited apart from its source. AnalyzeBlendingOptions and
 * ResetGeometryOptions write the fields directly, not through the setters, so they leave the Has
 * flags as they were.
 */
using System;
using System.Collections.Generic;

namespace NorreTra.Common
{
    /// <summary>
    /// One window of a layout. Each setter raises its Has flag, so an instance sent as a change
    /// says which values it carries; the constructor's defaults raise none. The Has flags are
    /// not saved, nor the values they say are unset (ShouldSerialize), and windowID is the
    /// running controller's handle.
    /// </summary>
    [Serializable]
    public class WindowInfo : ICloneable
    {
        /// <summary>
        /// NonSerialized, so formatters that honour the attribute skip it and a window read back
        /// has 0 here; Clone copies it unchanged.
        /// </summary>
        [NonSerialized]
        public int windowID;

        private string source;
        private string caption;
        private Point<int> location;
        private Size size;
        private Rectangle region;
        private int alpha;
        private int zIndex;
        private int backColor;
        private BlendingType blendingType;
        private BorderInfo borderInfo;
        private ImageOverlayInfo imageOverlayInfo;
        private InverseSCKFlag inverseSCKFlag;
        private int srcColorKey;
        private int srcColorKeyLow;
        private int srcColorKeyHigh;
        private int dstColorKey;
        private WindowFilteringType windowFiltering;
        private RectangleF geometricCoordinates;
        private Point<float> geometricRotationCenter;
        private float geometricRotationAngle;

        public WindowInfo()
        {
            // Each new window gets a fresh ID; Clone keeps the source's ID, so a clone and its
            // original share one.
            UniqueID = Guid.NewGuid();
            this.location = new Point<int>(0, 0);
            this.size = new Size(0, 0);
            // Alpha starts fully opaque at 255, while the key and colour ints start at 0.
            this.alpha = 255;
            this.blendingType = BlendingType.Default;
            this.inverseSCKFlag = InverseSCKFlag.Default;
            ProcAmps = new ProcAmpInfo();
            TextOverlayInfoList = new List<TextOverlayInfo>();
            ClientDatas = new List<ClientDataProvider>();
            WindowScheduleItems = new List<BaseScheduleItem>();
            // All-zero coordinates are what UseGeometryOptions reads as geometry being off.
            this.geometricCoordinates = new RectangleF(0f, 0f, 0f, 0f);
            // float.MaxValue stands for the centre of the window.
            this.geometricRotationCenter = new Point<float>(float.MaxValue, float.MaxValue);
        }

        public Guid UniqueID { get; set; }

        public string Source
        {
            get { return this.source; }
            set { this.source = value; HasSource = true; }
        }

        public string Caption
        {
            get { return this.caption; }
            set { this.caption = value; HasCaption = true; }
        }

        public Point<int> Location
        {
            get { return this.location; }
            set { this.location = value; HasLocation = true; }
        }

        public Size Size
        {
            get { return this.size; }
            set { this.size = value; HasSize = true; }
        }

        // The part of the source shown in the window; null shows all of it.
        public Rectangle Region
        {
            get { return this.region; }
            // Setting null lowers HasRegion, so ShouldSerialize then leaves Region out.
            set { this.region = value; HasRegion = value != null; }
        }

        public int Alpha
        {
            get { return this.alpha; }
            set { this.alpha = value; HasAlpha = true; }
        }

        public int ZIndex
        {
            get { return this.zIndex; }
            set { this.zIndex = value; HasZIndex = true; }
        }

        // Packed ARGB.
        public int BackColor
        {
            get { return this.backColor; }
            set { this.backColor = value; HasBackColor = true; }
        }

        public BlendingType BlendingType
        {
            get { return this.blendingType; }
            set { this.blendingType = value; HasBlendingType = true; }
        }

        public BorderInfo BorderInfo
        {
            get { return this.borderInfo; }
            // ShouldSerialize looks for a HasBorderInfo property, which is absent, so BorderInfo
            // is written whatever HasBorder says.
            set { this.borderInfo = value; HasBorder = value != null; }
        }

        public ImageOverlayInfo ImageOverlayInfo
        {
            get { return this.imageOverlayInfo; }
            // No flag is raised here; HasImageOverlayInfo is worked out from the value itself.
            set { this.imageOverlayInfo = value; }
        }

        /// <summary>
        /// ShouldSerialize finds no HasTextOverlayInfoList, so this list is always written;
        /// HasTextOverlayInfo is not consulted for it.
        /// </summary>
        public List<TextOverlayInfo> TextOverlayInfoList { get; set; }

        public InverseSCKFlag InverseSCKFlag
        {
            get { return this.inverseSCKFlag; }
            set { this.inverseSCKFlag = value; HasInverseSCKFlag = true; }
        }

        public int SrcColorKey
        {
            get { return this.srcColorKey; }
            set { this.srcColorKey = value; HasSrcColorKey = true; }
        }

        public int SrcColorKeyLow
        {
            get { return this.srcColorKeyLow; }
            // Setting either end raises the shared flag, so setting only Low also marks High, with
            // whatever value it holds, for writing.
            set { this.srcColorKeyLow = value; HasSrcColorKeyRange = true; }
        }

        public int SrcColorKeyHigh
        {
            get { return this.srcColorKeyHigh; }
            set { this.srcColorKeyHigh = value; HasSrcColorKeyRange = true; }
        }

        public int DstColorKey
        {
            get { return this.dstColorKey; }
            set { this.dstColorKey = value; HasDstColorKey = true; }
        }

        public WindowFilteringType WindowFiltering
        {
            get { return this.windowFiltering; }
            // The flag is named HasFiltering, not HasWindowFiltering; ShouldSerialize maps this
            // one name by hand.
            set { this.windowFiltering = value; HasFiltering = true; }
        }

        public ProcAmpInfo ProcAmps { get; set; }

        public RectangleF GeometricCoordinates
        {
            get { return this.geometricCoordinates; }
            set { this.geometricCoordinates = value; HasGeometricCoordinates = true; }
        }

        public Point<float> GeometricRotationCenter
        {
            get { return this.geometricRotationCenter; }
            set { this.geometricRotationCenter = value; HasGeometricRotationCenter = true; }
        }

        public float GeometricRotationAngle
        {
            get { return this.geometricRotationAngle; }
            set { this.geometricRotationAngle = value; HasGeometricRotationAngle = true; }
        }

        public List<ClientDataProvider> ClientDatas { get; set; }

        public List<BaseScheduleItem> WindowScheduleItems { get; set; }

        public bool HasSource { get; set; }
        public bool HasCaption { get; set; }
        public bool HasLocation { get; set; }
        public bool HasSize { get; set; }
        public bool HasRegion { get; set; }
        public bool HasAlpha { get; set; }
        public bool HasZIndex { get; set; }
        public bool HasBackColor { get; set; }
        public bool HasBlendingType { get; set; }
        public bool HasBorder { get; set; }
        public bool HasInverseSCKFlag { get; set; }
        public bool HasSrcColorKey { get; set; }
        public bool HasSrcColorKeyRange { get; set; }
        public bool HasDstColorKey { get; set; }
        public bool HasFiltering { get; set; }
        public bool HasGeometricCoordinates { get; set; }
        public bool HasGeometricRotationCenter { get; set; }
        public bool HasGeometricRotationAngle { get; set; }

        public bool HasImageOverlayInfo
        {
            // An overlay object whose ImageName is null or empty counts as absent, and
            // ShouldSerialize then drops ImageOverlayInfo.
            get { return null != this.imageOverlayInfo && !String.IsNullOrEmpty(this.imageOverlayInfo.ImageName); }
        }

        public bool HasTextOverlayInfo
        {
            // A list that is present but empty counts as no text overlay.
            get { return null != TextOverlayInfoList && 0 < TextOverlayInfoList.Count; }
        }

        /// <summary>
        /// Geometric placement is in use once its coordinates are other than all zero.
        /// </summary>
        public bool UseGeometryOptions()
        {
            // Example: (0,0,0,0) gives false and (0,0,1,1) gives true; a null rectangle also gives
            // false. The Has flags play no part here.
            return this.geometricCoordinates != null &&
                   (this.geometricCoordinates.Left != 0f || this.geometricCoordinates.Top != 0f ||
                    this.geometricCoordinates.Right != 0f || this.geometricCoordinates.Bottom != 0f);
        }

        /// <summary>
        /// Back to plain placement: zero coordinates, centred rotation, no angle.
        /// </summary>
        public void ResetGeometryOptions()
        {
            // The fields are written directly, so raised HasGeometric flags stay raised and
            // ShouldSerialize will still write these reset values.
            this.geometricCoordinates = new RectangleF(0f, 0f, 0f, 0f);
            this.geometricRotationCenter = new Point<float>(float.MaxValue, float.MaxValue);
            this.geometricRotationAngle = 0f;
        }

        /// <summary>
        /// Turns the source colour-key blendings into their inverse forms and back, as the
        /// InverseSCKFlag says, as ImageOverlayInfo does for images.
        /// </summary>
        public void AnalyzeBlendingOptions()
        {
            // Only the four source colour-key types change. Any other blending type, or a flag
            // other than ON or OFF such as Default, leaves blendingType as it is. Example: ON
            // turns SrcColorKeyRange into InverseSrcColorKeyRange, and a later OFF turns it back.
            if (this.inverseSCKFlag == InverseSCKFlag.ON)
            {
                switch (this.blendingType)
                {
                    case BlendingType.SrcColorKey: this.blendingType = BlendingType.InverseSrcColorKey; break;
                    case BlendingType.SrcColorKeyRange: this.blendingType = BlendingType.InverseSrcColorKeyRange; break;
                    case BlendingType.SrcColorKeyAlpha: this.blendingType = BlendingType.InverseSrcColorKeyAlpha; break;
                    case BlendingType.SrcColorKeyRangeAlpha: this.blendingType = BlendingType.InverseSrcColorKeyRangeAlpha; break;
                }
            }
            else if (this.inverseSCKFlag == InverseSCKFlag.OFF)
            {
                switch (this.blendingType)
                {
                    case BlendingType.InverseSrcColorKey: this.blendingType = BlendingType.SrcColorKey; break;
                    case BlendingType.InverseSrcColorKeyRange: this.blendingType = BlendingType.SrcColorKeyRange; break;
                    case BlendingType.InverseSrcColorKeyAlpha: this.blendingType = BlendingType.SrcColorKeyAlpha; break;
                    case BlendingType.InverseSrcColorKeyRangeAlpha: this.blendingType = BlendingType.SrcColorKeyRangeAlpha; break;
                }
            }
        }

        // The Has flags are not saved; a value whose Has flag is down is not saved either, so that a
        // window read back (the next start, a layout copy) carries the values it was given, no more.
        public bool? ShouldSerialize(string fieldName)
        {
            if (fieldName.StartsWith("Has"))
                return false;
            // The two range ends have no Has flags of their own, so both are written or both left
            // out on HasSrcColorKeyRange.
            if (fieldName == "SrcColorKeyLow" || fieldName == "SrcColorKeyHigh")
                return HasSrcColorKeyRange;
            // Example: "Alpha" reads HasAlpha, "WindowFiltering" reads HasFiltering, and a member
            // with no Has property, such as "UniqueID" or "ProcAmps", gets true and is always
            // written. This method never returns null.
            System.Reflection.PropertyInfo has = typeof(WindowInfo).GetProperty(fieldName == "WindowFiltering" ? "HasFiltering" : "Has" + fieldName);
            return has == null || (bool)has.GetValue(this, null);
        }

        public object Clone()
        {
            // MemberwiseClone copies the value fields, the Has flags, UniqueID and windowID; the
            // lines below swap each reference member for a copy so edits to the clone do not reach
            // the original through it.
            WindowInfo copy = (WindowInfo)MemberwiseClone();
            if (this.location != null) copy.location = new Point<int>(this.location);
            if (this.size != null) copy.size = new Size(this.size);
            if (this.region != null) copy.region = new Rectangle(this.region);
            if (this.geometricCoordinates != null) copy.geometricCoordinates = new RectangleF(this.geometricCoordinates);
            if (this.geometricRotationCenter != null) copy.geometricRotationCenter = new Point<float>(this.geometricRotationCenter);
            if (this.borderInfo != null) copy.borderInfo = (BorderInfo)this.borderInfo.Clone();
            if (this.imageOverlayInfo != null) copy.imageOverlayInfo = (ImageOverlayInfo)this.imageOverlayInfo.Clone();
            if (ProcAmps != null) copy.ProcAmps = new ProcAmpInfo(ProcAmps);
            // ConvertAll calls Clone on each item, so a null item in any of these lists makes
            // Clone throw.
            if (TextOverlayInfoList != null) copy.TextOverlayInfoList = TextOverlayInfoList.ConvertAll(item => (TextOverlayInfo)item.Clone());
            if (ClientDatas != null) copy.ClientDatas = ClientDatas.ConvertAll(item => (ClientDataProvider)item.Clone());
            if (WindowScheduleItems != null) copy.WindowScheduleItems = WindowScheduleItems.ConvertAll(item => (BaseScheduleItem)item.Clone());
            return copy;
        }
    }
}
