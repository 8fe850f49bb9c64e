/*
 * Declares managed bindings for a native video wall library: three structs with fixed-size text
 * buffers, enums for device, audio, connector and transition values, and static extern entry
 * points grouped by object kind. Every extern here returns VwStatus, and nothing in this class
 * checks that value, throws, or keeps state, so error handling, call order and object lifetime all
 * stay with the callers. Objects are named by plain UInt32 IDs. These IDs come out of Create,
 * GetID and GetParentDevice calls and go back into setters such as SetSource, which is how
 * windows, streams, encoders and transitions get linked. Structs and scalars cross the boundary as
 * ref pointers, and text travels as ANSI strings or StringBuilder buffers.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using NorreTra.VideoWall.Native.VWLib.Types;

namespace NorreTra.VideoWall.Native.VWLib
{
    /// <summary>
    /// The static class only groups the declarations. Each entry point names the library without a
    /// file extension, so the runtime adds the platform's prefix and suffix while probing. P/Invoke
    /// targets resolve lazily, so a library that cannot be loaded shows up as DllNotFoundException
    /// on the first call rather than when this type loads. Every declaration uses Cdecl, so the
    /// caller clears the stack after each call.
    /// </summary>
    public static class VwLib
    {
        /// <summary>
        /// A C# struct gets sequential layout by default. With no StructLayout CharSet, its char
        /// arrays marshal as one-byte ANSI characters, so this struct spans 4 × 16 + 3 × 46 = 202
        /// bytes natively. The one struct travels both ways: VwNetAdapter_GetIpConfig fills it and
        /// VwNetAdapter_SetIpConfig reads it. In both calls the DHCP flag is passed as a separate
        /// UInt32, not inside the struct.
        /// </summary>
        public struct VwNetAdapterIpConfig
        {
            /// <summary>
            /// Each SizeConst fixes the size of the native buffer, and a managed array of another
            /// length does not resize it, so the lengths in Init must stay equal to these
            /// constants. Text read back is C-style, so the meaningful string ends at the first
            /// '\0' in the array.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public char[] szIpv4Address; /* VWNET_ADAPTER_IPV4_SIZE */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public char[] szIpv4BroadcastAddress; /* VWNET_ADAPTER_IPV4_SIZE */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public char[] szIpv4Gateway; /* VWNET_ADAPTER_IPV4_SIZE */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public char[] szIpv4NetMask; /* VWNET_ADAPTER_IPV4_SIZE */
            /// <summary>
            /// The IPv6 buffers hold 46 characters against 16 for IPv4. Changing any SizeConst
            /// shifts the offset of every later field and changes the total size the native side
            /// reads and writes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 46)] public char[] szIpv6Address; /* VWNET_ADAPTER_IPV6_SIZE */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 46)] public char[] szIpv6NetMask; /* VWNET_ADAPTER_IPV6_SIZE */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 46)] public char[] szIpv6Gateway; /* VWNET_ADAPTER_IPV6_SIZE */

            /// <summary>
            /// Allocates every array with exactly the length its SizeConst declares, so the struct
            /// can go by ref without the sizes disagreeing. New char arrays are zero-filled, so a
            /// freshly initialized struct carries empty NUL-terminated text in all seven fields. To
            /// send an address, copy its characters into the existing array rather than assigning a
            /// shorter array.
            /// </summary>
            public void Init()
            {
                // Init is an instance method on a struct, so it must be called on the variable
                // that is later passed by ref. Calling it on a copy, such as a value read out of a
                // List or a property, initializes only that copy and leaves the original arrays
                // null.
                szIpv4Address = new char[16];
                szIpv4BroadcastAddress = new char[16];
                szIpv4Gateway = new char[16];
                szIpv4NetMask = new char[16];
                szIpv6Address = new char[46];
                szIpv6NetMask = new char[46];
                szIpv6Gateway = new char[46];
            }
        };

        /// <summary>
        /// Filled by VwBoard_GetInfo. Five text buffers of 32, 32, 32, 64 and 32 one-byte ANSI
        /// characters come first, 192 bytes in all. So uiBoardNumber starts at offset 192, already
        /// a multiple of 4, and the struct totals 196 bytes with no padding. It has no Init, so its
        /// arrays start as null in a default-constructed value.
        /// </summary>
        public struct VwBoardInfo
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public char[] szProductName;                  /* VW_BOARD_PRODUCT_NAME_SIZE */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public char[] szSerialNumber;                     /* VW_BOARD_SERIAL_NUMBER_SIZE */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public char[] szPCBNumber;                        /* VW_BOARD_PCB_NUMBER_SIZE */
            /// <summary>
            /// The firmware text has a 64-character buffer, twice the size of the others. Resizing
            /// or moving this field shifts uiBoardNumber away from offset 192.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public char[] szFirmwareVersion;            /* VW_BOARD_FIRMWARE_VERSION_SIZE */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public char[] szHardwareRevision;          /* VW_BOARD_HARDWARE_REVISION_SIZE */
            public UInt32 uiBoardNumber;                    /**< Physical board number */
        }

        /// <summary>
        /// Read by VwNetAdapter_GetNetConfig. The three buffers take 128 + 256 + 24 = 408 one-byte
        /// characters, which is a multiple of 4, so the trailing UInt32 begins at offset 408 and
        /// the struct spans 412 bytes.
        /// </summary>
        public struct VwNetAdapterNetConfig
        {
            /// <summary>
            /// Char[] and char[] name the same type. Both marshal here as one-byte ANSI characters,
            /// because the struct sets no CharSet.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)] public Char[] AdapterName;                        /* VWNET_ADAPTER_NAME_SIZE */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)] public char[] DnsName;                        /* VWNET_ADAPTER_DNS_NAME_SIZE */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] public char[] MacAddress;                  /* VWNET_ADAPTER_MAC_ADDRESS_SIZE */
            /// <summary>
            /// With no access modifier this field is private, so managed callers cannot read it,
            /// yet it is still marshaled as the last 4 bytes. Removing it would shrink the layout
            /// to 408 bytes, below the 412 the native call works with.
            /// </summary>
            UInt32 NetworkSpeedLimit;
        }


        // Audio stream events
        // Can be used in combination as a bit vector.
        public enum VwAudioStreamEvent : UInt32
        {
            /// <summary>
            /// Each member is a single bit, so a received set is tested with (e &amp;
            /// VwAudioStreamEvent_NEW) != 0 rather than with ==. NONE is zero and cannot be tested
            /// that way; it means only that no bit is set.
            /// </summary>
            VwAudioStreamEvent_NONE = 0,            //!< No events.

            /// <summary>
            /// Combined sets have no member name. NEW | DISPOSE is 3 and NEW | STATUS_CHANGE |
            /// FORMAT_CHANGE is 13. Because the enum carries no [Flags] attribute, ToString prints
            /// such values as bare numbers.
            /// </summary>
            VwAudioStreamEvent_NEW = 1,              //!< New audio stream was created.
            VwAudioStreamEvent_DISPOSE = 2,      //!< Audio stream was disposed.

            VwAudioStreamEvent_STATUS_CHANGE = 4, //!< Audio stream changed status (see VwAudioStreamStatus)

            /// <summary>
            /// FORMAT_CHANGE is 8, the highest single event bit, so all four event bits together
            /// make 15.
            /// </summary>
            VwAudioStreamEvent_FORMAT_CHANGE = 8,
            /// <summary>
            /// FORCE32 has all 32 bits set. OR-ing it with any other member yields FORCE32 itself,
            /// and (e &amp; FORCE32) != 0 is true for every nonzero e, so it does not behave as a
            /// fifth event bit.
            /// </summary>
            VwAudioStreamEvent_FORCE32 = 0xFFFFFFFF
        };

        // Audio stream status
        public enum VwAudioStreamStatus : Int32
        {
            /// <summary>
            /// Unlike the event enum, these are plain states compared with ==. The underlying type
            /// is signed Int32, while the events use UInt32.
            /// </summary>
            VwAudioStreamStatus_INACTIVE = 0,  //!< No audio stream is currently running
            VwAudioStreamStatus_ACTIVE = 1,      //!< The audio stream is running

            /// <summary>
            /// 0x7FFFFFFF is Int32.MaxValue. The signed enums in this class top out there because
            /// 0xFFFFFFFF does not fit an Int32 underlying type and would not compile.
            /// </summary>
            VwAudioStreamStatus_FORCE32 = 0x7FFFFFFF
        };

        // AV Connector type
        public enum VwAvConnectorType : Int32
        {
            /// <summary>
            /// UNKNOWN is 0, which is also default(VwAvConnectorType). A variable passed to
            /// VwAvIn_GetConnectorType or VwAvOut_GetConnectorType therefore reads as UNKNOWN until
            /// the native side writes to it.
            /// </summary>
            VwAvConnectorType_UNKNOWN = 0,    //!< Unknown connector type

            /// <summary>
            /// The first four members use the values 0, 4, 6 and 7. The caller names below fill 1
            /// and 2, so Enum.IsDefined returns false for 3, 5 and any number above 7 other than
            /// FORCE32.
            /// </summary>
            VwAvConnectorType_HDMI = 4,      //!< HDMI
            VwAvConnectorType_DP = 6,          //!< DisplayPort
            VwAvConnectorType_SDI = 7,        //!< SDI

            VwAvConnectorType_FORCE32 = 0x7FFFFFFF,
            /// <summary>
            /// Each alias shares its value with a member above. A switch statement therefore
            /// accepts only one case label per value, and ToString on such a value may return
            /// either name, since .NET does not specify which of several equal members it reports.
            /// </summary>
            AvConnectorTypeUndefined = VwAvConnectorType_UNKNOWN, AvConnectorTypeHdmi = VwAvConnectorType_HDMI,
            AvConnectorTypeDisplayPort = VwAvConnectorType_DP, AvConnectorTypeSdi = VwAvConnectorType_SDI,
            // Connectors the callers name that this list has no member for.
            AvConnectorTypeDviI = 1, AvConnectorTypeCvbs = 2,
        };

        // Device type
        /*! \enum VwDeviceType
         *  \brief Contains types of VideoWall devices
         *  
         * This enumeration type is used when querying the type of the device.
         * The value of VwDeviceType cannot be extracted in the same way as
         * a handle. Tag bits are always set to 0 for device IDs.
         * 
         * \sa VwDevice_GetType
         */
        public enum VwDeviceType : Int32
        {
            /// <summary>
            /// Zero is also default(VwDeviceType), so an output variable that VwDevice_GetType
            /// leaves unwritten reads as UNKNOWN.
            /// </summary>
            VwDeviceType_UNKNOWN = 0,		//!< Unknown/uninitialized device
            /// <summary>
            /// Node is another name for 0, not a separate type. Testing a result against Node is
            /// the same test as testing it against UNKNOWN, and ToString may print either name.
            /// </summary>
            VwDeviceType_Node = VwDeviceType_UNKNOWN,


            /// <summary>
            /// The numbering has gaps at 3, 6, 15, 16, 19 and 21 to 24. A gap value received from
            /// the native side still fits in the enum variable and simply has no name, so a switch
            /// over this type needs a default branch.
            /// </summary>
            VwDeviceType_HOST = 1,                   //!< Video wall software interface
            VwDeviceType_BOARD = 2,                 //!< Video wall hardware interface (Frame grabber, video wall controller etc.)
            /// <summary>
            /// Board equals BOARD (2). The two spellings differ only in case and always compare
            /// equal.
            /// </summary>
            VwDeviceType_Board = VwDeviceType_BOARD,
            VwDeviceType_NET_ADAPTER = 4,     //!< Network adapter
            VwDeviceType_VIDEO_STREAM = 5,   //!< Video capture stream
            VwDeviceType_WINDOW = 7,               //!< Window
            VwDeviceType_VOICE = 8,                 //!< Windows voice service
            VwDeviceType_AV_IN = 9,                 //!< AV input
            VwDeviceType_AV_OUT = 10,               //!< AV output
            VwDeviceType_IMAGE = 11,                 //!< Image or animation
            VwDeviceType_DESK_CAP = 12,           //!< Desktop capture
            VwDeviceType_PREVIEW = 13,             //!< Preview
            VwDeviceType_TRANS = 14,                 //!< Transition

            VwDeviceType_IP_STREAM_IN = 17,   //!< IP input stream
            /// <summary>
            /// EXT_OUT is 18 and EXT_IN is 28. The input and output kinds are not separated by a
            /// fixed offset, so neither can be computed from the other.
            /// </summary>
            VwDeviceType_EXT_OUT = 18,

            VwDeviceType_FILE_OUT = 20,
            VwDeviceType_H264_ENC = 25,			 //!< H.264 encoder
            VwDeviceType_IP_STREAM_OUT = 26,  //!< IP output stream
            VwDeviceType_DISPLAY = 27,             //!< Display
            VwDeviceType_EXT_IN = 28,
            VwDeviceType_AUDIO_STREAM = 29,   //!< Audio capture stream
            VwDeviceType_FORCE32 = 0x7FFFFFFF, //!< Unused; forces 32bit integer size
            /// <summary>
            /// These three aliases reuse the values 0, 9 and 5. VW_DEVICE_VIDEO_IN equals AV_IN,
            /// not VIDEO_STREAM, while VW_DEV_TYPE_VIDEO_STREAM_IN equals VIDEO_STREAM, so code
            /// using these names compares against those numbers.
            /// </summary>
            VW_DEVICE_UNKNOWN = VwDeviceType_UNKNOWN, VW_DEVICE_VIDEO_IN = VwDeviceType_AV_IN, VW_DEV_TYPE_VIDEO_STREAM_IN = VwDeviceType_VIDEO_STREAM,
        };

        /// <summary>
        /// Given to VwTrans_SetCompletionAction and read back by VwTrans_GetCompletionAction. In
        /// both calls it travels with a separate pointer-sized IntPtr parameter.
        /// </summary>
        public enum VwTransAction : Int32
        {
            VwTransAction_NONE = 0,
            VwTransAction_LOOP = 1,
            VwTransAction_START_OTHER_TRANS = 2,

            VwTransAction_FORCE32 = 0x7FFFFFFF,
            /// <summary>
            /// VW_TRANS_ACTION_NONE shares 0 with NONE, which is also the enum's default value.
            /// </summary>
            VW_TRANS_ACTION_NONE = VwTransAction_NONE,
        };

        /// <summary>
        /// Passed to VwTrans_SetStart and VwTrans_SetEnd together with another transition's ID and
        /// a float offset. The matching getters read back the same three values.
        /// </summary>
        public enum VwTransCondition : Int32
        {
            VwTransCondition_INDEPENDENT = 0,
            VwTransCondition_ON_OTHER_START = 1,
            VwTransCondition_ON_OTHER_END = 2,

            VwTransCondition_FORCE32 = 0x7FFFFFFF,
            /// <summary>
            /// UNDEFINED shares 0 with INDEPENDENT, so a condition that reads as 0 cannot be told
            /// apart under the two names.
            /// </summary>
            VW_TRANS_COND_UNDEFINED = VwTransCondition_INDEPENDENT,
        };

        /// <summary>
        /// Each effect's comment names a VwTransValueType, and that type selects the accessor pair.
        /// FLOAT effects use VwTrans_SetEffectValueFloat with a start and an end float, and UINT32
        /// effects use the Uint pair with start and end. ID and ENUM effects use the ID and Enum
        /// pairs, which take a single value. VwTrans_GetEffectValueType takes an effect and returns
        /// its VwTransValueType.
        /// </summary>
        public enum VwTransEffect : Int32
        {
            /// <summary>
            /// INVALID is 0 and default(VwTransEffect), so an unassigned effect variable passes as
            /// INVALID.
            /// </summary>
            VwTransEffect_INVALID = 0,                        //!< Invalid effect

            /* Window effect group */
            VwTransEffect_WINDOW_SOURCE = 1,            //!< Transition video source (VwTransValueType_ID).
            /// <summary>
            /// A UINT32 effect goes through VwTrans_SetEffectValueUint with separate start and end
            /// numbers, for example two 32-bit background colors.
            /// </summary>
            VwTransEffect_WINDOW_BKG_COLOR = 2,      //!< Window background color (VwTransValueType_UINT32).
            /// <summary>
            /// Position, size, rotation and region effects are FLOAT pairs. A move from x 0.0 to x
            /// 0.5 is VwTrans_SetEffectValueFloat(id, VwTransEffect_WINDOW_POS_X, 0.0f, 0.5f).
            /// </summary>
            VwTransEffect_WINDOW_POS_X = 3,              //!< Window position X coordinate (VwTransValueType_FLOAT).
            VwTransEffect_WINDOW_POS_Y = 4,              //!< Window position Y coordinate (VwTransValueType_FLOAT).
            VwTransEffect_WINDOW_WIDTH = 5,              //!< Window width (VwTransValueType_FLOAT).
            VwTransEffect_WINDOW_HEIGHT = 6,            //!< Window height (VwTransValueType_FLOAT).
            VwTransEffect_WINDOW_ROT_ANGLE = 7,      //!< Rotation angle (VwTransValueType_FLOAT).
            VwTransEffect_WINDOW_ROT_CENTER_X = 8, //!< Rotation center X coordinate (VwTransValueType_FLOAT).
            VwTransEffect_WINDOW_ROT_CENTER_Y = 9, //!< Rotation center Y coordinate (VwTransValueType_FLOAT).
            /// <summary>
            /// ENUM effects take a single UInt32 through VwTrans_SetEffectValueEnum. An enum value
            /// such as a region mode must be cast to UInt32 by the caller.
            /// </summary>
            VwTransEffect_WINDOW_SRC_REGION_MODE = 10, //!< Region mode (VwTransValueType_ENUM).
            VwTransEffect_WINDOW_SRC_REGION_LEFT = 11, //!< Region left (VwTransValueType_FLOAT).
            VwTransEffect_WINDOW_SRC_REGION_TOP = 12, //!< Region top (VwTransValueType_FLOAT).
            VwTransEffect_WINDOW_SRC_REGION_RIGHT = 13, //!< Region right (VwTransValueType_FLOAT).
            VwTransEffect_WINDOW_SRC_REGION_BOTTOM = 14, //!< Region bottom (VwTransValueType_FLOAT).
            VwTransEffect_WINDOW_BLENDING = 15,        //!< Window blending (VwTransValueType_ENUM).
            VwTransEffect_WINDOW_ALPHA = 16,              //!< Window alpha (VwTransValueType_FLOAT).
            /// <summary>
            /// ID effects take a single object ID through VwTrans_SetEffectValueID, here the window
            /// that anchors the Z ordering. Value 22 follows 16, with no members at 17 to 21.
            /// </summary>
            VwTransEffect_WINDOW_Z_ORDER_OTHER_WINDOW = 22, //!< Other window that is used as a anchor when changing Z ordering (VwTransValueType_ID).
            VwTransEffect_WINDOW_Z_ORDER_RELATION = 23, //!< Window order relation (VwTransValueType_ENUM).
            /// <summary>
            /// The color adjustment effects 26 to 29 come after another gap, at 24 and 25.
            /// </summary>
            VwTransEffect_WINDOW_BRIGHTNESS = 26,    //!< Window brightness effect (VwTransValueType_FLOAT).
            VwTransEffect_WINDOW_SATURATION = 27,    //!< Window saturation effect (VwTransValueType_FLOAT).
            VwTransEffect_WINDOW_HUE = 28,                  //!< Window hue effect (VwTransValueType_FLOAT).
            VwTransEffect_WINDOW_CONTRAST = 29,        //!< Window contrast effect (VwTransValueType_FLOAT).

            VwTransEffect_FORCE32 = 0x7FFFFFFF,                                    //!< Unused; forces 32bit integer size
            /// <summary>
            /// These aliases give second names to existing values (3, 4, 5, 6, 16 and 23), so
            /// either name sends the same number to the native side.
            /// </summary>
            VW_TRANS_EFFECT_X = VwTransEffect_WINDOW_POS_X, VW_TRANS_EFFECT_Y = VwTransEffect_WINDOW_POS_Y,
            VW_TRANS_EFFECT_W = VwTransEffect_WINDOW_WIDTH, VW_TRANS_EFFECT_H = VwTransEffect_WINDOW_HEIGHT,
            VW_TRANS_EFFECT_OPACITY = VwTransEffect_WINDOW_ALPHA, VW_TRANS_EFFECT_LAYER_ORDER = VwTransEffect_WINDOW_Z_ORDER_RELATION,
            /// <summary>
            /// SRCSECTION_ID maps to WINDOW_SOURCE (1) and SRCSIZING to WINDOW_SRC_REGION_MODE
            /// (10). They therefore carry the ID and ENUM value types respectively.
            /// </summary>
            VW_TRANS_EFFECT_SRCSECTION_ID = VwTransEffect_WINDOW_SOURCE, VW_TRANS_EFFECT_SRCSIZING = VwTransEffect_WINDOW_SRC_REGION_MODE,
            VW_TRANS_EFFECT_SRCRECT_X = VwTransEffect_WINDOW_SRC_REGION_LEFT, VW_TRANS_EFFECT_SRCRECT_Y = VwTransEffect_WINDOW_SRC_REGION_TOP,
            /// <summary>
            /// By value, SRCRECT_W is 13 (region right) and SRCRECT_H is 14 (region bottom), so
            /// these names send the right-edge and bottom-edge effects.
            /// </summary>
            VW_TRANS_EFFECT_SRCRECT_W = VwTransEffect_WINDOW_SRC_REGION_RIGHT, VW_TRANS_EFFECT_SRCRECT_H = VwTransEffect_WINDOW_SRC_REGION_BOTTOM,
            // Effects the callers name that this list has no member for.
            VW_TRANS_EFFECT_CHROMAKEY_ENABLED = 100, VW_TRANS_EFFECT_CHROMAKEY_COLOR = 101, VW_TRANS_EFFECT_BORDER_COLOR = 102,
            /// <summary>
            /// Apart from FORCE32, every other member is 29 or below. These values from 100 to 106
            /// carry no value-type note like the window effects do.
            /// </summary>
            VW_TRANS_EFFECT_BORDER_LEFT = 103, VW_TRANS_EFFECT_BORDER_TOP = 104, VW_TRANS_EFFECT_BORDER_RIGHT = 105, VW_TRANS_EFFECT_BORDER_BOTTOM = 106,
        };

        /// <summary>
        /// Each member is a single bit, so an event mask for VwTrans_SetEventCallback combines
        /// them. For example, STARTED | FINISHED | INTERRUPTED is 7.
        /// </summary>
        public enum VwTransEvent : Int32
        {
            VwTransEvent_NONE = 0,
            VwTransEvent_STARTED = 1,
            VwTransEvent_FINISHED = 2,
            VwTransEvent_INTERRUPTED = 4,
            VwTransEvent_PAUSED = 8,
            /// <summary>
            /// RESUMED is 16, so all five event bits together make 31.
            /// </summary>
            VwTransEvent_RESUMED = 16,

            VwTransEvent_FORCE32 = 0x7FFFFFFF,
            /// <summary>
            /// COMPLETED is FINISHED (2), so a callback testing for either name tests the same bit.
            /// </summary>
            VW_TRANS_EVENT_COMPLETED = VwTransEvent_FINISHED,
        };

        /// <summary>
        /// Plain states from 0 to 6, returned by VwTrans_GetStatus and compared with ==, not as
        /// bits.
        /// </summary>
        public enum VwTransStatus : Int32
        {
            VwTransStatus_INVALID = 0,
            VwTransStatus_NOT_STARTED = 1,
            VwTransStatus_PENDING = 2,
            VwTransStatus_IN_PROGRESS = 3,
            VwTransStatus_FINISHED = 4,
            VwTransStatus_PAUSED = 5,
            VwTransStatus_INTERRUPTED = 6,

            VwTransStatus_FORCE32 = 0x7FFFFFFF,
            /// <summary>
            /// These aliases map onto states 0 to 3: UNDEFINED is INVALID, IDLE is NOT_STARTED,
            /// WAITSTART is PENDING and RUNNING is IN_PROGRESS.
            /// </summary>
            VW_TRANS_STATUS_UNDEFINED = VwTransStatus_INVALID, VW_TRANS_STATUS_IDLE = VwTransStatus_NOT_STARTED,
            VW_TRANS_STATUS_WAITSTART = VwTransStatus_PENDING, VW_TRANS_STATUS_RUNNING = VwTransStatus_IN_PROGRESS,
            // States the callers name that this list has no member for.
            VW_TRANS_STATUS_STARTING = 7, VW_TRANS_STATUS_STOPPING = 8, VW_TRANS_STATUS_REVERSING = 9, VW_TRANS_STATUS_WAITREVERSE = 10,
        };

        /// <summary>
        /// Returned by VwTrans_GetEffectValueType. Each member other than INVALID corresponds to
        /// one Set/Get pair of the VwTrans EffectValue functions.
        /// </summary>
        public enum VwTransValueType : Int32
        {
            /// <summary>
            /// No member has the value 1, so the defined values run 0, 2, 3, 4, 5.
            /// </summary>
            VwTransValueType_INVALID = 0,
            VwTransValueType_UINT32 = 2,
            /// <summary>
            /// An ID value is a UInt32 object ID like those from the Create and GetID calls, passed
            /// through VwTrans_SetEffectValueID.
            /// </summary>
            VwTransValueType_ID = 3,
            VwTransValueType_ENUM = 4,
            /// <summary>
            /// FLOAT is the only value type whose accessors take float; the Uint, Enum and ID
            /// accessors all move UInt32.
            /// </summary>
            VwTransValueType_FLOAT = 5,

            VwTransValueType_FORCE32 = 0x7FFFFFFF,
        };



        // File out callback
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate Int32 VwFileOutEventCallbackFn(IntPtr pvUserData,
                                          UInt32 hFileOutID,
                                          VwFileOutEvent eEvent,
                                          VwStatus eStatus);


        // H.264 encoder callback
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int VwH264EncEventCallbackFn(IntPtr pvUserData,
                                        UInt32 H264EncID,
                                        VwH264EncEvent eEvent,
                                        VwStatus eStatus);


        // IP stream input callback
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate Int32 VwIpStreamInEventCallbackFn(IntPtr pvUserData,
                                             UInt32 hIPStreamID,
                                             VwIpStreamInEvent eEvent,
                                             VwStatus eStatus);

        // IP stream output callback
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate Int32 VwIpStreamOutEventCallbackFn(IntPtr pvUserData,
                                            UInt32 hIPStreamID,
                                            VwIpStreamInEvent eEvent,
                                            VwStatus eStatus);

        // Audio stream callback
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate Int32 VwAudioStreamEventCallbackFn(IntPtr pvUserData,
                                          UInt32 hAudioStreamID,
                                          VwAudioStreamEvent eEvent,
                                          VwStatus eStatus);

        // Transition callback function prototype
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate Int32 VwTransEventCallbackFn(IntPtr pvUserData,
                                    UInt32 hTransID,                /* ID of the affected transition object */
                                    VwTransEvent eEvent,            /* Event type */
                                    VwStatus eStatus);              /* Event status */

        // Video capture callback function prototype
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate Int32 VwVideoStreamEventCallbackFn(IntPtr pvUserData,
                                          UInt32 hVideoStreamID,    /* ID of the affected VideoStream object */
                                          VwVideoStreamEvent eEvent,    /* Event type */
                                          VwStatus eStatus);            /* Event status */

        // VwDebugInfo library functions
        [DllImport("solvitraVwlib",
            EntryPoint = "VwDebugInfo_GetData",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwDebugInfo_GetData(VwDebugData eDebugData,
                                                                               ref UInt32 pvIn,
                                                                               ref UInt32 pvOut);

        // VwAudioStream library functions
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAudioStream_GetCount",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAudioStream_GetCount(ref UInt32 puiCount);
        /// <summary>
        /// Writes one audio stream ID through the ref parameter, which marshals as a pointer to a
        /// 4-byte unsigned integer. C# requires the variable to be assigned before the call. A loop
        /// over all streams runs uiIndex from 0 to count − 1, using the count from
        /// VwAudioStream_GetCount.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAudioStream_GetID",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAudioStream_GetID(UInt32 uiIndex, ref UInt32 phAudioStreamID);
        /// <summary>
        /// Maps a stream ID to the ID of its parent device. The result is itself a UInt32 ID that
        /// VwDevice_GetType can classify.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAudioStream_GetParentDevice",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAudioStream_GetParentDevice(UInt32 hAudioStreamID,
                                                                                          ref UInt32 phDeviceID);
        /// <summary>
        /// The status comes back through a ref enum, marshaled as a 4-byte signed value because
        /// VwAudioStreamStatus is Int32-based.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAudioStream_GetStatus",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAudioStream_GetStatus(UInt32 hAudioStreamID,
                                                                                    ref VwAudioStreamStatus peStatus);
        /// <summary>
        /// The delegate is marshaled to a native function pointer, and the runtime keeps the
        /// delegate alive only for the duration of this call. If the native side calls it later,
        /// the caller must hold a reference, for example in a static field. Otherwise the garbage
        /// collector may reclaim the delegate while the pointer is still in use. eEvents is a mask
        /// built from VwAudioStreamEvent bits.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAudioStream_SetEventCallback",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAudioStream_SetEventCallback(VwAudioStreamEventCallbackFn fnCallback,
                                                                                VwAudioStreamEvent eEvents,
                                                                                IntPtr pvUserData);

        // VwAvIn library functions
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAvIn_GetCount",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAvIn_GetCount(ref UInt32 count);
        /// <summary>
        /// AV inputs are reached by index here; this class declares no Create or Destroy for them.
        /// The ID written out is the one the other VwAvIn calls take.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAvIn_GetID",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAvIn_GetID(UInt32 index, ref UInt32 avInID);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAvIn_GetParentDevice",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAvIn_GetParentDevice(UInt32 avInID, ref UInt32 deviceID);
        /// <summary>
        /// Returns the ID of the video stream attached to an AV input. It is a UInt32 of the same
        /// kind the VwVideoStream functions take.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAvIn_GetVideoStream",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAvIn_GetVideoStream(UInt32 avInID, ref UInt32 videoStreamID);
        /// <summary>
        /// Returns the ID of the input's audio stream, the same kind of UInt32 that
        /// VwAudioStream_GetStatus and VwAudioLink_SetSource take.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAvIn_GetAudioStream",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAvIn_GetAudioStream(UInt32 avInID, ref UInt32 audioStreamID);
        /// <summary>
        /// Connector index and connector type are separate queries. The index is a plain UInt32
        /// position, while the type is a VwAvConnectorType read by the next call.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAvIn_GetConnectorIndex",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAvIn_GetConnectorIndex(UInt32 avInID, ref UInt32 index);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAvIn_GetConnectorType",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAvIn_GetConnectorType(UInt32 hAvInID,
                                                                                    ref VwAvConnectorType peConnectorType);
        /// <summary>
        /// Fills a StringBuilder with ANSI text, since the declaration sets no CharSet. The
        /// marshaler sizes the native buffer from the builder's Capacity and copies back up to the
        /// first NUL, so length should not exceed Capacity: for example, new StringBuilder(256)
        /// with a length of 256. actualLength comes back through its own pointer.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAvIn_GetDescription",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAvIn_GetDescription(UInt32 avInID,
                                                                                 StringBuilder description,
                                                                                 UInt32 length,
                                                                                 ref UInt32 actualLength);

        // VwAvOut library functions
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAvOut_GetCount",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAvOut_GetCount(ref UInt32 count);
        /// <summary>
        /// The same index-to-ID lookup as for inputs, over the outputs counted by VwAvOut_GetCount.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAvOut_GetID",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAvOut_GetID(UInt32 index, ref UInt32 avOutID);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAvOut_GetConnectorIndex",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAvOut_GetConnectorIndex(UInt32 avOutID, ref UInt32 index);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAvOut_GetConnectorType",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAvOut_GetConnectorType(UInt32 avOutID,
                                                                                     ref VwAvConnectorType eConnectorType);
        /// <summary>
        /// The connection flag is a UInt32 rather than a bool, so test it with != 0 instead of ==
        /// 1, which accepts any nonzero value.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAvOut_GetConnectionStatus",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAvOut_GetConnectionStatus(UInt32 avOutID,
                                                                                         ref UInt32 bIsConnected);
        /// <summary>
        /// VwPoint goes by ref even though this is a setter, so the native side receives a pointer
        /// to the caller's struct rather than a copy. The variable must be definitely assigned
        /// first.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAvOut_SetPosition",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAvOut_SetPosition(UInt32 avOutID,
                                                                                 ref VwPoint oPos);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAvOut_GetPosition",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAvOut_GetPosition(UInt32 avOutID,
                                                                                 ref VwPoint oPos);

        /// <summary>
        /// GetActive, SetActive, GetOptimal and EnumVideoParameters all exchange the same
        /// VwVideoParams struct by ref. A value from the enumeration or from
        /// GetOptimalVideoParameters therefore has the shape SetActiveVideoParameters accepts.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAvOut_GetActiveVideoParameters",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAvOut_GetActiveVideoParameters(UInt32 avOutID,
                                                                                                  ref VwVideoParams vidParam);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAvOut_SetActiveVideoParameters",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAvOut_SetActiveVideoParameters(UInt32 avOutID,
                                                                                                  ref VwVideoParams vidParam);
        /// <summary>
        /// Count and enumeration form a pair: modeIndex in VwAvOut_EnumVideoParameters runs from 0
        /// to count − 1. For example, it runs 0 to 11 when this call reports 12.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAvOut_GetVideoParametersCount",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAvOut_GetVideoParametersCount(UInt32 avOutID,
                                                                                                  ref UInt32 count);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAvOut_EnumVideoParameters",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAvOut_EnumVideoParameters(UInt32 avOutID,
                                                                                                 UInt32 modeIndex,
                                                                                                 ref VwVideoParams vidParam);
        /// <summary>
        /// The enable state travels as a 4-byte UInt32 flag in both directions. SetState takes it
        /// by value, and GetState writes it through a pointer.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAvOut_GetState",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAvOut_GetState(UInt32 avOutID, ref UInt32 bEnabled);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAvOut_SetState",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAvOut_SetState(UInt32 avOutID, UInt32 bEnabled);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAvOut_GetOptimalVideoParameters",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwAvOut_GetOptimalVideoParameters(UInt32 avOutID,
                                                                                                   ref VwVideoParams vidParam);
        // VwBoard library functions
        [DllImport("solvitraVwlib",
            EntryPoint = "VwBoard_GetCount",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwBoard_GetCount(ref UInt32 count);
        /// <summary>
        /// Board IDs are looked up by index, like the other enumerable objects. The resulting ID
        /// feeds VwBoard_GetInfo, VwBoard_GetTemperature and the performance counter calls.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwBoard_GetID",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwBoard_GetID(UInt32 index, ref UInt32 boardID);
        /// <summary>
        /// Passed by ref, so the 196-byte native struct is marshaled in before the call and back
        /// out afterwards. VwBoardInfo has no Init, so its arrays stay null until the caller
        /// allocates them or the call fills them.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwBoard_GetInfo",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwBoard_GetInfo(UInt32 boardID, ref VwBoardInfo vwBoardInfo);
        /// <summary>
        /// The temperature is a 4-byte float written through a pointer, and the variable must be
        /// assigned before the call.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwBoard_GetTemperature",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwBoard_GetTemperature(UInt32 boardID, ref float boardTemperature);
        /// <summary>
        /// With the default P/Invoke rules, bool marshals as a 4-byte Win32-style BOOL, not a
        /// 1-byte C++ bool. The native value therefore occupies 4 bytes, and any nonzero value
        /// reads back as true.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwBoard_IsPerfCounterAvailable",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwBoard_IsPerfCounterAvailable(UInt32 hBoardID,
                                                                                                VwBoardPerfCounter ePerfCounter,
                                                                                                ref bool bAvailable);
        /// <summary>
        /// The same VwBoardPerfCounter value names the counter both here and in the availability
        /// check above. The reading comes back as a 4-byte float.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwBoard_GetPerfCounter",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwBoard_GetPerfCounter(UInt32 hBoardID,
                                                                                           VwBoardPerfCounter ePerfCounter,
                                                                                           ref float pfValue);
        // VwDeskCap library functions
        [DllImport("solvitraVwlib",
            EntryPoint = "VwDeskCap_Create",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwDeskCap_Create(ref UInt32 hDeskCapID);
        /// <summary>
        /// Desk capture IDs are plain UInt32 values with no SafeHandle or finalizer behind them, so
        /// nothing releases one automatically. The only release path declared here is this call, so
        /// it belongs in a finally block or Dispose that runs after a successful VwDeskCap_Create.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwDeskCap_Destroy",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwDeskCap_Destroy(UInt32 hDeskCapID);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwDeskCap_GetCount",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwDeskCap_GetCount(ref UInt32 count);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwDeskCap_GetID",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwDeskCap_GetID(UInt32 index, ref UInt32 hDeskCapID);
        /// <summary>
        /// SetRect and GetRect pass the same integer VwRect type by ref in both directions.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwDeskCap_SetRect",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwDeskCap_SetRect(UInt32 hDeskCapID,
                                                                             ref VwRect rect);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwDeskCap_GetRect",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwDeskCap_GetRect(UInt32 hDeskCapID,
                                                                             ref VwRect rect);
        /// <summary>
        /// Visibility is a 4-byte UInt32 flag rather than a bool; GetCursorVisibility reads it back
        /// the same way.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwDeskCap_SetCursorVisibility",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwDeskCap_SetCursorVisibility(UInt32 hDeskCapID,
                                                                                                UInt32 visible);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwDeskCap_GetCursorVisibility",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwDeskCap_GetCursorVisibility(UInt32 hDeskCapID,
                                                                                                ref UInt32 visible);
        // VwDevice library functions
        [DllImport("solvitraVwlib",
            EntryPoint = "VwDevice_GetType",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwDevice_GetType(UInt32 hDeviceID,
                                                                                ref VwDeviceType peDeviceTypeType);
        // VwDisplay library functions
        [DllImport("solvitraVwlib",
            EntryPoint = "VwDisplay_GetCount",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwDisplay_GetCount(ref UInt32 count);
        /// <summary>
        /// Displays are looked up by index. The ID written out is what the coordinate, description
        /// and rendering calls below take.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwDisplay_GetID",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwDisplay_GetID(UInt32 index, ref UInt32 displayID);
        /// <summary>
        /// Display coordinates come back as a floating-point VwRectF, unlike the integer VwRect
        /// that desktop capture uses.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwDisplay_GetCoordinates",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwDisplay_GetCoordinates(UInt32 displayID,
                                                                                         ref VwRectF poRegion);
        /// <summary>
        /// Follows the same StringBuilder rules as VwAvIn_GetDescription: Capacity bounds the
        /// native buffer, and the full length comes back separately.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwDisplay_GetDescription",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwDisplay_GetDescription(UInt32 displayID,
                                                                                         StringBuilder description,
                                                                                         UInt32 Length,
                                                                                         ref UInt32 actualLength);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwDisplay_GetRenderingState",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwDisplay_GetRenderingState(UInt32 displayID,
                                                                                                 ref UInt32 Rendering);
        /// <summary>
        /// Rendering is switched with a 4-byte UInt32 flag passed by value and read back by ref
        /// through VwDisplay_GetRenderingState.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwDisplay_SetRenderingState",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwDisplay_SetRenderingState(UInt32 displayID,
                                                                                                 UInt32 Rendering);
        // VwFileOut library functions
        [DllImport("solvitraVwlib",
            EntryPoint = "VwFileOut_Create",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwFileOut_Create(ref UInt32 phFileOutID,
                                                                     VwFileFormat eFormat,
                                                                     string szFilePath,
                                                                     string szFileName,
                                                                     UInt32 hDevice);
        /// <summary>
        /// Releases an object from VwFileOut_Create. That call's path and name strings were
        /// marshaled as temporary ANSI copies freed when it returned, so the native side does not
        /// hold the managed strings.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwFileOut_Destroy",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwFileOut_Destroy(UInt32 hFileOutID);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwFileOut_GetCount",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwFileOut_GetCount(ref UInt32 puiCount);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwFileOut_GetID",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwFileOut_GetID(UInt32 uiIndex, ref UInt32 phFileOutID);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwFileOut_GetParentDevice",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwFileOut_GetParentDevice(UInt32 hFileOutID,
                                                                                          ref UInt32 phDeviceID);
        /// <summary>
        /// The format chosen at creation is read back through a ref VwFileFormat.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwFileOut_GetFormat",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwFileOut_GetFormat(UInt32 hFileOutID,
                                                                     ref VwFileFormat phFormat);
        /// <summary>
        /// Path and name are read back into separate StringBuilders, each with its own length and
        /// actual-length pair.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwFileOut_GetFilePath",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwFileOut_GetFilePath(UInt32 hFileOutID,
                                                                          StringBuilder szFilePath,
                                                                          UInt32 uiLength,
                                                                          ref UInt32 puiActualLength);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwFileOut_GetFileName",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwFileOut_GetFileName(UInt32 hFileOutID,
                                                                          StringBuilder szFileName,
                                                                          UInt32 uiLength,
                                                                          ref UInt32 puiActualLength);
        /// <summary>
        /// Takes the ID of the object whose video goes to the file; VwFileOut_GetVideoSource reads
        /// it back by ref.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwFileOut_SetVideoSource",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwFileOut_SetVideoSource(UInt32 hFileOutID,
                                                                         UInt32 hSourceID);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwFileOut_GetVideoSource",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwFileOut_GetVideoSource(UInt32 hFileOutID,
                                                                        ref UInt32 phSource);
        /// <summary>
        /// The string marshals as ANSI because no CharSet is set. Characters outside the active
        /// ANSI code page are best-fit mapped or replaced before the native side sees them, and a
        /// null string arrives as a null pointer.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwFileOut_SetUsername",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwFileOut_SetUsername(UInt32 hFileOutID,
                                                                     string szUsername);
        /// <summary>
        /// Follows the same ANSI string marshaling as the username; only setters are declared for
        /// these two values.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwFileOut_SetPassword",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwFileOut_SetPassword(UInt32 hFileOutID,
                                                                     string szPassword);
        /// <summary>
        /// The split length is unsigned, so a negative length cannot be expressed and a C# int
        /// argument needs a cast. The parameter name gives seconds as the unit.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwFileOut_SetFileSplitLength",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwFileOut_SetFileSplitLength(UInt32 hFileOutID,
                                                                                    UInt32 uiSplitSeconds);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwFileOut_GetFileSplitLength",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwFileOut_GetFileSplitLength(UInt32 hFileOutID,
                                                                                    ref UInt32 puiSplitSeconds);
        /// <summary>
        /// Start and Stop take only the ID. Source, credentials and split length are set through
        /// the separate calls above, not passed here.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwFileOut_Start",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwFileOut_Start(UInt32 hFileOutID);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwFileOut_Stop",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwFileOut_Stop(UInt32 hFileOutID);
        /// <summary>
        /// The status comes back through a ref VwFileOutStatus, which must be assigned before the
        /// call.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwFileOut_GetStatus",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwFileOut_GetStatus(UInt32 hFileOutID,
                                                                    ref VwFileOutStatus peStatus);
        /// <summary>
        /// Follows the same delegate lifetime rule as VwAudioStream_SetEventCallback: keep a
        /// managed reference to pfnCallback for as long as the native side may call it.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwFileOut_SetEventCallback",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwFileOut_SetEventCallback(VwFileOutEventCallbackFn pfnCallback,
                                                                              VwFileOutEvent eEvents,
                                                                              IntPtr pvUserData);
        // VwH264Enc library functions
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_Create",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_Create(ref UInt32 H264EncID, UInt32 deviceID);
        /// <summary>
        /// Releases an encoder created by VwH264Enc_Create from a device ID. As with the other
        /// created objects, nothing releases the UInt32 automatically.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_Destroy",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_Destroy(UInt32 H264EncID);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_GetCount",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_GetCount(ref UInt32 count);
        /// <summary>
        /// An index lookup over encoders that writes each encoder's ID by ref.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_GetID",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_GetID(UInt32 uiIndex, ref UInt32 phH264EncID);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_GetParentDevice",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_GetParentDevice(UInt32 hH264EncID,
                                                                                        ref UInt32 phDeviceID);
        /// <summary>
        /// The resolution goes as an integer VwSize by ref, while windows use the float VwSizeF.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_SetResolution",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_SetResolution(UInt32 hH264EncID,
                                                                                           ref VwSize poResolution);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_SetSource",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_SetSource(UInt32 hH264EncID, UInt32 hSourceID);
        /// <summary>
        /// A region mode and a float rectangle form the same pair that VwVideoStream_SetSrcRegion
        /// and VwWindow_SetSrcRegion take.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_SetSrcRegion",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_SetSrcRegion(UInt32 hH264EncID,
                                                                                         VwRegionMode eRegionMode,
                                                                                         ref VwRectF poRegion);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_SetRateControlMode",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_SetRateControlMode(UInt32 hH264EncID,
                                                                                      VwH264RateControlMode eRateControlMode);
        /// <summary>
        /// Target and maximum bit rates are set by separate calls. Both are UInt32, so a negative
        /// rate cannot be expressed.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_SetTargetBitRate",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_SetTargetBitRate(UInt32 hH264EncID,
                                                                                       UInt32 uiBitRate);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_SetMaxBitRate",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_SetMaxBitRate(UInt32 hH264EncID,
                                                                                   UInt32 uiBitRate);
        /// <summary>
        /// The QP bounds are signed Int32 values passed together, so both ends change in one call.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_SetQP",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_SetQP(UInt32 hH264EncID, Int32 iMinQP, Int32 iMaxQP);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_SetEncodeMode",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_SetEncodeMode(UInt32 hH264EncID,
                                                                                      VwH264EncodeMode eEncodeMode);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_SetProfile",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_SetProfile(UInt32 hH264EncID,
                                                                                  VwH264Profile eProfile);
        /// <summary>
        /// The GOP structure is two UInt32 periods set together in one call.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_SetGopStructure",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_SetGopStructure(UInt32 hH264EncID,
                                                                                        UInt32 uiIPeriod,
                                                                                        UInt32 uiPPeriod);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_SetBitDepth",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_SetBitDepth(UInt32 hH264EncID,
                                                                                  VwBitDepth eBitDepth);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_SetChromaSubsampling",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_SetChromaSubsampling(UInt32 hH264EncID,
                                                                                             VwChromaSubsampling eSubsampling);
        /// <summary>
        /// The frame rate goes as a VwRatio struct by ref rather than as a float.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_SetFrameRate",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_SetFrameRate(UInt32 hH264EncID,
                                                                                    ref VwRatio poFrameRate);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_GetParams",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_GetParams(UInt32 hH264EncID,
                                                                                ref VwH264EncParams poParams);
        /// <summary>
        /// GetParams and GetResolvedParams fill the same VwH264EncParams struct, so their results
        /// can be compared field by field.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_GetResolvedParams",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_GetResolvedParams(UInt32 hH264EncID,
                                                                                        ref VwH264EncParams poParams);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_Start",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_Start(UInt32 hH264EncID);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_Stop",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_Stop(UInt32 hH264EncID);
        /// <summary>
        /// The encoder status comes back through a ref VwH264EncStatus.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_GetStatus",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_GetStatus(UInt32 hH264EncID,
                                                                                  ref VwH264EncStatus peStatus);
        /// <summary>
        /// Keep the pfnCallback delegate referenced while the native side may call it; eEvents
        /// selects VwH264EncEvent values.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwH264Enc_SetEventCallback",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwH264Enc_SetEventCallback(VwH264EncEventCallbackFn pfnCallback,
                                                                                   VwH264EncEvent eEvents,
                                                                                   IntPtr pvUserData);
        // VwImage library functions
        [DllImport("solvitraVwlib",
            EntryPoint = "VwImage_Create",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwImage_Create(ref UInt32 phImageID,
                                                                      ref VwImageBufFmt poImageFormat,
                                                                      IntPtr pviInitialData);
        /// <summary>
        /// Releases an image from VwImage_Create. As with every ID here, dropping the UInt32 alone
        /// releases nothing.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwImage_Destroy",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwImage_Destroy(UInt32 hImageID);
        /// <summary>
        /// This overload passes a managed byte array. A byte[] is blittable, so the marshaler pins
        /// it and hands over its address, which is valid only for the duration of the call. Dirty
        /// rectangles go as a raw pointer with a separate count, so IntPtr.Zero with a count of 0
        /// passes no list.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwImage_Update",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwImage_Update(UInt32 hImageID,
                                                                     byte[]  pvImageData,
                                                                     IntPtr paoDirtyRectList,
                                                                     UInt32 uiDirtyRectCount);
        /// <summary>
        /// This overload binds the same entry point and is chosen by argument type. With IntPtr the
        /// caller supplies unmanaged memory, for example from Marshal.AllocHGlobal or a pinned
        /// GCHandle, and owns it. No size is passed; the format given to VwImage_Create is the only
        /// size information in these signatures.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwImage_Update",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwImage_Update(UInt32 hImageID,
                                                                     IntPtr pvImageData,
                                                                     IntPtr paoDirtyRectList,
                                                                     UInt32 uiDirtyRectCount);

        // VwApi library functions
        [DllImport("solvitraVwlib",
            EntryPoint = "VwApi_Init",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwApi_Init(UInt32 uiSdkVersion,
                                                                      ref VwLibOptions poLibOptions);
        /// <summary>
        /// Release takes no arguments. This class keeps no record of whether VwApi_Init succeeded,
        /// so nothing on the managed side blocks calls made before Init or after Release.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwApi_Release",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwApi_Release();
        /// <summary>
        /// A VwLibOptionFlag value travels with the options struct here, while VwApi_GetLibOptions
        /// takes only the struct.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwApi_SetLibOptions",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwApi_SetLibOptions(ref VwLibOptions poLibOptions,
                                                                           VwLibOptionFlag eFlags);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwApi_GetLibOptions",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwApi_GetLibOptions(ref VwLibOptions poLibOptions);

        // VwIpStreamIn library functions
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamIn_Create",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamIn_Create(ref UInt32 phIpStreamInID,
                                                                         UInt32 hDeviceID);
        /// <summary>
        /// Releases an IP input created from a device ID by VwIpStreamIn_Create. The UInt32 is not
        /// freed automatically.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamIn_Destroy",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamIn_Destroy(UInt32 hIpStreamInID);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamIn_GetCount",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamIn_GetCount(ref UInt32 puiCount);
        /// <summary>
        /// An index lookup over the IP inputs counted by VwIpStreamIn_GetCount.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamIn_GetID",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamIn_GetID(UInt32 uiIndex, ref UInt32 phIpStreamInID);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamIn_GetParentDevice",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamIn_GetParentDevice(UInt32 hIpStreamInID,
                                                                                         ref UInt32 phDeviceID);
        /// <summary>
        /// Returns the ID of the video stream fed by this IP input, the same kind of UInt32 the
        /// VwVideoStream functions take.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamIn_GetVideoStream",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamIn_GetVideoStream(UInt32 hIpStreamInID,
                                                                                         ref UInt32 phVideoStreamID);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamIn_GetAudioStream",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamIn_GetAudioStream(UInt32 hIpStreamInID,
                                                                                         ref UInt32 phAudioStreamID);
        /// <summary>
        /// CharSet.Unicode applies to string and StringBuilder parameters of this declaration, and
        /// it has none. Text inside VwIpConnectionConfig follows that struct's own layout settings.
        /// uiTimeout and eFlags are passed by value alongside the config.
        /// </summary>
        [DllImport("solvitraVwlib",
         EntryPoint = "VwIpStreamIn_Connect",
         CharSet = CharSet.Unicode,
         CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamIn_Connect(UInt32 hIpStreamInID,
                                                                       ref VwIpConnectionConfig poConfig,
                                                                       UInt32 uiTimeout,
                                                                       VwIpConnectFlag eFlags);
        /// <summary>
        /// Disconnect takes the same timeout and flag types as Connect, but no configuration.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamIn_Disconnect",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamIn_Disconnect(UInt32 hIpStreamInID,
                                                                          UInt32 uiTimeout,
                                                                          VwIpConnectFlag eFlags);
        /// <summary>
        /// Reads back into the same VwIpConnectionConfig type Connect takes. Without string
        /// parameters, the absence of CharSet here does not change how that struct marshals.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamIn_GetConnectionConfig",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamIn_GetConnectionConfig(UInt32 hIpStreamInID,
                                                                                            ref VwIpConnectionConfig poConfig);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamIn_GetConnectionStatus",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamIn_GetConnectionStatus(UInt32 hIpStreamInID,
                                                                                            ref VwIpConnectionStatus peStatus);
        /// <summary>
        /// bEnable is a signed Int32 here, unlike the UInt32 flags elsewhere. Both are 4 bytes, so
        /// 0 and 1 pass identically.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamIn_SetAutoRecoveryConfig",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamIn_SetAutoRecoveryConfig(UInt32 hIpStreamInID,
                                                                                          Int32 bEnable,
                                                                                          ref VwIpRecoveryConfig poConfig);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamIn_GetAutoRecoveryConfig",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamIn_GetAutoRecoveryConfig(UInt32 hIpStreamInID,
                                                                                          ref Int32 pbEnable,
                                                                                          ref VwIpRecoveryConfig poConfig);
        /// <summary>
        /// Keep the delegate referenced for as long as callbacks may arrive; eEvents is a
        /// VwIpStreamInEvent selection.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamIn_SetEventCallback",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamIn_SetEventCallback(VwIpStreamInEventCallbackFn pfnCallback,
                                                                                VwIpStreamInEvent eEvents,
                                                                                IntPtr pvUserData);
        /// <summary>
        /// The extra latency is set and read per stream, as a UInt32.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamIn_SetExtraLatency",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamIn_SetExtraLatency(UInt32 hIpStreamInID,
                                                                                       UInt32 uiExtraLatency);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamIn_GetExtraLatency",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamIn_GetExtraLatency(UInt32 hIpStreamInID,
                                                                                       ref UInt32 puiExtraLatency);
        /// <summary>
        /// This query takes no stream ID, so its value is not tied to a single stream, unlike the
        /// per-stream Set and Get above.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamIn_GetMaxExtraLatency",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamIn_GetMaxExtraLatency(ref UInt32 puiExtraLatency);

        // VwIpStreamOut library functions
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamOut_Create",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamOut_Create(ref UInt32 phIpStreamOutID,
                                                                          VwIpStreamProtocol eProtocol,
                                                                          UInt32 hDevice);
        /// <summary>
        /// Releases an IP output made by VwIpStreamOut_Create from a protocol and a device ID.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamOut_Destroy",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamOut_Destroy(UInt32 hIpStreamOutID);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamOut_GetCount",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamOut_GetCount(ref UInt32 puiCount);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamOut_GetID",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamOut_GetID(UInt32 uiIndex, ref UInt32 phIpStreamOutID);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamOut_GetParentDevice",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamOut_GetParentDevice(UInt32 hIpStreamOutID,
                                                                                          ref UInt32 phDeviceID);
        /// <summary>
        /// Takes the ID of the object whose video is sent; VwIpStreamOut_GetVideoSource reads it
        /// back.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamOut_SetVideoSource",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamOut_SetVideoSource(UInt32 hIpStreamOutID,
                                                                              UInt32 hSourceID);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamOut_GetVideoSource",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamOut_GetVideoSource(UInt32 hIpStreamOutID,
                                                                             ref UInt32 phSourceID);
        /// <summary>
        /// Ports are UInt16, so 0 to 65535. An int such as 8554 needs a cast. In a checked context
        /// 70000 throws OverflowException, while unchecked it wraps to 70000 − 65536 = 4464.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamOut_SetRtspPort",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamOut_SetRtspPort(UInt32 hIpStreamOutID,
                                                                    UInt16 uiPort);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamOut_GetRtspPort",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamOut_GetRtspPort(UInt32 hIpStreamOutID,
                                                                    ref UInt16 puiPort);
        /// <summary>
        /// The base port uses the same UInt16 range and cast rules as the RTSP port.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamOut_SetBasePort",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamOut_SetBasePort(UInt32 hIpStreamOutID,
                                                                    UInt16 uiPort);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamOut_GetBasePort",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamOut_GetBasePort(UInt32 hIpStreamOutID,
                                                                    ref UInt16 puiPort);
        /// <summary>
        /// The address is an ANSI string copied for the duration of the call.
        /// VwIpStreamOut_GetDestinationAddress reads it back into a StringBuilder.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamOut_SetDestinationAddress",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamOut_SetDestinationAddress(UInt32 hIpStreamOutID,
                                                                                    string szAddress);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamOut_GetDestinationAddress",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamOut_GetDestinationAddress(UInt32 hIpStreamOutID,
                                                                                    StringBuilder szAddress,
                                                                                    UInt32 uiLength,
                                                                                    ref UInt32 puiActualLength);
        /// <summary>
        /// The folder name goes as an ANSI string, and the matching getter uses the StringBuilder
        /// pattern.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamOut_SetFolderName",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamOut_SetFolderName(UInt32 hIpStreamOutID,
                                                                  string szFolder);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamOut_GetFolderName",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamOut_GetFolderName(UInt32 hIpStreamOutID,
                                                                   StringBuilder szFolder,
                                                                   UInt32 uiLength,
                                                                   ref UInt32 puiActualLength);
        /// <summary>
        /// The TTL is a single byte, 0 to 255. An int of 300 cast unchecked becomes 300 − 256 = 44.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamOut_SetMulticastTTL",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamOut_SetMulticastTTL(UInt32 hIpStreamOutID,
                                                                    byte uiTTL);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamOut_GetMulticastTTL",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamOut_GetMulticastTTL(UInt32 hIpStreamOutID,
                                                                    ref byte puiTTL);
        /// <summary>
        /// The URL is copied back as ANSI text into the builder. Size the builder's Capacity for
        /// the longest URL expected and pass that figure as uiLength.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamOut_GetUrl",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamOut_GetUrl(UInt32 hIpStreamOutID,
                                                               StringBuilder szUrl,
                                                               UInt32 uiLength,
                                                               ref UInt32 puiActualLength);
        /// <summary>
        /// Start and Stop take only the ID. Ports, address, folder and TTL are set by the calls
        /// above.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamOut_Start",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamOut_Start(UInt32 hIpStreamOutID);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamOut_Stop",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamOut_Stop(UInt32 hIpStreamOutID);
        /// <summary>
        /// The status comes back through a ref VwIpStreamOutStatus.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamOut_GetStatus",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamOut_GetStatus(UInt32 hIpStreamOutID,
                                                                       ref VwIpStreamOutStatus peStatus);
        /// <summary>
        /// Keep pfnCallback referenced while callbacks may arrive; eEvents here is typed
        /// VwIpStreamOutEvent.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwIpStreamOut_SetEventCallback",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwIpStreamOut_SetEventCallback(VwIpStreamOutEventCallbackFn pfnCallback,
                                                                                 VwIpStreamOutEvent eEvents,
                                                                                 IntPtr pvUserData);

        // VwNetAdapter library functions
        [DllImport("solvitraVwlib",
            EntryPoint = "VwNetAdapter_GetCount",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwNetAdapter_GetCount(ref UInt32 count);
        /// <summary>
        /// Network adapters are looked up by index. Each ID feeds the IP and network configuration
        /// calls below.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwNetAdapter_GetID",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwNetAdapter_GetID(UInt32 index, ref UInt32 adapterID);
        /// <summary>
        /// Returns the ID of the adapter's parent device, which VwDevice_GetType can classify.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwNetAdapter_GetParentDevice",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwNetAdapter_GetParentDevice(UInt32 adapterID,
                                                                                         ref UInt32 parentDeviceID);
        /// <summary>
        /// Call Init on the struct first so each array has its SizeConst length. The DHCP flag
        /// comes back through a separate 4-byte pointer, not inside the 202-byte struct.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwNetAdapter_GetIpConfig",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwNetAdapter_GetIpConfig(UInt32 adapterID,
                                                                     ref VwNetAdapterIpConfig adapterIPConfig,
                                                                     ref UInt32 DHCP);
        /// <summary>
        /// The DHCP flag goes by value here but by ref in the getter. The struct goes by ref both
        /// ways, so a read, modify and write sequence can reuse one VwNetAdapterIpConfig variable.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwNetAdapter_SetIpConfig",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwNetAdapter_SetIpConfig(UInt32 adapterID,
                                                                     ref VwNetAdapterIpConfig adapterIPConfig,
                                                                     UInt32 DHCP);
        /// <summary>
        /// Fills the 412-byte VwNetAdapterNetConfig layout, including the private trailing UInt32.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwNetAdapter_GetNetConfig",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwNetAdapter_GetNetConfig(UInt32 adapterID,
                                                                      ref VwNetAdapterNetConfig adapterNetConfig);

        // VwPreview library functions
        [DllImport("solvitraVwlib",
            EntryPoint = "VwPreview_Create",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwPreview_Create(ref UInt32 phPreviewID,
                                                                     ref VwImageBufFmt poFormat);
        /// <summary>
        /// Releases a preview created from a VwImageBufFmt by VwPreview_Create.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwPreview_Destroy",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwPreview_Destroy(UInt32 hPreviewID);
        /// <summary>
        /// pvDest is unmanaged memory owned by the caller, and nothing in this signature carries
        /// its size. The VwImageBufFmt given to VwPreview_Create is the only format information in
        /// these calls.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwPreview_GetFrame",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwPreview_GetFrame(UInt32 hPreviewID,
                                                                    IntPtr pvDest,
                                                                    VwPreviewGetFrameFlag eFlags);
        /// <summary>
        /// Connects a preview to a source device ID; the preview ID itself comes from
        /// VwPreview_Create.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwPreview_SetSource",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwPreview_SetSource(UInt32 hPreviewID,
                                                                         UInt32 hDeviceID);

        // VwTrans library functions
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_Create",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_Create(ref UInt32 phTransID);
        /// <summary>
        /// Releases a transition from VwTrans_Create. Other transitions may name its ID in their
        /// start or end conditions.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_Destroy",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_Destroy(UInt32 hTransID);
        /// <summary>
        /// Counts transitions for an index loop with VwTrans_GetID, like the other enumerable
        /// objects.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_GetCount",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_GetCount(ref UInt32 puiCount);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_GetID",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_GetID(UInt32 uiIndex, ref UInt32 phTransID);
        /// <summary>
        /// Binds a window ID to a transition; VwTrans_GetWindow reads it back.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_SetWindow",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_SetWindow(UInt32 hTransID, UInt32 hWindowID);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_GetWindow",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_GetWindow(UInt32 hTransID, ref UInt32 phWindowID);
        /// <summary>
        /// A start is described by a condition, another transition's ID and a float offset. The
        /// signature always takes the other ID, even with VwTransCondition_INDEPENDENT (0).
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_SetStart",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_SetStart(UInt32 hTransID,
                                                                  VwTransCondition eCondition,
                                                                  UInt32 hOtherTransID,
                                                                  float fOffset);
        /// <summary>
        /// The getter writes all three values through separate pointers, and each variable must be
        /// assigned before the call.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_GetStart",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_GetStart(UInt32 hTransID,
                                                                  ref VwTransCondition peCondition,
                                                                  ref UInt32 phOtherTransID,
                                                                  ref float pfOffset);
        /// <summary>
        /// The end takes the same condition, other-ID and offset shape as the start.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_SetEnd",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_SetEnd(UInt32 hTransID,
                                                                VwTransCondition eCondition,
                                                                UInt32 hOtherTransID,
                                                                float fOffset);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_GetEnd",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_GetEnd(UInt32 hTransID,
                                                                ref VwTransCondition peCondition,
                                                                ref UInt32 phOtherTransID,
                                                                ref float pfOffset);
        /// <summary>
        /// The duration is one float passed by value.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_SetDuration",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_SetDuration(UInt32 hTransID, float fDuration);
        /// <summary>
        /// Start, Stop, Pause and Resume each take only the transition ID. Timing and effects come
        /// from the setters above.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_Start",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_Start(UInt32 hTransID);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_Stop",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_Stop(UInt32 hTransID);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_Pause",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_Pause(UInt32 hTransID);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_Resume",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_Resume(UInt32 hTransID);
        /// <summary>
        /// The status comes back as a VwTransStatus through a pointer to a 4-byte signed value.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_GetStatus",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_GetStatus(UInt32 hTransID,
                                                                    ref VwTransStatus peStatus);
        /// <summary>
        /// Enabling an effect is separate from giving it values. This call switches it with a
        /// UInt32 flag, while the typed SetEffectValue calls supply its numbers.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_SetEffectState",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_SetEffectState(UInt32 hTransID,
                                                                       VwTransEffect eEffect,
                                                                       UInt32 bEnable);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_GetEffectState",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_GetEffectState(UInt32 hTransID,
                                                                       VwTransEffect eEffect,
                                                                       ref UInt32 pbEnable);
        /// <summary>
        /// Takes no transition ID, so the value type depends on the effect alone.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_GetEffectValueType",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_GetEffectValueType(VwTransEffect eEffect,
                                                                             ref VwTransValueType peValueType);
        /// <summary>
        /// UINT32 effects carry a start and an end value, both UInt32.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_SetEffectValueUint",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_SetEffectValueUint(UInt32 hTransID,
                                                                            VwTransEffect eEffect,
                                                                            UInt32 uiStartValue,
                                                                            UInt32 uiEndValue);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_GetEffectValueUint",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_GetEffectValueUint(UInt32 hTransID,
                                                                            VwTransEffect eEffect,
                                                                            ref UInt32 puiStartValue,
                                                                            ref UInt32 puiEndValue);
        /// <summary>
        /// ENUM effects carry a single UInt32, not a start and end pair.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_SetEffectValueEnum",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_SetEffectValueEnum(UInt32 hTransID,
                                                                            VwTransEffect eEffect,
                                                                            UInt32 uiValue);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_GetEffectValueEnum",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_GetEffectValueEnum(UInt32 hTransID,
                                                                            VwTransEffect eEffect,
                                                                            ref UInt32 puiValue);
        /// <summary>
        /// ID effects carry a single object ID, such as a window or source ID.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_SetEffectValueID",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_SetEffectValueID(UInt32 hTransID,
                                                                          VwTransEffect eEffect,
                                                                          UInt32 hValue);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_GetEffectValueID",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_GetEffectValueID(UInt32 hTransID,
                                                                          VwTransEffect eEffect,
                                                                          ref UInt32 phValue);
        /// <summary>
        /// A fade of VwTransEffect_WINDOW_ALPHA from 0.0f to 1.0f passes those two floats as
        /// fStartValue and fEndValue.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_SetEffectValueFloat",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_SetEffectValueFloat(UInt32 hTransID,
                                                                             VwTransEffect eEffect,
                                                                             float fStartValue,
                                                                             float fEndValue);
        /// <summary>
        /// Both floats come back through pointers, in the same start and end order as the setter.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_GetEffectValueFloat",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_GetEffectValueFloat(UInt32 hTransID,
                                                                             VwTransEffect eEffect,
                                                                             ref float pfStartValue,
                                                                             ref float pfEndValue);

        /// <summary>
        /// IntPtr follows the process bitness: 4 bytes in a 32-bit process and 8 in a 64-bit one.
        /// An integer such as an ID is therefore wrapped with new IntPtr(value) before the call.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_SetCompletionAction",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_SetCompletionAction(UInt32 hTransID,
                                                                                VwTransAction eAction,
                                                                                IntPtr uiActionParam);
        /// <summary>
        /// The action parameter comes back as a pointer-sized IntPtr; ToInt64 reads it the same way
        /// in either bitness.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_GetCompletionAction",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_GetCompletionAction(UInt32 hTransID,
                                                                                ref VwTransAction peAction,
                                                                                ref IntPtr puiActionParam);
        /// <summary>
        /// Keep fnCallback referenced for as long as transition events may arrive. eEvents combines
        /// VwTransEvent bits, for example 7 for STARTED, FINISHED and INTERRUPTED.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwTrans_SetEventCallback",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwTrans_SetEventCallback(VwTransEventCallbackFn fnCallback,
                                                                          VwTransEvent eEvents,
                                                                          IntPtr pvUserData);

        // VwVideoStream library functions
        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_GetCount",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwVideoStream_GetCount(ref UInt32 puiCount);
        /// <summary>
        /// An index lookup over the video streams counted by VwVideoStream_GetCount.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_GetID",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwVideoStream_GetID(UInt32 uiIndex, ref UInt32 phVideoStreamID);
        /// <summary>
        /// Returns the ID of the stream's parent device, which VwDevice_GetType can classify.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_GetParentDevice",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwVideoStream_GetParentDevice(UInt32 hVideoStreamID,
                                                                                            ref UInt32 phDeviceID);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_GetStatus",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwVideoStream_GetStatus(UInt32 hVideoStreamID,
                                                                      ref VwVideoStreamStatus peStatus);
        /// <summary>
        /// The current mode comes back in a VwVideoMode struct by ref.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_GetVideoMode",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwVideoStream_GetVideoMode(UInt32 hVideoStreamID,
                                                                      ref VwVideoMode poMode);
        /// <summary>
        /// Returns the ID of the audio stream paired with this video stream, usable with the
        /// VwAudioStream and VwAudioLink calls.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_GetAudioStream",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwVideoStream_GetAudioStream(UInt32 hVideoStreamID, ref UInt32 hAudioID);

        /// <summary>
        /// Deinterlacing is an enum by value here and by ref in the getter.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_SetDeinterlacing",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_SetDeinterlacing(UInt32 hVideoStreamID, VwDeinterlacing eDeinterlacing);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_GetDeinterlacing",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_GetDeinterlacing(UInt32 hVideoStreamID, ref VwDeinterlacing peDeinterlacing);

        /// <summary>
        /// Brightness, saturation, hue and contrast each have a float Set by value and Get by ref,
        /// and the window calls below mirror the same four.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_SetBrightness",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_SetBrightness(UInt32 hVideoStreamID, float fBrightness);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_GetBrightness",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_GetBrightness(UInt32 hVideoStreamID, ref float pfBrightness);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_SetSaturation",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_SetSaturation(UInt32 hVideoStreamID, float fSaturation);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_GetSaturation",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_GetSaturation(UInt32 hVideoStreamID, ref float pfSaturation);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_SetHue",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_SetHue(UInt32 hVideoStreamID, float fHue);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_GetHue",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_GetHue(UInt32 hVideoStreamID, ref float pfHue);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_SetContrast",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_SetContrast(UInt32 hVideoStreamID, float fContrast);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_GetContrast",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_GetContrast(UInt32 hVideoStreamID, ref float pfContrast);

        /// <summary>
        /// The delay is a single float set by value and read back by ref.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_SetDelay",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_SetDelay(UInt32 hVideoStreamID, float fDelay);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_GetDelay",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_GetDelay(UInt32 hVideoStreamID, ref float pfDelay);

        /// <summary>
        /// Numerator and denominator stay separate integers, so a ratio such as 1/3 is kept exact
        /// instead of being rounded to a float.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_SetFrameDecimation",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_SetFrameDecimation(UInt32 hVideoStreamID, UInt32 uiNumerator, UInt32 uiDenominator);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_GetFrameDecimation",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_GetFrameDecimation(UInt32 hVideoStreamID, ref UInt32 puiNumerator, ref UInt32 puiDenominator);

        /// <summary>
        /// bool marshals as a 4-byte BOOL here, matching the 4-byte UInt32 flags used by other
        /// calls.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_SetColorDecimation",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_SetColorDecimation(UInt32 hVideoStreamID, bool bEnable);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_GetColorDecimation",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_GetColorDecimation(UInt32 hVideoStreamID, ref bool pbEnable);

        /// <summary>
        /// One call sets the enable flag and the target width and height together, and the getter
        /// returns all three by ref.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_SetPrescaling",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_SetPrescaling(UInt32 hVideoStreamID, bool bEnable, UInt32 uiWidth, UInt32 uiHeight);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_GetPrescaling",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_GetPrescaling(UInt32 hVideoStreamID, ref bool pbEnable, ref UInt32 puiWidth, ref UInt32 puiHeight);

        /// <summary>
        /// The region mode and rectangle are set together, and VwVideoStream_GetSrcRegion returns
        /// both by ref.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_SetSrcRegion",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_SetSrcRegion(UInt32 hVideoStreamID, VwRegionMode eRegionMode, ref VwRectF poRegion);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_GetSrcRegion",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_GetSrcRegion(UInt32 hVideoStreamID, ref VwRegionMode peRegionMode, ref VwRectF poRegion);

        /// <summary>
        /// Rotation is an enum by value here and by ref in the getter.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_SetRotation",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_SetRotation(UInt32 hVideoStreamID, VwRotation eRotation);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_GetRotation",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_GetRotation(UInt32 hVideoStreamID, ref VwRotation peRotation);

        /// <summary>
        /// The frame count is a UInt32. If it wraps past 4294967295, unchecked subtraction of two
        /// readings still gives the right difference, for example 5 − 4294967290 = 11.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_GetCapturedFrameCount",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_GetCapturedFrameCount(UInt32 hVideoStreamID, ref UInt32 puiFrameCount);

        /// <summary>
        /// Reports the stream's native pixel format as a ref VwPixelFormat.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_GetNativePixelFormat",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_GetNativePixelFormat(UInt32 hVideoStreamID, ref VwPixelFormat pePixelFormat);

        /// <summary>
        /// Keep pfnCallback referenced while stream events may arrive; eEvents selects
        /// VwVideoStreamEvent values.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_SetEventCallback",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_SetEventCallback(VwVideoStreamEventCallbackFn pfnCallback,
                                                VwVideoStreamEvent eEvents,
                                                IntPtr pvUserData);

        /// <summary>
        /// Two counters come back in one call through two separate 4-byte pointers.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwVideoStream_GetFrameCount",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwVideoStream_GetFrameCount(UInt32 videoStreamID, ref UInt32 transferredFrameCount, ref UInt32 droppedFrameCount);

        // VwAudioLink library functions
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAudioLink_Create",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwAudioLink_Create(ref UInt32 phAudioLinkID);

        /// <summary>
        /// Releases an audio link from VwAudioLink_Create. Nothing frees the UInt32 ID
        /// automatically.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAudioLink_Destroy",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwAudioLink_Destroy(UInt32 hAudioLinkID);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwAudioLink_GetCount",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwAudioLink_GetCount(ref UInt32 puiCount);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwAudioLink_GetID",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwAudioLink_GetID(UInt32 uiIndex, ref UInt32 phAudioLinkID);

        /// <summary>
        /// Takes the ID of the audio source to route, for example one returned by
        /// VwAvIn_GetAudioStream.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAudioLink_SetSource",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwAudioLink_SetSource(UInt32 hAudioLinkID, UInt32 hSourceID);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwAudioLink_GetSource",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwAudioLink_GetSource(UInt32 hAudioLinkID, ref UInt32 phSourceID);

        /// <summary>
        /// The volume is a float set by value; VwAudioLink_GetVolume reads it back by ref.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwAudioLink_SetVolume",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwAudioLink_SetVolume(UInt32 hAudioLinkID, float fVolume);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwAudioLink_GetVolume",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwAudioLink_GetVolume(UInt32 hAudioLinkID, ref float pfVolume);

        /// <summary>
        /// Creates a window and writes its ID by ref. The ID stays valid for the native side until
        /// VwWindow_Destroy.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_Create",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_Create(ref UInt32 phWindowID);

        /// <summary>
        /// The native handle is pointer-sized, so it fits either bitness without truncation; eFlags
        /// selects the creation options.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_CreateFromNativeHandle",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_CreateFromNativeHandle(ref UInt32 phWindowID,
                                                                                        IntPtr hNativeHandle,
                                                                                     VwWindowCreateNativeFlag eFlags);

        /// <summary>
        /// The only release path declared for windows made by VwWindow_Create,
        /// VwWindow_CreateFromNativeHandle or VwWindow_CreateSub.
        /// </summary>
        [DllImport("solvitraVwlib",
                EntryPoint = "VwWindow_Destroy",
                CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_Destroy(UInt32 hWindowID);

        /// <summary>
        /// Takes the ID of the device shown in the window; VwWindow_GetSource reads it back by ref.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetSource",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetSource(UInt32 hWindowID, UInt32 hDeviceID);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_GetSource",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_GetSource(UInt32 hWindowID, ref UInt32 hDeviceID);

        /// <summary>
        /// The position goes as a float VwPointF by ref.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetPosition",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetPosition(UInt32 hWindowID,
                                                                   ref VwPointF position);

        /// <summary>
        /// Dimensions use the float VwSizeF, while the native resolution calls below use the
        /// integer VwSize.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetDimension",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetDimension(UInt32 hWindowID,
                                                                     ref VwSizeF poDimension);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_GetDimension",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_GetDimension(UInt32 hWindowID,
                                                                     ref VwSizeF poDimension);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_GetNativeRes",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_GetNativeRes(UInt32 hWindowID,
                                                                   ref VwSize poDimension);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetNativeRes",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetNativeRes(UInt32 hWindowID,
                                                                       ref VwSize poDimension);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_GetCount",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_GetCount(ref UInt32 count);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_GetID",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_GetID(UInt32 uiIndex, ref UInt32 phWindowID);

        /// <summary>
        /// Each window color adjustment is a float set by value and read by ref, the same four
        /// properties as on video streams.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetBrightness",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetBrightness(UInt32 hWindowID,
                                                                            float fBrightness);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_GetBrightness",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_GetBrightness(UInt32 hWindowID,
                                                                            ref float pfBrightness);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetSaturation",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetSaturation(UInt32 hWindowID,
                                                                            float fSaturation);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_GetSaturation",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_GetSaturation(UInt32 hWindowID,
                                                                                ref float pfSaturation);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetHue",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetHue(UInt32 hWindowID,
                                                                  float fHue);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_GetHue",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_GetHue(UInt32 hWindowID,
                                                                  ref float pfHue);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetContrast",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetContrast(UInt32 hWindowID,
                                                                      float fContrast);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_GetContrast",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_GetContrast(UInt32 hWindowID,
                                                                      ref float pfContrast);

        /// <summary>
        /// The background color is a VwColor32 passed by value, not by ref.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetBkgColor",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetBkgColor(UInt32 hWindowID,
                                                                       VwColor32 vwColor);


        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetFiltering",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetFiltering(UInt32 hWindowID,
                                                                        VwFiltering eFiltering);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetBlending",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetBlending(UInt32 hVwWindowID,
                                                                        VwBlending eBlending);


        /// <summary>
        /// Alpha is a float set directly here. The transition effect VwTransEffect_WINDOW_ALPHA
        /// animates the same property between two values.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetAlpha",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetAlpha(UInt32 hVwWindowID,
                                                                    float fAlpha);

        /// <summary>
        /// Takes the same region mode and rectangle pair as the video stream and encoder versions.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetSrcRegion",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetSrcRegion(UInt32 hWindowID,
                                                                        VwRegionMode eRegionMode,
                                                                        ref VwRectF poRegion);

        /// <summary>
        /// The Z order is set relative to another window's ID, with a VwZOrderRelation choosing the
        /// side.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetZOrder",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetZOrder(UInt32 hWindowID,
                                                                  VwZOrderRelation eRelation,
                                                                  UInt32 hOtherWindowID);

        /// <summary>
        /// The getter returns a UInt32 rather than a relation and another window ID.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_GetZOrder",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_GetZOrder(UInt32 hWindowID,
                                                                  ref UInt32 ZOrder);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetZOrderAttribute",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetZOrderAttribute(UInt32 hWindowID,
                                                                           VwWindowZOrderAttribute eAttribute);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_GetZOrderAttribute",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_GetZOrderAttribute(UInt32 hWindowID,
                                                                           ref VwWindowZOrderAttribute eAttribute);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetBorderColor",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetBorderColor(UInt32 hWindowID,
                                                                    VwColor32 vwColor);

        /// <summary>
        /// The border size goes as a VwRectF by ref, one struct carrying all four sides.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetBorderSize",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetBorderSize(UInt32 hWindowID,
                                                                 ref VwRectF roBorderSize);
        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetBorderStyle",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetBorderStyle(UInt32 hWindowID,
                                                                   VwBorderStyle vwBorderStyle);

        /// <summary>
        /// Creates a window under a parent window ID and writes the new ID by ref.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_CreateSub",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_CreateSub(ref UInt32 phWindowID,
                                                                     UInt32 hParentWindowID);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetColorKey",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetColorKey(UInt32 phWindowID,
                                                                       VwColorKey vwColorKey,
                                                                       VwColor32 vwColor);

        /// <summary>
        /// The key selector goes by value and the color comes back by ref.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_GetColorKey",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_GetColorKey(UInt32 phWindowID,
                                                                       VwColorKey vwColorKey,
                                                                       ref VwColor32 vwColor);

        /// <summary>
        /// The scaling option is a VwScalingOpt by value, read back by ref with
        /// VwWindow_GetScaling.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetScaling",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetScaling(UInt32 phWindowID,
                                                                    VwScalingOpt vwScalingOpt);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_GetScaling",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_GetScaling(UInt32 phWindowID,
                                                                    ref VwScalingOpt vwScalingOpt);

        /// <summary>
        /// The rotation angle is a float set by value and read by ref, alongside a separate
        /// VwPointF rotation center.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetRotAngle",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetRotAngle(UInt32 hWindowID,
                                                                   float fAngle);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_GetRotAngle",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_GetRotAngle(UInt32 hWindowID,
                                                                    ref float fAngle);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetRotCenter",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetRotCenter(UInt32 hWindowID,
                                                                    ref VwPointF poRotCenter);

        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_GetRotCenter",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_GetRotCenter(UInt32 hWindowID,
                                                                    ref VwPointF poRotCenter);

        /// <summary>
        /// Takes an alternate source ID and a background color together in one call.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_SetAltSource",
            CallingConvention = CallingConvention.Cdecl)] public static extern VwStatus VwWindow_SetAltSource(UInt32 hWindowID,
                                                                     UInt32 hSourceID,
                                                                     VwColor32 oBkgColor);
        /// <summary>
        /// Writes a UInt32 frame count by ref; the same wraparound arithmetic as the captured frame
        /// count applies.
        /// </summary>
        [DllImport("solvitraVwlib",
            EntryPoint = "VwWindow_GetRenderedFrameCount",
            CallingConvention = CallingConvention.Cdecl)]
        public static extern VwStatus VwWindow_GetRenderedFrameCount(UInt32 frameCountRefID, ref UInt32 renderedFrameCount);
    }
}
