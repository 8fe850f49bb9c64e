using System;

namespace NorreTra.VideoWall.Native.VWLib.Types
{
    /// <summary>
    /// VwPixelFormat 
    /// Specifies the possible color ordering and bit depth of video frame
    /// </summary>
    public enum VwPixelFormat 
    {
        /// <summary>
        /// Numbering does not follow declaration order (NV12 is 7, I420 is 9, YV12 is 8), so the
        /// numbers must match the native values rather than be renumbered to follow the list.
        /// </summary>
        VwPixelFormat_UNDEFINED         = 0,
        VwPixelFormat_X8R8G8B8          = 1,
        VwPixelFormat_A8R8G8B8          = 2,
        // Bitmap Format32bppArgb memory, as the callers name it.
        VwPixelFormat_RGBA8888 = VwPixelFormat_A8R8G8B8, VwPixelFormat_ARGB = VwPixelFormat_A8R8G8B8,
        VwPixelFormat_X8B8G8R8          = 5,
        VwPixelFormat_A8B8G8R8          = 6,
        VwPixelFormat_UYVY              = 3,
        VwPixelFormat_YUY2              = 4,
        VwPixelFormat_X8Y8U8V8          = 10,
        VwPixelFormat_A8Y8U8V8          = 11,
        VwPixelFormat_X8V8Y8U8          = 12,
        VwPixelFormat_A8V8Y8U8          = 13,
        VwPixelFormat_X8U8Y8V8          = 14,
        VwPixelFormat_A8U8Y8V8          = 15,
        /// <summary>
        /// MP names list planes separated by underscores, so Y8_V8U8 is a luma plane followed by
        /// one interleaved V/U plane, and the trailing number gives the chroma subsampling.
        /// </summary>
        VwPixelFormat_MP_Y8_V8U8_444    = 16,
        VwPixelFormat_MP_Y8_V8U8_422    = 17,
        VwPixelFormat_NV12              = 7,
        VwPixelFormat_MP_Y8_V8U8_411    = 18,
        VwPixelFormat_MP_G8_R8_B8       = 19,
        VwPixelFormat_MP_Y8_U8_V8_444   = 20,
        VwPixelFormat_MP_Y8_U8_V8_422   = 21,
        VwPixelFormat_I420              = 9,
        VwPixelFormat_MP_Y8_U8_V8_411   = 22,
        VwPixelFormat_MP_Y8_V8_U8_444   = 23,
        VwPixelFormat_MP_Y8_V8_U8_422   = 24,
        VwPixelFormat_YV12              = 8,
        VwPixelFormat_MP_Y8_V8_U8_411   = 25,

        /// <summary>
        /// From 26 on the formats use more than 8 bits per component; X2 or A2 marks two padding or
        /// alpha bits alongside three 10-bit components.
        /// </summary>
        VwPixelFormat_X2R10G10B10       = 26,
        VwPixelFormat_A2R10G10B10       = 27,
        VwPixelFormat_X2B10G10R10       = 28,
        VwPixelFormat_A2B10G10R10       = 29,
        /// <summary>
        /// The 82 formats sit apart from the 10-bit ones as distinct values and must not be treated
        /// as aliases of them.
        /// </summary>
        VwPixelFormat_X2R82G82B82       = 30,
        VwPixelFormat_A2R82G82B82       = 31,
        VwPixelFormat_X2B82G82R82       = 32,
        VwPixelFormat_A2B82G82R82       = 33,
        VwPixelFormat_X2U10Y10V10       = 34,
        VwPixelFormat_A2U10Y10V10       = 35,
        VwPixelFormat_X2V10Y10U10       = 36,
        VwPixelFormat_A2V10Y10U10       = 37,
        VwPixelFormat_X2U82Y82V82       = 38,
        VwPixelFormat_A2U82Y82V82       = 39,
        VwPixelFormat_X2V82Y82U82       = 40,
        VwPixelFormat_A2V82Y82U82       = 41,
        /// <summary>
        /// X2 in a planar name marks two padding bits per sample, and the final number again gives
        /// the chroma subsampling.
        /// </summary>
        VwPixelFormat_MP_Y10_V10U10_X2_444  = 42,
        VwPixelFormat_MP_Y10_V10U10_X2_422  = 43,
        VwPixelFormat_MP_Y10_V10U10_X2_420  = 44,
        VwPixelFormat_MP_Y10_V10U10_X2_411  = 45,
        VwPixelFormat_MP_Y82_V82U82_X2_444  = 46,
        VwPixelFormat_MP_Y82_V82U82_X2_422  = 47,
        VwPixelFormat_MP_Y82_V82U82_X2_420  = 48,
        VwPixelFormat_MP_Y82_V82U82_X2_411  = 49,
        VwPixelFormat_MP_Y10_U10_V10_X2_444 = 50,
        VwPixelFormat_MP_Y10_U10_V10_X2_422 = 51,
        VwPixelFormat_MP_Y10_U10_V10_X2_420 = 52,
        VwPixelFormat_MP_Y10_U10_V10_X2_411 = 53,
        VwPixelFormat_MP_Y82_U82_V82_X2_444 = 54,
        VwPixelFormat_MP_Y82_U82_V82_X2_422 = 55,
        VwPixelFormat_MP_Y82_U82_V82_X2_420 = 56,
        VwPixelFormat_MP_Y82_U82_V82_X2_411 = 57,
        VwPixelFormat_MP_Y10_V10_U10_X2_444 = 58,
        VwPixelFormat_MP_Y10_V10_U10_X2_422 = 59,
        VwPixelFormat_MP_Y10_V10_U10_X2_420 = 60,
        VwPixelFormat_MP_Y10_V10_U10_X2_411 = 61,
        VwPixelFormat_MP_Y82_V82_U82_X2_444 = 62,
        VwPixelFormat_MP_Y82_V82_U82_X2_422 = 63,
        VwPixelFormat_MP_Y82_V82_U82_X2_420 = 64,
        VwPixelFormat_MP_Y82_V82_U82_X2_411 = 65,
        /// <summary>
        /// FORCE32 is a width sentinel, not a pixel format.
        /// </summary>
        VwPixelFormat_FORCE32           = 0x7FFFFFFF,
    }

    /// <summary>
    /// VwPoint
    /// Defines a two-dimentional point structure by integers
    /// </summary>
    public struct VwPoint 
    {
        /// <summary>x-coordinate</summary>
        public UInt32 uX;

        /// <summary>y-coordinate</summary>
        public UInt32 uY;
    }

    /// <summary>
    /// VwPointF
    /// Defines a two-dimentional point structure by floats
    /// </summary>
    public struct VwPointF
    { 
        /// <summary>x-coordinate</summary>
        public float fX;

        /// <summary>y-coordinate</summary>
        public float fY;
    }

    /// <summary>
    /// VwPolarity
    /// used to identify the polarity of either h-sync or v-sync signal of a video source  
    /// </summary>
    public enum VwPolarity
    {
        /// <summary>
        /// UNDEFINED means the polarity was not detected or not set, so it is neither positive nor
        /// negative.
        /// </summary>
        VwPolarity_UNDEFINED = 0,

        /// <summary>Positive polarity</summary>
        VwPolarity_POSITIVE = 1,

        /// <summary>Negative polarity</summary>
        VwPolarity_NEGATIVE = -1,

        /// <summary>
        /// This sentinel is 0x7FFFFF, not the 0x7FFFFFFF used elsewhere; the enum is int-sized in
        /// C# either way, and NEGATIVE at -1 already depends on a signed 32-bit layout.
        /// </summary>
        VwPolarity_FORCE32 = 0x7FFFFF,
        Negative = VwPolarity_NEGATIVE, Positive = VwPolarity_POSITIVE,
    }

    /// <summary>
    /// VwPreviewGetFrameFlag
    /// Used to specify the operation type of VwWindow.GetFrame()
    /// </summary>
    public enum VwPreviewGetFrameFlag
    {
        /// <summary>
        /// NONE requests the default operation and ASYNC requests the asynchronous one; the two are
        /// exclusive values, not combinable bits.
        /// </summary>
        VwPreviewGetFrameFlag_NONE      = 0,
        VwPreviewGetFrameFlag_ASYNC     = 1,
        VwPreviewGetFrameFlag_FORCE32   = 0x7FFFFFFF,
    }

    /// <summary>
    /// VwRatio
    /// 
    /// </summary>
    public struct VwRatio
    {
        /// <summary>
        /// Numerator and denominator of a rational value; a rate of 60000/1001 gives about 59.94,
        /// and a zero denominator has no defined meaning.
        /// </summary>
        public uint uiNum;
        public uint uiDenum;
    }

    /// <summary>
    /// VwRect
    /// Defines a rectangle structure
    /// </summary>
    public struct VwRect
    {
        /// <summary>
        /// Edges are signed, so a rectangle may extend to negative coordinates; width is iRight
        /// minus iLeft, for example 1920 - 0 = 1920.
        /// </summary>
        public int iLeft;
        public int iTop;
        public int iRight;
        public int iBottom;
    }

    /// <summary>
    /// VwRectF
    /// Defines a floating pint rectangle structure
    /// </summary>
    public struct VwRectF
    {
        /// <summary>
        /// Floating-point edges, used where coordinates are fractions of a frame rather than
        /// pixels.
        /// </summary>
        public float fLeft;
        public float fTop;
        public float fRight;
        public float fBottom;
    }

    /// <summary>
    /// VwRegionMode
    /// Specifies the operation mode of a window crop region
    /// </summary>
    public enum VwRegionMode
    { 
        /// <summary>
        /// Make entire window as crop region (pre-defined value. setting this value to user defined regions do nothing)  
        /// </summary>
        VwRegionMode_FULL           = 0,

        /// <summary>
        /// Specifies the crop region by absolute coordinate
        /// </summary>
        VwRegionMode_ABSOLUTE_CROP  = 1,

        /// <summary>
        /// Specifies the crop region by relative coordinate
        /// </summary>
        VwRegionMode_RELATIVE       = 2,

        /// <summary>
        /// FORCE32 keeps the mode 32 bits wide for the native interface.
        /// </summary>
        VwRegionMode_FORCE32        = 0x7FFFFFFF,
        // A mode the callers name that this list has no member for.
        VW_REGION_MODE_EXCLUDE = 3,
    };

    /// <summary>
    /// VwRotation
    /// Specifies the possible rotation operation of video frame
    /// </summary>
    public enum VwRotation : uint
    { 
        /// <summary>
        /// Steps are quarter turns, so the angle is the value times 90 degrees (3 gives 270).
        /// </summary>
        VwRotation_NONE             = 0,
        VwRotation_90               = 1,
        VwRotation_180              = 2,
        VwRotation_270              = 3,
        /// <summary>
        /// The enum is uint-based, so its sentinel is 0xFFFFFFFF; marshal it as an unsigned 32-bit
        /// value.
        /// </summary>
        VwRotation_FORCE32          = 0xFFFFFFFF,
        NONE = VwRotation_NONE, CW = VwRotation_90, CW180 = VwRotation_180, CW270 = VwRotation_270,
    };

    /// <summary>
    /// VwScalingOpt
    /// Specifies scaling options of video frame
    /// </summary>
    public enum VwScalingOpt
    {
        /// <summary>
        /// Frame is scaled to fit within a window size 
        /// </summary>
        VwScalingOpt_FIT_TO_WINDOW      = 0,

        /// <summary>
        /// Frame is scaled with its original aspect ratio
        /// </summary>
        VwScalingOpt_KEEP_ASPECT_RATIO  = 1,

        /// <summary>
        /// Frame is cropped or padded to the size of a window
        /// </summary>
        VwScalingOpt_NO_SCALING         = 2,

        /// <summary>
        /// FORCE32 is a width sentinel and not a scaling mode.
        /// </summary>
        VwScalingOpt_FORCE32            = 0x7FFFFFFF,
        VwScalingOpt_Stretch = VwScalingOpt_FIT_TO_WINDOW,
    };

    /// <summary>
    /// VwScanOrder
    /// Specifies possible scanning order of video signals
    /// </summary>
    public enum VwScanOrder
    { 
        /// <summary>Progressive</summary>
        VwScanOrder_PROGRESSIVE                 = 0,

        /// <summary>Interlaced, top field first </summary>
        VwScanOrder_INTERLACED_TOP_FIELD_FIRST  = 1,

        /// <summary>Interlaced, bottom field first</summary>
        VwScanOrder_INTERLACED_BOTTOM_FIELD_FIRST = 2,

        /// <summary>
        /// FORCE32 is a width sentinel and not a scan order.
        /// </summary>
        VwScanOrder_FORCE32                     = 0x7FFFFFFF,
        Progressive = VwScanOrder_PROGRESSIVE, TopFieldFirst = VwScanOrder_INTERLACED_TOP_FIELD_FIRST, BottomFieldFirst = VwScanOrder_INTERLACED_BOTTOM_FIELD_FIRST,
    };

    /// <summary>
    /// VwSize
    /// Defines a size structure by integers
    /// </summary>
    public struct VwSize
    {
        /// <summary>width size</summary>
        public uint uWidth;   

        /// <summary>height size</summary>
        public uint uHeight;  
    };

    /// <summary>
    /// VwSizeF
    /// Defines a size structure by floats
    /// </summary>
    public struct VwSizeF 
    { 
        /// <summary>width size</summary>
        public float fWidth;   

        /// <summary>height size</summary>
        public float fHeight;  
    };

    /// <summary>
    /// VwStatus
    /// Defines a return types of SDK functions
    /// </summary>
    public enum VwStatus
    {
        /// <summary> Operation completed successfully. </summary>
        VwStatus_OK                         = 0,
        // The callers' other spellings of the same codes.
        OK = VwStatus_OK, Ok = VwStatus_OK, Success = VwStatus_OK, VW_OK = VwStatus_OK, VW_STAT_OK = VwStatus_OK,
        VW_SUCCESS = VwStatus_OK, VW_STATUS_OK = VwStatus_OK, VW_ERR_NONE = VwStatus_OK,
        Failure = VwStatus_FAIL,
        AlreadyInitialized = VwStatus_ALREADY_INITIALIZED, VW_ERR_ALREADY_INIT = VwStatus_ALREADY_INITIALIZED,
        VW_STATUS_ERROR_ALREADY_INITIALIZED = VwStatus_ALREADY_INITIALIZED,
        VW_STATUS_ERROR_TRANSITION_NOT_RUNNING = VwStatus_TRANS_NOT_IN_PROGRESS,

        /// <summary> Operation failed. (An unknown error) </summary>
        VwStatus_FAIL                       = -1,

        /// <summary> One or more parameter is invalid </summary>
        VwStatus_INVALID_PARAM              = -2,

        /// <summary> Not initialized yet </summary>
        VwStatus_NOT_INITIALIZED            = -5,

        /// <summary> Out of memory </summary>
        VwStatus_OUT_OF_MEMORY              = -6,

        /// <summary> Out of internal resources (not heap memory) </summary>
        VwStatus_OUT_OF_RESOURCES           = -7,

        /// <summary> Function specified is not implemented </summary>
        VwStatus_NOT_IMPLEMENTED            = -8,

        /// <summary> An unknown internal error has occurred. </summary>
        VwStatus_INTERNAL_ERROR             = -9,

        /// <summary> Specified file is not found. </summary>
        VwStatus_FILE_NOT_FOUND             = -10,

        /// <summary> Invalid Identifier </summary>
        VwStatus_INVALID_ID                 = -11,

        /// <summary> Invalid Index </summary>
        VwStatus_INVALID_INDEX              = -12,

        /// <summary> The size of buffer is too small </summary>
        VwStatus_BUFFER_TOO_SMALL           = -14,

        /// <summary> Input is out of range </summary>
        VwStatus_OUT_OF_RANGE               = -15,

        /// <summary> Function is not available </summary>
        VwStatus_NOT_AVAILABLE              = -16,

        /// <summary> Function is timed out </summary>
        VwStatus_TIMED_OUT                  = -17,

        /// <summary> The object is busy </summary>
        VwStatus_BUSY                       = -18,

        /// <summary> Object or target area is already initialized  </summary>
        VwStatus_ALREADY_INITIALIZED        = -103,

        /// <summary> Different instance is already running. </summary>
        VwStatus_INSTANCE_CONFLICT          = -104,

        /// <summary> SDK version is no suported </summary>
        VwStatus_SDK_VERSION_NO_SUPPORTED   = -105,

        /// <summary> Video source does not work with the object </summary>
        VwStatus_INVALID_SOURCE             = -106,

        /// <summary> Buffer format is not consist with the object </summary>
        VwStatus_INVALID_BUFFER_FORMAT      = -107,

        /// <summary> Unable to set callback function </summary>
        VwStatus_ILLEGAL_SET_CALLBACK       = -108,

        /// <summary> source does not have any signal </summary>
        VwStatus_NO_SIGNAL                  = -109,

        /// <summary> Two parameters are conflicting </summary>
        VwStatus_INCOMPATIBLE_PARAM         = -110,

        /// <summary> Object is already started </summary>
        VwStatus_ALREADY_STARTED            = -111,

        /// <summary> An error has occurred from source object </summary>
        VwStatus_SOURCE_ERROR               = -112,

        /// <summary> intitialized video source is not connected </summary>
        VwStatus_SOURCE_NOT_STARTED         = -113,

        /// <summary> Frame-rate of buffer is different from object </summary>
        VwStatus_INVALID_FRAME_RATE         = -114,
 
        /// <summary> Related device is not initialized </summary>
        VwStatus_DEVICE_NOT_STARTED         = -115,

        /// <summary> Object is already connected </summary>
        VwStatus_ALREADY_CONNECTED          = -201,

        /// <summary> IP device cannot be detected</summary>
        VwStatus_IP_DEVICE_NOT_FOUND        = -202,
       
        /// <summary> LAN network is not enabled</summary>
        VwStatus_NO_NETWORK_ACCESS          = -203,


        /// <summary> Bad data type of TrsEffect </summary>
        VwStatus_BAD_TRANS_EFFECT_VALUE_TYPE = -301,

        /// <summary> Specified transition parameter will cause circular issues </summary>
        VwStatus_TRANS_CIRCULAR_CONDITION   = -302,

        /// <summary> Transition is already in progress </summary>
        VwStatus_TRANS_IN_PROGRESS          = -303,

        /// <summary> Transition is still in progress by some other transitions linked to the transition dependency of current transition </summary>
        VwStatus_TRANS_DEP_IN_PROGRESS      = -304,

        /// <summary> Transition is not in progress </summary>
        VwStatus_TRANS_NOT_IN_PROGRESS      = -305,

        /// <summary> Transition is not in paused state </summary>
        VwStatus_TRANS_NOT_PAUSED           = -306,

        /// <summary> Transition that is a dependency of current transition has been destroyed </summary>
        VwStatus_TRANS_DEP_DESTROYED         = -307,


        /// <summary>
        /// Codes run in bands of hundreds by area: -1xx source and device, -2xx network, -3xx
        /// transitions, -4xx stream output, -5xx encoder settings, -6xx display.
        /// </summary>
        VwStatus_RTSP_FOLDER_NAME_CONFLICT  = -401,
        /// <summary>
        /// Likely returned when a stream URL is requested before the URL_READY event from the IP
        /// stream output has been raised.
        /// </summary>
        VwStatus_URL_NOT_READY              = -402,
        
        /// <summary>
        /// Every failure code is negative and only OK is zero, so testing for a value below zero
        /// detects all errors.
        /// </summary>
        VwStatus_MAX_BIT_RATE_OUT_OF_RANGE  = -501,
        VwStatus_TARGET_BIT_RATE_OUT_OF_RANGE   = -502,
        VwStatus_FRAME_SIZE_OUT_OF_RANGE        = -503,
        VwStatus_INVALID_BIT_DEPTH              = -504,
        VwStatus_INVALID_CHROMA_SUB_SAMPLING    = -505,
        VwStatus_INVALID_QP                     = -506,
        VwStatus_INVALID_GOP                    = -507,


        /// <summary>
        /// There is no FORCE32 member here, so the underlying int is the only thing that fixes the
        /// width.
        /// </summary>
        VwStatus_DISPLAY_NOT_SUPPORTED      = -601,
        // A code the callers name that this list has no member for.
        VW_STATUS_ERROR_NO_EFFECTS = -308,
    }

    /// <summary>
    /// VwVideoMode
    /// Defines a video mode structure by integers
    /// </summary>
    /// <remarks>
    /// deprecated.  replaced with VwVideoMode2 structure. 
    /// </remarks>
    public struct VwVideoMode
    {
        /// <summary>width</summary>
        public uint uiWidth;     

        /// <summary>height</summary>
        public uint uiHeight;    

        /// <summary>frame rate</summary>
        public uint uiRefresh;          

        /// <summary>specifies scan order for video signal</summary>
        public VwScanOrder     eScanOrder;    
    };

    /// <summary>
    /// VwVideoMode2
    /// Defines a video mode structure by integers
    /// </summary>
    public struct VwVideoMode2
    {
        /// <summary>frame resolution</summary>
        public VwSize oResolution;     

        /// <summary>frame refresh rate</summary>
        public VwRatio  oRefresh;          

       /// <summary>specifies scan order for video signal</summary>
        public VwScanOrder     eScanOrder;    
    };

    /// <summary>
    /// VwVideoParams
    /// Specifies the detection results of a video source
    /// </summary>
    public struct VwVideoParams
    { 
        /// <summary>mode of detected video signal</summary>
        public VwVideoMode2 oMode;
         
        /// <summary>timings of detected video signal</summary>
        public VwVideoTimings   oTimings;      
        
        /// <summary>detected color space</summary>
        public VwColorSpace     eColorSpace;

        /// <summary>sampling pattern of color components</summary>
        public VwChromaSubsampling  eChromaSubsampling;

        /// <summary>bit depth of color components</summary>
        public VwBitDepth       eColorDepth;
    };

    /// <summary>
    /// VwVideoStreamEvent
    /// Specifies event type of a video stream object
    /// </summary>
    public enum VwVideoStreamEvent 
    {
        /// <summary>
        /// Unlike the IP stream events, these are distinct bits, so one notification may combine
        /// several changes and should be tested with bitwise AND.
        /// </summary>
        VwVideoStreamEvent_NONE             = 0,
        VwVideoStreamEvent_NEW              = 1<<0,
        VwVideoStreamEvent_DISPOSE          = 1<<1,
        VwVideoStreamEvent_STATUS_CHANGE    = 1<<2,
        VwVideoStreamEvent_MODE_CHANGE      = 1<<3,
        VwVideoStreamEvent_PIXEL_FORMAT_CHANGE  = 1<<4,
        /// <summary>
        /// FORCE32 sets every low bit, so never test it as an event flag.
        /// </summary>
        VwVideoStreamEvent_FORCE32 = 0x7FFFFFFF,
        StreamSourceChanged = VwVideoStreamEvent_MODE_CHANGE,
    }

    /// <summary>
    /// VwVideoStreamStatus
    /// Specifies status of a video stream object
    /// </summary>
    public enum  VwVideoStreamStatus 
    {
        /// <summary> Video stream object is in an in-active state </summary>
        VwVideoStreamStatus_INACTIVE    = 0,

        /// <summary> Video stream object is on </summary>
        VwVideoStreamStatus_ACTIVE      = 1,

        /// <summary>
        /// UNAUTHORIZED is a third state beyond active and inactive; code that checks only for
        /// ACTIVE will treat it as not running.
        /// </summary>
        VwVideoStreamStatus_UNAUTHORIZED = 2,

        VwVideoStreamStatus_FORCE32     = 0x7FFFFFFF,
        Active = VwVideoStreamStatus_ACTIVE,
    }

    /// <summary>
    /// VwVideoTimings
    /// Defines a video timings structure by integers
    /// </summary>
    public struct  VwVideoTimings 
    {
        /// <summary> H-active size </summary>
        public uint         uiHActive;           

        /// <summary> V-active size </summary>
        public uint         uiVActive;           

        /// <summary> Pixel-clock frequency in kHz </summary>
        public uint         uiPixelClock_kHz;    

        /// <summary> H-frame, H-sync, frontporch length </summary>
        public uint         uiHFPorch;           

        /// <summary> H-frame, H-sync, H-sync length </summary>
        public uint         uiHSync;             

        /// <summary> H-frame, H-sync, backporch length </summary>
        public uint         uiHBPorch;           

        /// <summary> V-frame, V-sync, frontporch length </summary>
        public uint          uiVFPorch;           

        /// <summary> V-frame, V-sync,  V-sync length </summary>
       public uint          uiVSync;             
 
        /// <summary> V-frame, V-sync, backporch length </summary>
        public uint          uiVBPorch;           

        /// <summary> polarity of h-sync signal  </summary>
        public VwPolarity    eHSyncPolarity;

        /// <summary> polarity of v-sync signal </summary>
        public VwPolarity    eVSyncPolarity;      
    };

    /// <summary>
    /// VwWindowCreateNativeFlag 
    /// used to specify user options on window creation at VwWindow.Create(), VwWindow.CreateFromNative(), or Vwwindow.Initalize() 
    /// </summary>
    public enum VwWindowCreateNativeFlag 
    { 
        /// <summary>
        /// Flag values combine bitwise; NONE keeps the default creation behaviour.
        /// </summary>
        VwWindowCreateNativeFlag_NONE   = 0, 

        /// <summary>Allows use of alpha channel of DirectX image surface</summary>
        VwWindowCreateNativeFlag_ALPHA_CHANNEL      = 1<<0, 

        /// <summary>
        /// Bit 1 selects manual resolution control and may be combined with ALPHA_CHANNEL, giving
        /// the value 3.
        /// </summary>
        VwWindowCreateNativeFlag_MANUAL_RES_CTRL    = 1<<1, 
        
        /// <summary>
        /// FORCE32 is a width sentinel and not a creation option.
        /// </summary>
        VwWindowCreateNativeFlag_FORCE32            = 0x7FFFFFFF,
        VwWindowCreateNativeFlag_None = VwWindowCreateNativeFlag_NONE, VwWindowCreateNativeFlag_Generic = VwWindowCreateNativeFlag_NONE,
        // A flag the callers name that this list has no member for.
        VW_WINDOW_CREATE_NATIVE_FLAG_VISIBLE = 1<<2,
    }; 

    /// <summary>
    /// VwWindowZOrderAttribute 
    /// used to specify window's z-order attribute.
    /// </summary>
    public enum VwWindowZOrderAttribute : uint
    {
        /// <summary>
        /// NONE leaves the window in normal stacking order.
        /// </summary>
        VwWindowZOrderAttribute_NONE            = 0,

        /// <summary>Nothing could be placed on top of the window </summary>
        VwWindowZOrderAttribute_ALWAYS_ON_TOP   = 1,
        VwWindowZOrderAttribute_Top = VwWindowZOrderAttribute_ALWAYS_ON_TOP, VwWindowZOrderAttribute_TopMost = VwWindowZOrderAttribute_ALWAYS_ON_TOP,

        /// <summary>
        /// The enum is uint-based, so this sentinel is 0xFFFFFFFF.
        /// </summary>
        VwWindowZOrderAttribute_FORCE32         = 0xFFFFFFFF
    };

    /// <summary>
    /// VwZOrderRelation 
    /// used to specify window's z-order relationship with one of other window.  
    /// </summary>
    public enum VwZOrderRelation 
    { 
        /// <summary>Specifies a window that is placed above of the specified window</summary>
        VwZOrderRelation_ABOVE      = 0, 
        
        /// <summary>Specifies a window that is placed below of the specified window</summary>
        VwZOrderRelation_BELOW      = 1, 
        
        /// <summary>Specifies a window that is placed on the top of the stack</summary>
        VwZOrderRelation_TOP        = 2, 

        /// <summary>Specifies a window that is placed on the bottom of the stack</summary>
        VwZOrderRelation_BOTTOM     = 3, 
        
        /// <summary>
        /// ABOVE and BELOW need a reference window, while TOP and BOTTOM place the window against
        /// the whole stack.
        /// </summary>
        VwZOrderRelation_FORCE32    = 0x7FFFFFFF,
        VW_ZORDER_POSITION_ABOVE = VwZOrderRelation_ABOVE,
    } 
}
