using System;
using System.Runtime.InteropServices;

namespace NorreTra.VideoWall.Native.VWLib.Types
{
    /// <summary>
    /// Each FORCE32 member here and in the enums below only forces a 32-bit native size. It is not
    /// a value to pass.
    /// </summary>
    public enum VwAvConnectorType
    {
        VwAvConnectorType_UNKNOWN = 0,
        VwAvConnectorType_HDMI = 4,
        VwAvConnectorType_MINI_DP = 5,
        VwAvConnectorType_DP = 6,
        VwAvConnectorType_FORCE32 = 0x7FFFFFFF
    }

    public enum VwBitDepth
    {
        VwBitDepth_UNDEFINED = 0,
        VwBitDepth_8 = 8,
        VwBitDepth_10 = 10,
        VwBitDepth_FORCE32 = 0x7FFFFFFF,
        BitDepth8Bits = VwBitDepth_8, VW_BITDEPTH_8 = VwBitDepth_8, VW_BITDEPTH_8_BITS = VwBitDepth_8,
        BiDepth10Bits = VwBitDepth_10, VW_BITDEPTH_10 = VwBitDepth_10, VW_BITDEPTH_10_BITS = VwBitDepth_10,
    }

    /// <summary>
    /// The higher values are combinations of bits. 0xa is 0x8 | 0x2, and 0x12 is 0x10 | 0x2, so
    /// each alpha variant adds ALPHA_TRANS to a colour-key mode.
    /// </summary>
    public enum VwBlending
    {
        VwBlending_INVISIBLE = 0x0, /**< Source and destination are invisible each other (fully transparent). */
        VwBlending_SOLID = 0x1, /**< Source is not transparent (visible) and destination is invisible. */
        VwBlending_ALPHA_TRANS = 0x2, /**< Source is not transparent (visible) and destination obeys source's alpha value. */
        VwBlending_SRC_COLOR_KEY = 0x8, /** SrcChromaKey flag must be enabled. */
        VwBlending_SRC_COLOR_KEY_ALPHA_TRANS = 0xa, /** SrcChromaKey flag must be enabled. */
        VwBlending_INV_SRC_COLOR_KEY = 0x10, /** DestChromaKey flag must be enabled. */
        VwBlending_INV_SRC_COLOR_KEY_ALPHA_TRANS = 0x12, /** DestChromaKey flag must be enabled. */
        VwBlending_FORCE32 = 0x7FFFFFFF,
        None = VwBlending_SOLID, VwBlending_None = VwBlending_SOLID, AlphaBlending = VwBlending_ALPHA_TRANS,
        ColorKey = VwBlending_SRC_COLOR_KEY, VwBlending_Chroma_Key = VwBlending_SRC_COLOR_KEY, ColorKeyedAlphaBlending = VwBlending_SRC_COLOR_KEY_ALPHA_TRANS,
        // A colour range is a source colour key whose low and high keys the colour-key call sets.
        ColorRange = VwBlending_SRC_COLOR_KEY, ColorRangeAlphaBlending = VwBlending_SRC_COLOR_KEY_ALPHA_TRANS,
        // A blending the callers name that this list has no member for.
        VW_BLENDING_MANUAL = 0x40,
    }

    public enum VwBoardPerfCounter
    {
        VwBoardPerfCounter_CPU = 0,
        VwBoardPerfCounter_SYS_MEM = 1,
        VwBoardPerfCounter_VIDEO_CODEC = 2

    }

    public enum VwBorderStyle
    {
        VwBorderStyle_NONE = 0,
        VwBorderStyle_SOLID = 1,
        VwBorderStyle_BUMPED = 2,
        VwBorderStyle_FORCE32 = 0x7FFFFFFF

    }

    /// <summary>
    /// The values spell out the subsampling ratio as digits. For example, 420 stands for 4:2:0.
    /// </summary>
    public enum VwChromaSubsampling
    {
        VwChromaSubsampling_UNDEFINED = 0,
        VwChromaSubsampling_411 = 411,
        VwChromaSubsampling_420 = 420,
        VwChromaSubsampling_422 = 422,
        VwChromaSubsampling_444 = 444,
        VwChromaSubsampling_FORCE32 = 0x7FFFFFFF,
        _411 = VwChromaSubsampling_411, VW_CHROMASS_411 = VwChromaSubsampling_411,
        _420 = VwChromaSubsampling_420, VW_CHROMASS_420 = VwChromaSubsampling_420, VW_CHROMA_SUBSAMPLING_420 = VwChromaSubsampling_420,
        _422 = VwChromaSubsampling_422, VW_CHROMASS_422 = VwChromaSubsampling_422, VW_CHROMA_SUBSAMPLING_422 = VwChromaSubsampling_422,
        _444 = VwChromaSubsampling_444, VW_CHROMASS_444 = VwChromaSubsampling_444, VW_CHROMA_SUBSAMPLING_444 = VwChromaSubsampling_444,
        // Formats the callers name that this list has no member for.
        _421 = 421, VW_CHROMASS_420_A = 1420,
    }

    /// <summary>
    /// Four bytes in this order. Each field name carries both a YCbCr channel and an RGB channel,
    /// so which one applies depends on the colour space in use.
    /// </summary>
    public struct VwColor32
    {
        public byte uiCrB;
        public byte uiCbG;
        public byte uiYR;
        public byte uiAlpha;
    }

    public enum VwColorKey
    {
        VwColorKey_SRC = 0,
        VwColorKey_SRC_LOW = 1,
        VwColorKey_SRC_HIGH = 2,
        VwColorKey_FORCE32 = 0x7FFFFFFF,
        Single = VwColorKey_SRC, Fixed = VwColorKey_SRC, VwColorKey_Single = VwColorKey_SRC,
        Low = VwColorKey_SRC_LOW, VwColorKey_Low = VwColorKey_SRC_LOW, High = VwColorKey_SRC_HIGH, VwColorKey_High = VwColorKey_SRC_HIGH,
    }

    public enum VwColorSpace
    {
        VwColorSpace_UNDEFINED = 0,
        VwColorSpace_RGB = 1,
        VwColorSpace_RGB_LIMITED = 2,
        VwColorSpace_YCBCR_BT_601 = 3,
        VwColorSpace_YCBCR_BT_709 = 4,
        VwColorSpace_FORCE32 = 0x7FFFFFFF,
        Rgb = VwColorSpace_RGB, Yuv = VwColorSpace_YCBCR_BT_601, YCC = VwColorSpace_YCBCR_BT_709,
        // A colour space the callers name that this list has no member for.
        ITUR2020 = 5,
    }

    public enum VwDebugData
    {
        VwDebugData_None = 0,
        VwDebugData_DROPPED_FRAME_CNT_NO_BUFFER = 1,
        VwDebugData_DROPPED_FRAME_CNT_INPUT = 2,
        VwDebugData_DROPPED_FRAME_CNT_NETWORK = 3,
        VwDebugData_DROPPED_FRAME_CNT_REPEATED = 4,
        VwDebugData_DROPPED_FRAME_CNT_MISSING = 5,
        VwDebugData_FORCE32 = 0x7FFFFFFF,
        VW_DEBUG_VIDEO_90DEGREE_DROPPED_FRAME_COUNT = VwDebugData_DROPPED_FRAME_CNT_NO_BUFFER, VW_DEBUG_VIDEO_INPUT_DROPPED_FRAME_COUNT = VwDebugData_DROPPED_FRAME_CNT_INPUT,
        VW_DEBUG_VIDEO_NETWORK_DROPPED_FRAME_COUNT = VwDebugData_DROPPED_FRAME_CNT_NETWORK, VW_DEBUG_VIDEO_REPEAT_DROPPED_FRAME_COUNT = VwDebugData_DROPPED_FRAME_CNT_REPEATED,
    }


    //Enum
    public enum VwDeinterlacing
    {
        VwDeinterlacing_DEFAULT = 0x00000000,
        VwDeinterlacing_BOB = 0x00000001,
        VwDeinterlacing_TOP_FIELD_ONLY = 0x00000002,
        VwDeinterlacing_BOTTOM_FIELD_ONLY = 0x00000003,
        VwDeinterlacing_WEAVE = 0x00000004,
        VwDeinterlacing_MADI = 0x00000005,
        VwDeinterlacing_FORCE32 = 0x7FFFFFFF,
        VwDeinterlacing_Off = VwDeinterlacing_DEFAULT, VwDeinterlacing_Weave = VwDeinterlacing_WEAVE,
        VwDeinterlacing_AdaptiveFieldAdaptive = VwDeinterlacing_MADI, VwDeinterlacing_AdaptiveFieldField = VwDeinterlacing_MADI,
        VwDeinterlacing_AdaptiveFrameAdaptive = VwDeinterlacing_MADI, VwDeinterlacing_AdaptiveFrameField = VwDeinterlacing_MADI,
    }

    //Enum
    public enum VwFileFormat
    {
        VwFileFormat_UNDEFINED = 0x00000000,
        VwFileFormat_MP4 = 0x00000001,
        VwFileFormat_FORCE32 = 0x7FFFFFFF,
        VW_FILE_FORMAT_MP4 = VwFileFormat_MP4,
    }

    public enum VwFileOutEvent
    {
        VwFileOutEvent_NONE = 0x00000000, /**< No event happened. */
        VwFileOutEvent_STATUS_CHANGE = 0x00000001, /**< Status is changed. The filed eChangedFileOutStatus in vwFileOutEvent_struct keeps the current status. */
        VwFileOutEvent_FORCE32 = 0x7FFFFFFF /**< Force winddword type. Padding only */
    }

    public enum VwFileOutStatus
    {
        VwFileOutStatus_UNKNOWN = 0,
        VwFileOutStatus_READY = 1,
        VwFileOutStatus_WRITING = 2,
        VwFileOutStatus_ERROR = 3,
        VwFileOutStatus_FORCE32 = 0x7FFFFFFF,
    }

    public enum VwFiltering
    {
        VwFiltering_DEFAULT = 0x00000000,
        VwFiltering_NEAREST = 0x00000001,
        VwFiltering_BILINEAR = 0x00000002,
        VwFiltering_FORCE32 = 0x7FFFFFFF
    }

    public enum VwH264EncEvent
    {
        VwH264EncEvent_NONE = 0x00000000, /**< No event happened. */
        VwH264EncEvent_STATUS_CHANGE = 0x00000001, /**< Status is changed. The filed eChangedEncStatus in vwH264EncEvent_struct keeps the current status. */
        VwH264EncEvent_FORCE32 = 0x7FFFFFFF /**< Force winddword type. Padding only */
    }

    /// <summary>
    /// Field order has to match the native parameter block. uiReserved0 keeps that block at its
    /// expected size.
    /// </summary>
    public struct VwH264EncParams
    {
        public VwSize oResolution;

        public VwRatio oFrameRate;

        public uint hSrcID;//VW_INPUT_HANDLE

        public VwRegionMode eSrcRegionMode;

        public VwRectF oSrcRegion;

        public VwH264RateControlMode eRateControlMode;

        public uint uiTargetBitRate; //VW_H264_BITRATE_AUTO

        public uint uiMaxBitRate; //VW_H264_BITRATE_AUTO

        public int iMinQP; //VW_H264_QP_AUTO

        public int iMaxQP; //VW_H264_QP_AUTO

        public VwH264EncodeMode eEncodeMode;

        public VwH264Profile eProfile;

        public uint uiIPeriod; //VW_H264_I_PERIOD_AUTO

        public uint uiPPeriod; //VW_H264_P_PERIOD_AUTO

        public VwBitDepth eBitDepth;

        public VwChromaSubsampling eChromaSubSampling;

        public uint uiReserved0;
    }

    public enum VwH264EncStatus
    {
        VwH264EncStatus_UNKNOWN = 0,
        VwH264EncStatus_READY = 1,
        VwH264EncStatus_ENCODING = 2,
        VwH264EncStatus_ERROR = 3,
        VwH264EncStatus_PENDING = 4,
        VwH264EncStatus_FORCE32 = 0x7FFFFFFF,
        VW_H264_UNKNOWN = VwH264EncStatus_UNKNOWN, VW_H264_STOPPED = VwH264EncStatus_READY,
        Encoding = VwH264EncStatus_ENCODING, VW_H264_ENCODING = VwH264EncStatus_ENCODING, VW_H264_WAIT_NEW_BUFFER = VwH264EncStatus_PENDING,
    }

    public enum VwH264EncodeMode //: Four-valued enumerator
    {
        VwH264EncodeMode_DEFAULT = 0x00000000, /**< General-purpose VBR encoding mode */
        VwH264EncodeMode_HIGH_QUALITY = 0x00000001, /**< Mastering and archiving VBR encoding mode */
        VwH264EncodeMode_LOW_LATENCY = 0x00000002, /**< Mobile and low bandwidth VBR encoding mode */
        VwH264EncodeMode_DESKTOP = 0x00000003, /**< Full frame rate desktop screen encoding mode */
        VwH264EncodeMode_FORCE32 = 0x7FFFFFFF,
        // The controller's names for the same modes.
        VW_H264_ENCODE_NORMAL = VwH264EncodeMode_DEFAULT,
        VW_H264_ENCODE_FAST = VwH264EncodeMode_LOW_LATENCY, VW_H264_ENCODE_VERY_FAST = VwH264EncodeMode_DESKTOP, VW_H264_ENCODE_LONG_TERM = VwH264EncodeMode_HIGH_QUALITY,
    }

    /// <summary>
    /// The non-zero values are the numbers H.264 uses for its profiles. For example, 66 is baseline
    /// and 100 is high.
    /// </summary>
    public enum VwH264Profile
    {
        VwH264Profile_AUTO = 0,
        VwH264Profile_BASELINE = 66, /**< H.264 baseline profile */
        VwH264Profile_MAIN = 77, /**< H.264 main profile */
        VwH264Profile_HIGH = 100, /**< H.264 high profile */
        VwH264Profile_HIGH_10 = 110, /**< H.264 high 10 profile */
        VwH264Profile_HIGH_422 = 122, /**< H.264 high 422 profile */
        VwH264Profile_HIGH_444 = 244, /**< H.264 high 444 profile */
        VwH264Profile_CAVLC_444_INTRA = 44, /**< H.264 CAVLC 444 profile */
        VwH264Profile_FORCE32 = 0x7FFFFFFF, /**< VwH264Profile force winddword type. Padding only */
        VW_H264_PROFILE_BASELINE = VwH264Profile_BASELINE, VW_H264_PROFILE_MAIN = VwH264Profile_MAIN, VW_H264_PROFILE_HIGH = VwH264Profile_HIGH,
        VW_H264_PROFILE_HIGH10 = VwH264Profile_HIGH_10, VW_H264_PROFILE_HIGH422 = VwH264Profile_HIGH_422, VW_H264_PROFILE_HIGH444 = VwH264Profile_HIGH_444,
        VW_H264_PROFILE_CAVLC444 = VwH264Profile_CAVLC_444_INTRA,
        // A profile the callers name that this list has no member for.
        VW_H264_PROFILE_CQP = 1,
    }

    public enum VwH264RateControlMode
    {
        VwH264RateControlMode_DEFAULT = 0x00000000, /**< VBR, variable bit rate, from target bitrate to max bitrate */
        VwH264RateControlMode_CBR = 0x00000001, /**< CBR, constant bit rate */
        VwH264RateControlMode_VBR = 0x00000002, /**< VBR, variable bit rate, from target bitrate to max bitrate */
        VwH264RateControlMode_FORCE32 = 0x7FFFFFFF, /**< VwH264RateControlMode force winddword type. Padding only */
        VW_H264_RC_MODE_CBR = VwH264RateControlMode_CBR, VW_H264_RC_MODE_VBR = VwH264RateControlMode_VBR,
        // A mode the callers name that this list has no member for.
        VW_H264_RC_MODE_QP = 3,
    }

    /// <summary>
    /// ByValArray with SizeConst = 2 lays out each array inline as two uints. Assign arrays of
    /// exactly two elements, because the marshaller rejects shorter ones.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct VwImageBufFmt
    {
        public uint uiWidth;

        public uint uiHeight;

        public uint uiPitchBytes;

        public VwPixelFormat ePixelFormat;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public uint[] auiExtraPlaneOffset;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public uint[] auiExtraPlanePitchBytes;
    }

    /// <summary>
    /// The flags are separate bits and can be combined. TOPMOST and NOTTOPMOST are different bits,
    /// not opposite states of one bit.
    /// </summary>
    public enum VwInitBkgFlag
    {
        VwInitBkgFlag_NONE = 0x00000000, /** Default */
        // The default background window, as the callers name it in GUI and background use.
        Gui = VwInitBkgFlag_NONE, VW_BKGFLAG_BACKGROUND = VwInitBkgFlag_NONE,
        VwInitBkgFlag_NO_TRANSPARENCY = 0x00000001, /** <Background window always has Black background, the flag has no effect in client */
        VwInitBkgFlag_WINDOW_TOPMOST = 0x00000002, /** Background window is always on top */
        VwInitBkgFlag_WINDOW_NOTTOPMOST = 0x00000004, /** Background window is definitively not top most */
        VwInitBkgFlag_DISABLE_RENDERING_ON_THIRD_PARTY_ADAPTERS = 8, /** Does not render on third party adapters */
        VwInitBkgFlag_FORCE32 = 0x7FFFFFFF,
        // Flags the callers name that this list has no member for.
        VW_INIT_BKGFLAG_AREAS_CHROMAKEY = 0x10, VW_INIT_BKGFLAG_AREAS_DISABLED = 0x20, VW_INIT_BKGFLAG_CABINET = 0x40, VW_INIT_BKGFLAG_CABINET_DISABLED = 0x80,
    }

    /// <summary>
    /// The uint backing type is what lets FORCE32 be 0xFFFFFFFF. The flags combine with OR; for
    /// example, ASYNC | LOW_LATENCY is 0x5.
    /// </summary>
    public enum VwIpConnectFlag : uint
    {
        VwIpConnectFlag_NONE = 0x00000000, /**< Default */
        VwIpConnectFlag_ASYNC = 0x00000001, /**< Async flag activates an asynchronous connection. */
        VwIpConnectFlag_TRYMULTICAST = 0x00000002, /**< Perform a quick multicast capability check and try multicast before unicast as a fallback */
        VwIpConnectFlag_LOW_LATENCY = 0x00000004, /**< Work in low latency mode, if the stream allows it */
        VwIpConnectFlag_RTSP_INTERLEAVED = 0x00000008, /**< Use RTSP Interleaved mode, unicast only */
        VwIpConnectFlag_FORCE32 = 0xFFFFFFFF,
        VwIpConnectFlag_Multicast = VwIpConnectFlag_TRYMULTICAST, VwIpConnectFlag_LowLatency = VwIpConnectFlag_LOW_LATENCY, VwIpConnectFlag_RTSPInterleave = VwIpConnectFlag_RTSP_INTERLEAVED,
        // Flags the callers name that this list has no member for.
        VwIpConnectFlag_ForceStop = 0x10, VwIpConnectFlag_LargePacket = 0x20, VwIpConnectFlag_ExtendedMediaStreaming = 0x40,
    }

    /// <summary>
    /// These flags start at 0x10000, above every VwIpConnectFlag bit. The two sets can therefore
    /// share one 32-bit word without overlapping.
    /// </summary>
    public enum VwIpConnectPrivateFlag : uint
    {
        VwIpConnectPrivateFlag_NONE = 0x00000000, /**< Default */
        VwIpConnectPrivateFlag_XMSL = 0x00010000, /**< Connect to an Matrox XMSL server vwIpServer_struct::szUrl. */
        VwIpConnectPrivateFlag_LARGE_PACKET = 0x00020000, /**< Use high bandwidth large packets (256k).  By default, the cards use 128k packets. */
        VwIpConnectPrivateFlag_FORCE32 = 0xFFFFFFFF

    }

    /// <summary>
    /// No CharSet is given, so the string marshals as ANSI. That makes 2048 one-byte characters
    /// inline, one of which holds the terminator.
    /// </summary>
    public struct VwIpConnectionConfig
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2048)]
        public string szUrl;
    }

    /// <summary>
    /// These values are sequential states, not flags. Only one status applies at a time.
    /// </summary>
    public enum VwIpConnectionStatus
    {
        VwIpConnectionStatus_UNDETERMINED = 0x00000000,
        VwIpConnectionStatus_DISCONNECTED = 0x00000001, /**< Disconnected */
        VwIpConnectionStatus_CONNECTED = 0x00000002, /**< Connected */
        VwIpConnectionStatus_IN_PROGRESS = 0x00000003, /**< Connection is in progress */
        VwIpConnectionStatus_IN_RECOVERY = 0x00000004, /**< Connection attempt is in progress because the connection experienced a problem */
        VwIpConnectionStatus_FORCE32 = 0x7FFFFFFF
    }

    public struct VwIpRecoveryConfig
    {
        public uint uiAttemptCount; //VW_IP_RECOVERY_ATTEMPT_COUNT_INFINITE

        public uint uiAttemptDelay; //VW_IP_RECOVERY_ATTEMPT_DELAY_MINIMUM

        public uint uiStartDelay; //VW_IP_RECOVERY_START_DELAY_IMMEDIATE
    }


    /// <summary>
    /// Each event is a separate bit, so one value can report several events. For example, 0x14 is
    /// connection lost plus auto recovery finished.
    /// </summary>
    public enum VwIpStreamInEvent : uint
    {
        VwIpStreamInEvent_NONE = 0x00000000, /**< No event happened. */
        VwIpStreamInEvent_CONNECT_ASYNC_RESULT = 0x00000001, /**< Result of the asynchronous connection */
        VwIpStreamInEvent_DISCONNECT_ASYNC_RESULT = 0x00000002, /**< Result of the asynchronous disconnection */
        VwIpStreamInEvent_CONNECTION_LOST = 0x00000004, /**< Connection was lost */
        VwIpStreamInEvent_AUTO_RECOVERY_STARTED = 0x00000008, /**< Auto recovery has started */
        VwIpStreamInEvent_AUTO_RECOVERY_FINISHED = 0x00000010, /**< Auto recovery has finished */
        VwIpStreamInEvent_FORCE32 = 0xFFFFFFFF, /**< Force winddword type. Padding only */
        VW_IP_STREAM_IN_EVENT_CONNECTED = VwIpStreamInEvent_CONNECT_ASYNC_RESULT,
    }
}
