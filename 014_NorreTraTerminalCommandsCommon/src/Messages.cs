/*
 * Holds the fixed text of the terminal command replies. Labels are the key names and value words
 * printed in key-value output; ReturnCodes are the status words returned instead of output. All
 * entries are static readonly strings rather than constants, so their values are read at runtime.
 * As a result, they cannot serve as case labels in a switch statement or as attribute arguments.
 */
namespace NorreTra.TerminalCommands.Common
{
    /// <summary>
    /// Only two nested static classes are declared here, and callers reach every string through
    /// them, as in Messages.Labels.Hue or Messages.ReturnCodes.NotStarted.
    /// </summary>
    public static class Messages
    {
        /// <summary>
        /// Most keys end in a colon because they are written before a value. Window, Display,
        /// Index, Network Caching and the AutoIP to DefaultGateway group have none, and Display
        /// ends in a space. Yes, No, None, Active, Inactive and Center are value words, not keys.
        /// </summary>
        public static class Labels
        {
            /// <summary>
            /// A composite format string that left-aligns its first argument in a 20-character
            /// field, followed by a space and the second argument. For example,
            /// string.Format(InfoMask, "Hue:", 5) gives "Hue:" padded to 20 characters, then " 5".
            /// </summary>
            public static readonly string InfoMask = "{0,-20} {1}";

            //Stream
            public static readonly string Window = "Window";
            /// <summary>
            /// The window output prints this key with left,top,right,bottom computed from location
            /// and size.
            /// </summary>
            public static readonly string Position = "Position:";
            public static readonly string Source = "Source:";
            public static readonly string Layout = "Layout:";
            public static readonly string Status = "Status:";
            public static readonly string Width = "Width:";
            public static readonly string Height = "Height:";
            public static readonly string RefreshRate = "RefreshRate:";
            public static readonly string CaptureRate = "CaptureRate:";
            public static readonly string RenderRate = "RenderRate:";
            public static readonly string ConnectionType = "ConnectionType:";

            /// <summary>
            /// set if motion jpeg connected state.
            /// </summary>
            public static readonly string Connected = "Connected:";
            public static readonly string VideoFormat = "VideoFormat:";
            public static readonly string Format = "Format:";
            public static readonly string ForceMultiCast = "Force MultiCast:";
            /// <summary>
            /// This key and OutputColorDecimation differ only by the space in their text, so each
            /// output must use the one its readers expect.
            /// </summary>
            public static readonly string ColorDecimation = "Color Decimation:";
            public static readonly string OutputColorDecimation = "ColorDecimation:";
            public static readonly string StreamFiltering = "StreamFiltering:";
            public static readonly string Rotation = "Rotation:";
            /// <summary>
            /// Although grouped under Stream, the status output also uses this key for the
            /// background audio track name, and only when that name is not empty.
            /// </summary>
            public static readonly string AudioTrack = "AudioTrack:";
            public static readonly string CroppingRectangle = "CroppingRectangle:";           
            /// <summary>
            /// Brightness, Contrast, Hue and Saturation are also the keys for a window's ProcAmps
            /// values in the window output.
            /// </summary>
            public static readonly string Brightness = "Brightness:";
            public static readonly string Contrast = "Contrast:";
            public static readonly string Hue = "Hue:";
            public static readonly string Saturation = "Saturation:";
            public static readonly string PhaseAdjustment = "PhaseAdjustment:";
            public static readonly string Available = "Available:";
            public static readonly string Interlaced = "Interlaced:";
            public static readonly string AutoDetection = "AutoDetection:";
            public static readonly string BoardID = "BoardID:";
            public static readonly string InputID = "InputID:";
            public static readonly string DetectionFilters = "Detection Filters:";
            public static readonly string InactiveStream = "Inactive Stream:";
            /// <summary>
            /// The key text itself names the order of the two values, x then y.
            /// </summary>
            public static readonly string CaptureOffset = "CaptureOffset(x,y):";
            public static readonly string ForceNoCopyProtect = "ForceNoCopyProtect:";
            /// <summary>
            /// Unlike its neighbours, this key has no trailing colon.
            /// </summary>
            public static readonly string NetworkCaching = "Network Caching";
            public static readonly string PrescaleWidth = "PrescaleWidth:";
            public static readonly string PrescaleHeight = "PrescaleHeight:";

            //Overlay Image
            public static readonly string OverlayImage = "OverlayImage:";
            /// <summary>
            /// The key text differs from the field name. The window output writes it only when the
            /// image overlay says its key range should be shown.
            /// </summary>
            public static readonly string OverlayImageSrcColorKeyRange = "ImgSrcColorKeyRange:";

            //Overlay Text
            public static readonly string OverlayText = "OverlayText:";

            //GeometryInfo
            public static readonly string GeoPosition = "GeoPosition:";
            /// <summary>
            /// The value is two comma-separated parts, each either a number or the Center label.
            /// </summary>
            public static readonly string GeoRotationCenter = "GeoRotationCenter:";
            public static readonly string GeoRotationAngle = "GeoRotationAngle:";

            /// <summary>
            /// The window output pairs this key with None or with type,thickness,color.
            /// </summary>
            public static readonly string VideoBorder = "VideoBorder:";
            public static readonly string DateTimeWindow = "DateTime Window:";

            //window info
            public static readonly string StreamingRegion = "StreamingRegion:";
            public static readonly string Caption = "Caption:";
            /// <summary>
            /// The window's Z index is printed under the short key Z:.
            /// </summary>
            public static readonly string ZOrder = "Z:";
            /// <summary>
            /// The value is None or a 0x-prefixed eight-digit hex color.
            /// </summary>
            public static readonly string BackgroundColor = "BackgroundColor:";
            public static readonly string BackgroundImage = "BackgroundImage:";

            /// <summary>
            /// The value is type,alpha,srcKey,dstKey, as written by the window output.
            /// </summary>
            public static readonly string BlendingOptions = "BlendingOptions:";
            public static readonly string WindowFiltering = "WindowFiltering:";
            /// <summary>
            /// The text is Path:, not the field name.
            /// </summary>
            public static readonly string SourcePath = "Path:";

            //Status
            public static readonly string Appliance = "Appliance:";
            /// <summary>
            /// The status output writes the keys from Appliance on in a fixed order, skipping
            /// CurrentLayout unless the appliance is started.
            /// </summary>
            public static readonly string UserDescription = "UserDescription:";
            public static readonly string Location = "Location:";
            public static readonly string CurrentLayout = "CurrentLayout:";
            public static readonly string State = "State:";
            public static readonly string AudioVolume = "AudioVolume:";
            /// <summary>
            /// The status output appends a percent sign to the value after this key.
            /// </summary>
            public static readonly string CPUUsage = "CPUUsage:";
            public static readonly string MemoryUsage = "MemoryUsage:";
            public static readonly string VideoCodecUsage = "VideoCodecUsage:";
            public static readonly string APILevel = "APILevel:";
            public static readonly string Scheduler = "Scheduler:";
            /// <summary>
            /// Shared by the status output and GetDateTime. GetDateTime formats the value as
            /// dd/MM/yyyy H:mm:ss with the invariant culture, for example 05/03/2024 9:07:30.
            /// </summary>
            public static readonly string SystemTime = "SystemTime:";
            /// <summary>
            /// GetDateTime prints a TimeSpan in its default format here, for example 02:00:00 for
            /// two hours ahead of UTC or -05:00:00 for five hours behind.
            /// </summary>
            public static readonly string UtcOffset = "UTC Offset:";
            /// <summary>
            /// The time zone name (linux only).
            /// @note this relevant only if internal time zone control is avalible.
            /// </summary>
            public static readonly string TimeZoneName = "Time Zone:";
            /// <summary>
            /// Is NTP enabled (linux only).
            /// @note this relevant only if internal time zone control is avalible.
            /// </summary>
            public static readonly string NTPEnabled = "NTP Enabled:";
            /// <summary>
            /// The six display flag keys from NoBackground to NoLayout are printed by the status
            /// output in this same order.
            /// </summary>
            public static readonly string NoBackground = "NoBackground:";
            public static readonly string StaticCapture = "StaticCapture:";
            public static readonly string NoWindowsFrame = "NoWindowsFrame:";
            public static readonly string AlwaysOnTop = "AlwaysOnTop:";
            public static readonly string ShowID = "ShowID:";
            public static readonly string NoLayout = "NoLayout:";

            //Core Information
            public static readonly string PackageVersion = "PackageVersion:";
            /// <summary>
            /// PackageVersion closes the fixed part of the status output.
            /// </summary>
            public static readonly string RenderingMode = "RenderingMode:";

            //RTSP client

            /// <summary>
            /// The URL
            /// </summary>
            public static readonly string URL = "URL:";

            /// <summary>
            ///  If this option enables, automatically try to reconnect when something happens.
            /// </summary>
            public static readonly string AutoRecovery = "Recovery:";
            /// <summary>
            /// The three recovery keys use spaced text that differs from their field names, for
            /// example AttemptDelay prints as Recovery delay:.
            /// </summary>
            public static readonly string RecoveryAttempts = "Recovery attempts:";
            public static readonly string AttemptDelay = "Recovery delay:";
            public static readonly string RecoveryStartDelay = "Recovery start:";
            public static readonly string MultiCast = "MultiCast:";
            public static readonly string LowLatency = "LowLatency:";
            public static readonly string ExtraLatency = "ExtraLatency:";
            public static readonly string LargePacket = "LargePacket:";

            /// <summary>
            /// If this option enables, stream will be requested by interleaved mode, the video data will be tcp encapsulated in TCP stream instead of UDP.
            /// Otherwise, not interleaved mode, video data will be delivered in UDP stream instead of TCP.
            /// </summary>
            public static readonly string RTSPInterleave = "RTSP_Interleaved:";
            /// <summary>
            /// The key text is Inf_Conn_Attempts:, unrelated in spelling to the field name.
            /// </summary>
            public static readonly string IPSTARTCONNECTIONMODE = "Inf_Conn_Attempts:";
            public static readonly string ExtendedStreaming = "ExtendedStreaming:";

            //Display
            public static readonly string Display = "Display ";
            public static readonly string OutputLayout = "OutputLayout:";
            /// <summary>
            /// The text is just Mode:, not OutputMode:.
            /// </summary>
            public static readonly string OutputMode = "Mode:";
            public static readonly string TotalSize = "TotalSize:";

            public static readonly string SrcColorKey = "SrcColorKey:";
            /// <summary>
            /// The window output writes this key only for the eight source color key range blending
            /// types.
            /// </summary>
            public static readonly string SrcColorKeyRange = "SrcColorKeyRange:";
            public static readonly string HorizontalBezel = "HorizontalBezel:";
            public static readonly string VerticalBezel = "VerticalBezel:";
            /// <summary>
            /// The field name spells the number out, because a C# identifier cannot start with a
            /// digit.
            /// </summary>
            public static readonly string TenBitMode = "10BitMode:";
            public static readonly string ProxyType = "ProxyType:";
            public static readonly string ProxyServer = "ProxyServer:";
            public static readonly string ProxyByPass = "ProxyByPass:";
            public static readonly string ProxyPAC = "ProxyPAC:";

            //About
            public static readonly string Yes = "YES";
            /// <summary>
            /// Yes and No are uppercase; GetDateTime uses them as the NTP Enabled value.
            /// </summary>
            public static readonly string No = "NO";

            //Speaker
            public static readonly string Volume = "Volume:";
            public static readonly string Mute = "Mute:";

            /// <summary>
            /// The window output uses this label as the OverlayImage value when there is no image
            /// overlay. The border and background outputs write a literal None with the same text.
            /// </summary>
            public static readonly string None = "None";
            public static readonly string Active = "Active";
            public static readonly string Inactive = "Inactive";
            /// <summary>
            /// Printed as a rotation center coordinate in place of float.MaxValue.
            /// </summary>
            public static readonly string Center = "Center";

            //Module
            public static readonly string IPAddress = "IPAddress:";
            /// <summary>
            /// IPAddress and IPAddresses differ only by the plural, so a key must be chosen with
            /// care.
            /// </summary>
            public static readonly string IPAddresses = "IPAddresses:";
            /// <summary>
            /// The key text is HostBoardS/N:, not SerialNumber:.
            /// </summary>
            public static readonly string SerialNumber = "HostBoardS/N:";
            public static readonly string MacAddress = "MacAddress:";
            public static readonly string DHCP = "DHCP:";
            public static readonly string IPv4 = "IPv4:";
            public static readonly string IPv4SubnetMask = "IPv4SubnetMask:";
            public static readonly string IPv4Gateway = "IPv4Gateway:";
            public static readonly string IPv6 = "IPv6:";
            /// <summary>
            /// The field name says subnet mask, but the printed key is IPv6PrefixLength:.
            /// </summary>
            public static readonly string IPv6SubnetMask = "IPv6PrefixLength:";
            public static readonly string IPv6Gateway = "IPv6Gateway:";
            public static readonly string ProductName = "ProductName:";
            public static readonly string Firmware = "Firmware:";
            /// <summary>
            /// The printed key includes the word Board.
            /// </summary>
            public static readonly string Temperature = "Board Temperature:";
            /// <summary>
            /// AutoIP, AutoDNS, IP, SubnetMask, DNS and DefaultGateway carry no colon, unlike the
            /// Module keys above them.
            /// </summary>
            public static readonly string AutoIP = "AutoIP";
            public static readonly string AutoDNS = "AutoDNS";
            public static readonly string Ip = "IP";
            public static readonly string SubnetMask = "SubnetMask";
            public static readonly string Dns = "DNS";
            public static readonly string DefaultGateway = "DefaultGateway";

            //NetworkInfo
            public static readonly string Domain = "Domain:";
            public static readonly string HostName = "HostName:";

            //VisionControl
            public static readonly string Region = "Region:";
            /// <summary>
            /// Region is a separate key from the window output's StreamingRegion.
            /// </summary>
            public static readonly string FrameSize = "FrameSize:";
            public static readonly string RateControlMode = "RateControlMode:";
            public static readonly string TargetBitRate = "TargetBitRate:";
            public static readonly string MaxBitRate = "MaxBitRate:";
            public static readonly string Quantization = "Quantization:";
            public static readonly string Profile = "Profile:";            
            public static readonly string GOP = "GOP:";
            public static readonly string BitDepth = "BitDepth:";
            public static readonly string Chroma = "Chroma:";
            public static readonly string FrameRate = "FrameRate:";

            public static readonly string EncoderState = "EncoderState:";
            public static readonly string ShowCursor = "ShowCursor:";
            public static readonly string EncodingMode = "EncodingMode:";

            //Capture
            public static readonly string RecordingName = "RecordingName:";
            public static readonly string FilePath = "FilePath:";
            public static readonly string FileName = "FileName:";
            public static readonly string FileSplitLengthTime = "FileSplitLengthTime:";
            public static readonly string RecordingState = "RecordingState:";

            //RTSPServer
            public static readonly string Username = "Username:";
            public static readonly string Password = "Password:";
            public static readonly string EncoderName = "EncoderName:";
            public static readonly string RTSPServerName = "RTSPServerName:";
            public static readonly string RTSPState = "RTSPState:";

            //RTPTransmitter
            public static readonly string BasePort = "BasePort:";
            public static readonly string Port = "Port:";
            public static readonly string Suffix = "Suffix:";
            public static readonly string RoutingScheme = "RoutingScheme:";
            public static readonly string MulticastAddress = "MulticastAddress:";
            public static readonly string MCTTL = "MCTTL:";

            //Task info
            public static readonly string Index = "Index";
            /// <summary>
            /// The key text states the unit as seconds.
            /// </summary>
            public static readonly string Interval = "Interval(Seconds):";
            public static readonly string DaysOfTheWeek = "Day(s) of the week:";
            public static readonly string DaysOfTheMonth = "Day(s) of the month:";
            public static readonly string Time = "Time:";
            public static readonly string Date = "Date:";
            public static readonly string Command = "Command:";

            //WindowRef info
            public static readonly string WindowIndex = "WindowIndex:";
            /// <summary>
            /// Start, End, Alpha and StartAfter have generic text and can be mistaken for other
            /// keys with the same words.
            /// </summary>
            public static readonly string Start = "Start:";
            public static readonly string End = "End:";
            public static readonly string Alpha = "Alpha:";
            public static readonly string StartAfter = "StartAfter:";
        };

        /// <summary>
        /// Reply words sent back in place of command output. Readers match them as exact text, so
        /// changing a value changes what clients receive.
        /// </summary>
        public static class ReturnCodes
        {
            public static readonly string Ok = "Ok";
            public static readonly string NotFound = "NotFound";
            public static readonly string NotImplemented = "NotImplemented";
            public static readonly string InvalidCommand = "InvalidCommand";
            /// <summary>
            /// The text ends in an s that the field name lacks.
            /// </summary>
            public static readonly string InvalidParameter = "InvalidParameters";
            public static readonly string InvalidIP = "InvalidIP";
            public static readonly string Unsupported = "Unsupported";
            /// <summary>
            /// DateTimeSetFailed has the same text, so the reply alone cannot tell the two cases
            /// apart.
            /// </summary>
            public static readonly string InternalError = "InternalError";
            public static readonly string UnsupportedLayout = "UnsupportedLayout";
            public static readonly string UnsupportedMode = "UnsupportedMode";
            /// <summary>
            /// The text is AlreadyExist, without the trailing s of the field name.
            /// </summary>
            public static readonly string AlreadyExists = "AlreadyExist";
            public static readonly string Blocked = "Blocked";
            public static readonly string ImageNotFound = "ImageNotFound";
            public static readonly string InvalidImage = "InvalidImage";
            public static readonly string InvalidIndex = "InvalidIndex";
            public static readonly string InvalidName = "InvalidName";
            /// <summary>
            /// The Window command returns this when GetWindowCnt succeeds with a count of zero.
            /// </summary>
            public static readonly string NoWindow = "NoWindow";
            public static readonly string InvalidSource = "InvalidSource";
            public static readonly string NoImages = "NoImages";
            public static readonly string NeedReboot = "NeedReboot";
            public static readonly string NotSupported = "NotSupported";
            public static readonly string AlreadyStarted = "AlreadyStarted";
            public static readonly string AlreadyStopped = "AlreadyStopped";
            public static readonly string UnableToStart = "UnableToStart";
            public static readonly string NotSupportedOnAll = "NotSupportedOnAll";
            /// <summary>
            /// The Window and HideLayoutDateTime commands return this before any remote call when
            /// IsStarted is false.
            /// </summary>
            public static readonly string NotStarted = "NotStarted";
            public static readonly string InvalidPath = "InvalidPath";
            public static readonly string FileError = "FileError";
            /// <summary>
            /// The text says Duplicate where the field name says Duplicated.
            /// </summary>
            public static readonly string DuplicatedCaptionNotAllowed = "DuplicateCaptionNotAllowed";

            /// <summary>
            /// return if failed to set the date time. could be because:
            ///     1) not an admin.
            ///     2) X is active.
            /// </summary>
            public static readonly string DateTimeSetFailed = "InternalError";

            /// <summary>
            /// If time of the day set by NTP server the time cannot changed.
            /// </summary>
            public static readonly string NTPServerPresent = "FailedNTPServerPresent";

            /// <summary>
            /// If failed to find user. either because of time out or no user logged in.
            /// </summary>
            public static readonly string NoUserLocallyLogged = "NoValidDisplayFound";

            /// <summary>
            /// If cannot copy because did not stop wall renderer first.
            /// </summary>
            public static readonly string CopyFailedDisplayWallRunning = "CopyFailedDisplayWallRunning";

            /// <summary>
            /// The last four codes each print text identical to their field name.
            /// </summary>
            public static readonly string DriveUnmountable = "DriveUnmountable";

            public static readonly string InsufficentStorageSpace = "InsufficentStorageSpace";

            public static readonly string IPPossiblyChanged = "IPPossiblyChanged";

            public static readonly string InvalidCredentials = "InvalidCredentials";
        };
    };
};
