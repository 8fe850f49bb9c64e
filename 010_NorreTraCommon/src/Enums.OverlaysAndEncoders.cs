namespace NorreTra.Common
{
    // Enums named by the callers of NorreTra.Common; each holds the members they use. The first
    // member is the default (0).

    public enum BlendingType
    {
        Default,
        AdvancedFixedColorKeyAlphaBlend,
        AdvancedFixedColorKeyAlphaBlendForStaticBG,
        AdvancedRangeColorKeyAlphaBlendWithGlobalAlphaForStaticBG,
        AdvancedRangeKeyAlphaBlendWithGlobalAlpha,
        Alpha,
        BLND_SRCCOLOR_CK,
        ColorRange,
        ColorRangeOver,
        ColorRangeOverReversed,
        ColorRangeReversed,
        ColorSingle,
        ColorSingleOver,
        ColorSingleOverReversed,
        ColorSingleReversed,
        GlobalSrcColorKeyRangeBlend,
        GlobalSrcColorKeyRangeBlendWithLightSaber,
        InverseSrcColorKey,
        InverseSrcColorKeyAlpha,
        InverseSrcColorKeyRange,
        InverseSrcColorKeyRangeAlpha,
        PerPixelColorKeyAlphaBlendWithGlobalAlpha,
        PerPixelColorKeyAlphaBlendWithGlobalAlphaForStaticBG,
        PerPixelColorKeyAndAlphaBlend,
        PerPixelColorKeyAndAlphaBlendForStaticBG,
        SourceColorKey,
        SourceColorKeyAlpha,
        SourceColorKeyContrast,
        SourceColorKeyContrastAlpha,
        SrcColorKey,
        SrcColorKeyAlpha,
        SrcColorKeyRange,
        SrcColorKeyRangeAlpha,
        SrcColorKeyRangeBlend,
        SrcColorKeyRangeBlendLightSaber2Frames,
        SrcColorKeyRangeBlendLightSaber2FramesGlobalSaberColor,
        SrcColorKeyRangeBlendWithLightSaber,
        SrcColorKeyRangeBlendWithLightSaber2Frames,
        SrcColorKeyRangeBlendWithLightSaber2FramesGlobalSaberColor,
        alpha,
        alphablending,
        alphachannel,
        blend,
        colorkey,
        colorkeyblend,
        colorkeyrange,
        colorkeyrangealphablending,
        colorkeyrangeblend,
        colorrangeblend,
        none,
    }

    // MiddlRight is the controller's spelling of MiddleRight.
    public enum OverlayAlignment
    {
        TopLeft = 0,
        TopCenter = 1,
        TopRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        MiddlRight = 5,
        BottomLeft = 6,
        BottomCenter = 7,
        BottomRight = 8,
    }

    // TRANSPARENT and SOLID_COLOR are the date/time overlay's names for Transparent and COLOR_FILL.
    public enum BackgroundMode
    {
        TRANSPARENT = 0,
        Transparent = 0,
        BackgroundFullWindow = 1,
        BackgroundMask = 2,
        COLOR_FILL = 3,
        SOLID_COLOR = 3,
        Normal = 4,
        RoundEdges = 5,
        TransparentFill = 6,
    }

    public enum ProportionalMode
    {
        NonProportional,
        outputproportional,
    }

    // 0 is unset; a set flag is 1 (off) or 2 (on: the key colour stays opaque).
    public enum InverseSCKFlag
    {
        INV_SCK_NONE = 0,
        Default = 0,
        Disabled = 1,
        OFF = 1,
        On = 2,
        ON = 2,
        INV_SCK_OPAQUE = 2,
        SourceKeyTransparent = 2,
    }

    public enum MouseKeyState
    {
        Up,
        Down,
    }

    // Not muted is shown as NotMute; Unmute and UnMute are the callers' other spellings.
    public enum MuteState
    {
        Unmute = 0,
        NotMute = 0,
        UnMute = 0,
        Mute = 1,
    }

    public enum RenderingMode
    {
        Opaque,
        Transparent,
    }

    public enum ProxyType
    {
        None,
        Automatic,
        ConfigFile,
        Direct,
        Manual,
        ProxyServer,
        Script,
        System,
    }

    public enum ProxyAction
    {
        Automatic,
        ChangeUsername,
        ConfigFile,
        Manual,
        ProxyServer,
        RemoveAll,
    }

    public enum ControllerInfoField
    {
        UserDescription,
        Location,
        customDescription,
        customLocation,
    }

    // No border: NONE, None, Non and NO_BORD are one value, shown as NONE.
    public enum BorderType
    {
        None = 0,
        NONE = 0,
        Non = 0,
        NO_BORD = 0,
        NOHIGHLIGHT = 1,
        THIN = 2,
        MEDIUM = 3,
        BORD_SOLID = 4,
        BORD_ETHERNET = 5,
    }

    // Chroma formats under their callers' spellings; each value is its format's number (RGB420 is 1).
    public enum ColorDecimationFormat
    {
        CD_DECIMATION_UNDEFINED = 0,
        CF_Default = 0,
        RGB420 = 1,
        _411 = 411,
        Yuv411 = 411,
        _420 = 420,
        CD_420 = 420,
        CF_420 = 420,
        CHROMA_SUBSAMPLING_420 = 420,
        Mode420 = 420,
        YCbCr420 = 420,
        CD422 = 422,
        _422 = 422,
        CD_422 = 422,
        CF_422 = 422,
        CHROMA_SUBSAMPLING_422 = 422,
        Mode422 = 422,
        YCbCr422 = 422,
        _444 = 444,
        CD444 = 444,
        CD_444 = 444,
        CF_444 = 444,
        CHROMA_SUBSAMPLING_444 = 444,
        Mode444 = 444,
        YCbCr444 = 444,
    }

    // SetEncoder matches the user's text against ConstantBitRate and PeakConstrainedVBR by name;
    // the controller's Constant/Variable/Null are the same modes.
    public enum RateControlMode
    {
        Null = 0,
        Default = 0,
        Cbr = 1,
        ConstantBitRate = 1,
        Constant = 1,
        PeakConstrainedVBR = 2,
        Variable = 2,
    }

    // SetEncoder matches the user's text against the names Baseline, Main, High, High10, Hi422,
    // Hi444Pred and LossLess; the controller's spellings are the same profiles.
    public enum H264Profile
    {
        Default = 0,
        Constrained_Baseline = 1,
        Baseline = 1,
        Main = 2,
        High = 3,
        High10 = 4,
        Hi422 = 5,
        High422 = 5,
        High444 = 6,
        Hi444Pred = 6,
        CQP = 7,
        LossLess = 7,
        High_CAVLC_444_Intra = 8,
    }

    // The controller sets the modes as Normal, Fast, Longterm and VeryFast and reads them back as
    // Default, LowLatency (HighFrameRate), HighQuality and Desktop.
    public enum EncodingMode
    {
        Normal = 0,
        Default = 0,
        HighQuality = 1,
        Longterm = 1,
        LowLatency = 2,
        HighFrameRate = 2,
        Fast = 2,
        Desktop = 3,
        VeryFast = 3,
    }

    public enum EncodingRegionType
    {
        None,
        Desktop,
        Display,
        Input,
    }

    public enum ColorSpace
    {
        Unknown,
        ItuR2020,
        Rgb,
        Ycc,
        Yuv,
    }

    public enum InterlacedScanOrder
    {
        Unknown,
        BottomFieldFirst,
        Progressive,
        TopFieldFirst,
    }

    // Negative is -1: the controller tests (int)polarity == -1.
    public enum Polarity
    {
        Unknown = 0,
        Negative = -1,
        Positive = 1,
    }

    public enum RoutingScheme
    {
        Unicast,
        Multicast,
        unicast,
    }

    // File extensions; the name is the extension, so Mp4 is mp4.
    public enum RecordingExtension
    {
        Mp4 = 0,
        mp4 = 0,
        TS = 1,
        ini = 2,
    }

    // SetSource takes /DF: as this type but nothing reads it, and Source reports detection
    // filters as unsupported: no caller names a member.
    public enum DetectionFilters
    {
    }
}
