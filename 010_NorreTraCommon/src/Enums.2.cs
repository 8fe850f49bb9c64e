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

    public enum OverlayAlignment
    {
        TopLeft,
        TopCenter,
        TopRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight,
        MiddlRight,
    }

    public enum BackgroundMode
    {
        Transparent,
        BackgroundFullWindow,
        BackgroundMask,
        COLOR_FILL,
        Normal,
        RoundEdges,
        SOLID_COLOR,
        TRANSPARENT,
        TransparentFill,
    }

    public enum ProportionalMode
    {
        NonProportional,
        outputproportional,
    }

    public enum InverseSCKFlag
    {
        Default,
        Disabled,
        INV_SCK_NONE,
        INV_SCK_OPAQUE,
        OFF,
        ON,
        On,
        SourceKeyTransparent,
    }

    public enum MouseKeyState
    {
        Up,
        Down,
    }

    public enum MuteState
    {
        NotMute,
        Mute,
        UnMute,
        Unmute,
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

    public enum BorderType
    {
        None,
        BORD_ETHERNET,
        BORD_SOLID,
        MEDIUM,
        NOHIGHLIGHT,
        NONE,
        NO_BORD,
        Non,
        THIN,
    }

    public enum ColorDecimationFormat
    {
        CD_DECIMATION_UNDEFINED,
        CD422,
        CD444,
        CD_420,
        CD_422,
        CD_444,
        CF_420,
        CF_422,
        CF_444,
        CF_Default,
        CHROMA_SUBSAMPLING_420,
        CHROMA_SUBSAMPLING_422,
        CHROMA_SUBSAMPLING_444,
        Mode420,
        Mode422,
        Mode444,
        RGB420,
        YCbCr420,
        YCbCr422,
        YCbCr444,
        Yuv411,
        _411,
        _420,
        _422,
        _444,
    }

    public enum RateControlMode
    {
        Default,
        Cbr,
        Constant,
        ConstantBitRate,
        Null,
        PeakConstrainedVBR,
        Variable,
    }

    public enum H264Profile
    {
        Default,
        Baseline,
        CQP,
        Constrained_Baseline,
        Hi422,
        Hi444Pred,
        High,
        High10,
        High422,
        High444,
        High_CAVLC_444_Intra,
        LossLess,
        Main,
    }

    public enum EncodingMode
    {
        Default,
        Desktop,
        Fast,
        HighFrameRate,
        HighQuality,
        Longterm,
        LowLatency,
        Normal,
        VeryFast,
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

    public enum RecordingExtension
    {
        mp4,
        Mp4,
        TS,
        ini,
    }

    // SetSource takes /DF: as this type but nothing reads it, and Source reports detection
    // filters as unsupported: no caller names a member.
    public enum DetectionFilters
    {
    }
}
