using System;
using System.Runtime.InteropServices;

namespace NorreTra.VideoWall.Native.SolvitraAPI.Types
{
    /// <summary>
    /// Each value is a separate bit, so a capability field can combine them. For example, 0x6 means
    /// desktop plus feature.
    /// </summary>
    public enum MTXAPI_CONFIG_USAGE
    {
        MTXAPI_CONFIG_USAGE_UNUSED = 0x00000001,
        MTXAPI_CONFIG_USAGE_DESKTOP = 0x00000002,
        MTXAPI_CONFIG_USAGE_FEATURE = 0x00000004,
        // A usage the callers name that this list has no member for.
        MTXAPI_CONFIG_USAGE_VGA_ONLY = 0x00000008,
    }

    /// <summary>
    /// Numbering starts at 1 for 0 degrees and 0 means unknown. The value is not degrees divided by
    /// 90; for example, 90 degrees is 2.
    /// </summary>
    public enum MTXAPI_ORIENTATION
    {
        MTXAPI_ORIENTATION_UNKNOWN = unchecked((int)(0x00000000L)),
        MTXAPI_ORIENTATION_0 = unchecked((int)(0x00000001L)),
        MTXAPI_ORIENTATION_90 = unchecked((int)(0x00000002L)),
        MTXAPI_ORIENTATION_180 = unchecked((int)(0x00000003L)),
        MTXAPI_ORIENTATION_270 = unchecked((int)(0x00000004L))
    }

    /// <summary>
    /// These values are sequential, not bits. 3 is its own value and not the combination of 1 and 2
    /// as it would be in MTXAPI_CONFIG_USAGE.
    /// </summary>
    public enum MTXAPI_OUTPUT_USAGE
    {
        MTXAPI_OUTPUT_USAGE_UNUSED = 0x00000001,
        MTXAPI_OUTPUT_USAGE_DESKTOP = 0x00000002,
        MTXAPI_OUTPUT_USAGE_FEATURE = 0x00000003,
        // A usage the callers name that this list has no member for.
        MTXAPI_OUTPUT_USAGE_CONSOLE = 0x00000004,
    }
    public enum MTXAPI_PIXEL_FORMAT
    {
        MTXAPI_PIXEL_FORMAT_UNKNOWN = unchecked((int)(0x00000000L)),
        MTXAPI_PIXEL_FORMAT_COLOR_8BPP = unchecked((int)(0x00000001L)),
        MTXAPI_PIXEL_FORMAT_COLOR_16BPP = unchecked((int)(0x00000002L)),
        MTXAPI_PIXEL_FORMAT_COLOR_24BPP = unchecked((int)(0x00000003L)),
        MTXAPI_PIXEL_FORMAT_COLOR_32BPP = unchecked((int)(0x00000004L)),
        MTXAPI_PIXEL_FORMAT_COLOR_GIGACOLOR = unchecked((int)(0x00000005L)),
        MTXAPI_PIXEL_FORMAT_GRAY_8BPP_LINEAR = unchecked((int)(0x00000006L)),
        MTXAPI_PIXEL_FORMAT_GRAY_8BPP_NON_LINEAR = unchecked((int)(0x00000007L)),
        MTXAPI_PIXEL_FORMAT_GRAY_8BPP_PROGRAMMABLE = unchecked((int)(0x00000008L)),
        MTXAPI_PIXEL_FORMAT_GRAY_KILOGRAY = unchecked((int)(0x00000009L))
    }

    /// <summary>
    /// Success is zero and every failure is negative, so testing for a result below zero catches
    /// any failure.
    /// </summary>
    public enum MTXAPI_RESULT
    {
        MTXAPI_RESULT_SUCCESS = 0,
        MTXAPI_RESULT_FAILURE = -1,
        MTXAPI_RESULT_API_NOT_INITIALIZED = -2,
        MTXAPI_RESULT_BAD_PARAM = -3,
        MTXAPI_RESULT_UNSUPPORTED_VERSION = -4,
        MTXAPI_RESULT_NO_MORE_DATA = -5,
        MTXAPI_RESULT_PARAM_OUT_OF_RANGE = -6,
        MTXAPI_RESULT_FAILURE_INCOMPATIBLE_ADAPTER = -7,
        MTXAPI_RESULT_INVALID_HANDLE = -8,
        MTXAPI_RESULT_FAILURE_RESOURCE_IN_USE = -9,
        MTXAPI_RESULT_FAILURE_INVALID_OPERATION = -10,
        MTXAPI_RESULT_MODE_NOT_AVAILABLE_IN_STRETCH = -11,
        MTXAPI_RESULT_DISPLAYS_NOT_SEQUENTIAL = -12,
        MTXAPI_RESULT_REFRESH_RATE_MISMATCH_IN_STRETCH = -13,
        MTXAPI_RESULT_REFRESH_RATE_MISMATCH_IN_CLONE = -14,
        MTXAPISUCCESS = MTXAPI_RESULT_SUCCESS,
    }

    public enum MTXAPI_VIDEO_SIGNAL_STANDARD
    {
        MTXAPI_VIDEO_SIGNAL_STANDARD_UNINITIALIZED = 0x00000000,
        MTXAPI_VIDEO_SIGNAL_STANDARD_UNDEFINED = 0x00000001,
        MTXAPI_VIDEO_SIGNAL_STANDARD_DMT = 0x00000002,
        MTXAPI_VIDEO_SIGNAL_STANDARD_DMT_R = 0x00000003,
        MTXAPI_VIDEO_SIGNAL_STANDARD_CVT = 0x00000004,
        MTXAPI_VIDEO_SIGNAL_STANDARD_CVT_R = 0x00000005,
        MTXAPI_VIDEO_SIGNAL_STANDARD_DDC = 0x00000006,
        MTXAPI_VIDEO_SIGNAL_STANDARD_GTF = 0x00000007,
        MTXAPI_VIDEO_SIGNAL_STANDARD_DTV_EIA_770_2_A = 0x00000008,
        MTXAPI_VIDEO_SIGNAL_STANDARD_DTV_SMPTE293M_NTSC = 0x00000009,
        MTXAPI_VIDEO_SIGNAL_STANDARD_DTV_ITU_R_BT_1358_PAL = 0x0000000a,
        MTXAPI_VIDEO_SIGNAL_STANDARD_DTV_SMPTE296M = 0x0000000b,
        MTXAPI_VIDEO_SIGNAL_STANDARD_DTV_SMPTE295M = 0x0000000c,
        MTXAPI_VIDEO_SIGNAL_STANDARD_DTV_SMPTE274M = 0x0000000d,
        MTXAPI_VIDEO_SIGNAL_STANDARD_TV_PAL = 0x0000000e,
        MTXAPI_VIDEO_SIGNAL_STANDARD_TV_NTSC = 0x00000016,
        MTXAPI_VIDEO_SIGNAL_STANDARD_DTV_CEA_861_B = 0x00000020,
        MTXAPI_VIDEO_SIGNAL_STANDARD_VSS_CUSTOM = 0x00000021,
        MTXAPI_VIDEO_SIGNAL_STANDARD_SMPTE = 0x00000022
    }

    /// <summary>
    /// The three pointers refer to native memory that belongs to the configuration until
    /// SolvitraReleaseConfig is called. Each count field gives the number of elements behind the pointer
    /// that follows it.
    /// </summary>
    public struct SolvitraConfig
    {

        public uint uiVersion;
        /// <summary>
        /// Inside a struct, a bool marshals by default as a 4-byte Win32 BOOL, not as a single
        /// byte.
        /// </summary>
        public bool bJoinEnabled;
        public uint uiAdapterCount;
        public System.IntPtr paoAdapters;
        public uint uiDisplayCount;
        public nint paoDisplays;
        public uint uiOutputCount;
        public nint paoOutputs;
    }

    /// <summary>
    /// With CharSet.Unicode, each ByValTStr becomes an inline UTF-16 buffer whose SizeConst counts
    /// characters. SizeConst = 8 is therefore 16 bytes, and one character of it holds the
    /// terminator.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SolvitraAdapterInfo
    {
        public uint uiVersion;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string szIdentifier;

        public uint uiVendorId;
        public uint uiDeviceId;
        public uint uiSubsystemId;
        public uint uiRevision;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szBoardSerialNumber;
        public uint uiChainId;
        public uint uiOutputCount;
        /// <summary>
        /// The "papo" prefix marks a pointer to an array of pointers, with uiOutputCount entries.
        /// </summary>
        public System.IntPtr papoOutputs;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SolvitraDisplayConfig
    {

        public uint uiVersion;

        public MTXAPI_CONFIG_USAGE eUsageCapability;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string szIdentifier;

        public MTXAPI_CONFIG_USAGE eUsage;

        public bool bIsPrimary;

        public MTXAPI_PIXEL_FORMAT ePixelFormat;

        public SolvitraRectangle oBounds;

        public uint uiUsedOutputCount;

        public uint uiOutputCount;

        /// <summary>
        /// A pointer to an array of output pointers. uiOutputCount gives the total, and
        /// uiUsedOutputCount gives how many of them are in use.
        /// </summary>
        public IntPtr papoOutputs;

    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SolvitraOutputConfig
    {
        public uint uiVersion;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string szIdentifier;

        public bool bUsed;

        public MTXAPI_ORIENTATION eOrientation;

        public SolvitraRectangle oBounds;

        public IntPtr poMode;

        /// <summary>
        /// Points back to the adapter that owns this output, inside the same native configuration
        /// memory.
        /// </summary>
        public IntPtr poParentAdapter;

        public uint uiModeCount;

        public IntPtr paoModes;

        public IntPtr poDefaultModes;

        public bool bMonitorDetected;

        public uint uiMonitorIndex;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SolvitraOutputInfo
    {
        public uint uiVersion;

        public bool bCompatible;

        public MTXAPI_OUTPUT_USAGE eUsage;

        public bool bMonitorDetected;

        public uint uiMonitorIndex;

        /// <summary>
        /// 256 characters in UTF-16 occupy 512 bytes inline.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szDisplay;

        public int iLeft;
        public int iTop;
        public int iRight;
        public int iBottom;
    }

    /// <summary>
    /// There is no StructLayout attribute, so the default sequential layout fixes the field order.
    /// </summary>
    public struct SolvitraOutputMode
    {
        public uint uiVersion;

        public bool bAvailable;

        public uint uiWidth;

        public uint uiHeight;

        /// <summary>
        /// The refresh rate is a fraction. For example, 60000/1001 gives about 59.94 Hz, and 60/1
        /// gives exactly 60 Hz.
        /// </summary>
        public uint uiVRefreshNumerator;

        public uint uiVRefreshDenominator;

        public MTXAPI_VIDEO_SIGNAL_STANDARD eVidStandard;
    }

    public struct SolvitraRectangle
    {
        public int iLeft;
        public int iTop;
        public int iRight;
        public int iBottom;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SolvitraSubOutputInfo
    {
        public uint uiVersion;

        public bool bCompatible;

        public MTXAPI_OUTPUT_USAGE eUsage;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szDisplay;

        public int iLeft;
        public int iTop;
        public int iRight;
        public int iBottom;
    }
}
