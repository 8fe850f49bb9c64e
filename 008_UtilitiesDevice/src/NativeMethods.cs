using System;
using System.Runtime.InteropServices;

namespace Utilities.Device
{
    class NativeMethods
    {
        /// <summary>
        /// Structure holding interface change event details
        /// </summary> 
        public struct InterfaceChangeValue
        {
            public int eventMark;
            public OperationType Operation;
            /// <summary>
            /// Both fixed-length strings must match the native struct layout; changing SizeConst or
            /// field order corrupts marshalling.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string InterfaceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string IPAdress;

            public override string ToString()
            {
                return String.Format("{0} {1}={2} | {3}={4} | ",
                    "InterfaceChangeValue",
                    "eventMark",  eventMark,
                    "Operation", Operation) +
                "InterfaceName=" + InterfaceName + " | IPAdress=" + IPAdress;

            }
        }


        // Delegate to be used as a type in OnIPChange as callback function pointer
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OnIPChange(ref InterfaceChangeValue returnData);

        /// <summary>
        /// Start monitoring Ip address change on any network interface.
        /// </summary>
        /// <param name="IpChangeCallback">subscribe to get the notifications</param>
        /// <returns name="ret">0 for success and negative value for error </returns>
        [DllImport("libNetInterfaceMonitor", EntryPoint = "StartMonitoringIPChangesV6", CallingConvention = CallingConvention.Cdecl)]
        public static extern int StartMonitoringIPChangesV6(OnIPChange IpChangeCallback);

        /// <summary>
        /// Stops monitoring Ip address change on any network interface.
        /// </summary>
        [DllImport("libNetInterfaceMonitor", EntryPoint = "StopMonitoringIPChanges", CallingConvention = CallingConvention.Cdecl)]
        public static extern void StopMonitoringIPChanges();

        /// <summary>
        /// Absolute path, so loading does not depend on the library search path.
        /// </summary>
        private const string LiberatusLibraryDllName = "/usr/lib/libLiberatus.so";

        public enum LStatus
        {
            ReorderedSequencePending = -102,   // Reordered segment (not first) is pending before complete sequence is retrieved.
            EndOfStream = -101,           // Normal EOF for media stream iterator with packet reorder control enabled.
            InfoNotAvailable = -100,           // No (error) information available from Liberatus (Use LGetLastError to get more information on the status code)
            CommandPending = -13,           // Command issued is already pending.
            Canceled = -12,           // Command is canceled.
            DeviceThreadCommandQueueFull = -11,           // Device command thread command queue is full
            Unsupported = -10,           // Unsupported Value
            AccessDenied = -9,            // Device is accessed.
            ResourcesBusy = -8,           // Resources are busy.
            OutOfResources = -7,           // Out of resources.
            OutOfMemory = -6,           // Out of memory.             
            NoMoreData = -4,           // No more data.
            Timeout = -3,           // Operation time out.
            InvalidParameter = -2,           // Invalid parameter.
            Fail = -1,           // Failed for unknonwn reason (Use LGetLastError to get more information on the status code)
            Ok = 0,           // Success
            NotOptimal = 1,           // Not optimal.
            OkIncompleteReorderedSequence = 102,  // Incomplete reordered sequence, but stream valid.
            OkMissingFirstSPS = 103,  // Success streaming but first SPS missing, h253 may not play.
            OkStreamNotLowLatency = 104,  // Success without user-specified low latency streaming option.                       			
        };

        [DllImport(LiberatusLibraryDllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Liberatus_Load();

        [DllImport(LiberatusLibraryDllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Liberatus_LoadLite();

        [DllImport(LiberatusLibraryDllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Liberatus_UnLoad();

        [DllImport(LiberatusLibraryDllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint Liberatus_Version();

        [DllImport(LiberatusLibraryDllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint Liberatus_GetDeviceCount();

        [DllImport(LiberatusLibraryDllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr Liberatus_GetDevice(uint index);

        /// <summary>
        /// The native call reads boardInfo.Size, so pass a struct made by Create rather than a
        /// default one.
        /// </summary>
        [DllImport(LiberatusLibraryDllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern LStatus LBoard_GetBoardInformation(IntPtr deviceHandle, ref LBoard_Info boardInfo);

        /// <summary>
        /// Field order, types and string sizes define the unmanaged layout; any change must match
        /// the native header.
        /// </summary>
        public struct LBoard_Info
        {
            public uint Size;                               //     1s "Size of the structure. (in bytes)"

            public ushort DevID;                            //  16s "Device ID"
            public ushort VendorID;                         //  16s "Vendor ID"
            public uint SubSystemID;                        //  32s "Device sub-system (Only applicable for PCI/PCIe cards)." 
            public uint AsicRev;                            //   8s "ASIC revision."  i.e. rev ID from PCIe config space. 
            public uint PcbRev;                             //  10s "PCB Revision (SKU)"
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string ProductName;                      //??s "Product name of the card" // ?? bytes
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string SerialNumber;                     //     8s "Serial Number (factory programmable)"
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string PCBNumber;                     //        8s "PCB Number (factory programmable)"
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string FirmwareVersion;                  //     6s "Program firmware version"

            // --- Memory
            public uint MemorySize;                         //  32s "Physical card memory size in Bytes if available. For cards with dynamic allocation, this is zero."
            public uint CpuMemorySize;                      //  32s "Size of CPU-Card memory buffer available. In Bytes."
            public uint MaxApertureSize;                    //  32s "Maximum aperture size in Bytes. i.e. allowed memory size the device can map to." 
                                                            //      The applications shall use this to map memory from device.
                                                            //      If buffer required is greater than max aperture then combine multiple apertures to form 
                                                            //      a contiguous buffer.

            // -- Bus Info
            public ulong MemAddress;                        //  64s "Physical memory, control registers address of the device".
            public ulong RegAddress;                        //  64s "Address of control register block".
            public uint BusNumber;                          //  32s "Bus number where device is connected".
            public uint DeviceNumber;                       //  32s "Device number".
            public uint FunctionNumber;                     //  32s "function number".
            public uint SlotNumber;                         //  32s "slot number".
           
            // Chip Info
            public uint ChipIndex;                          //  32s "Device* sub-index when board list all it's decoders
            public uint ChipCount;                          //  32s "Device* total sibilings when board list all it's decoders

            public static LBoard_Info Create()
            {
                var boardInfo = new LBoard_Info();
                // Size is the marshalled size including the fixed strings, not the managed size.
                boardInfo.Size = (uint)Marshal.SizeOf(boardInfo);
                return boardInfo;
            }


            public override string ToString()
            {
                // Hex formats give fixed widths: VendorID 0x1A2B is written as VEN_1A2B and
                // SubSystemID 0x10 as SUBSYS_00000010.
                return string.Format("ProductName={0} SerialNumber={1} FirmwareVersion={2} PCBNumber={3} PnPID=VEN_{4:X4}&DEV_{5:X4}&SUBSYS_{6:X8}  ASIC_REV={7} PCB_REV={8}"
                    , ProductName, SerialNumber, FirmwareVersion, PCBNumber, VendorID, DevID, SubSystemID, AsicRev, PcbRev);
            }
        }
        /// <summary>
        /// The native function returns a negative value on error, 0 when no notification socket is
        /// set, and positive on send.
        /// </summary>
        [DllImport("libsystemd.so.0")]
        public static extern int sd_notify(int unset_environment, string state);

    }

}
