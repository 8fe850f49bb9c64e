/*
 * Cross-platform helpers for a video wall application. The path getters build every data location
 * from one root folder, create missing folders on first use, and on non-Windows systems open their
 * permissions with chmod. ExecuteProcess runs external tools and collects their output; the
 * display check uses it to probe the X server. The remaining static methods are independent:
 * colour channel swapping, text-to-bitmap rendering, input checks for names, paths, IPv4 addresses
 * and schedule commands, symmetric AES encryption of strings, comparison of video timings, and
 * local IPv4 lookup.
 */
using Excel;
using Utilities.Device;
using log4net;
using Mono.Unix.Native;
using NorreTra.VideoWall.Native.VWLib.Types;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace NorreTra.Common
{
    public static class NorreTraUtils
    {
        /// <summary>
        /// Binds to the sleep_ms export of the native shared library libNativeSleep.so, so it can
        /// only be called where that library can be loaded.
        /// </summary>
        [DllImport("libNativeSleep.so", EntryPoint = "sleep_ms", CharSet = CharSet.Auto)]
        public static extern void sleep_ms(int milliseconds);
        #region Public Methods

        /// <summary>
        /// Returns the root data folder for the given platform and creates it when it does not
        /// exist. Every other location getter in this class builds on this folder. Unlike its
        /// subfolder getters, it does not call GrantFolderAccess.
        /// </summary>
        public static string GetNorreTraDirLocation(PlatformID platformID)
        {
            string destinationDir = string.Empty;

            switch (platformID)
            {
                // Unix and MacOSX share one fixed absolute path. Any platform other than these and
                // Win32NT leaves destinationDir empty.
                case PlatformID.Unix:
                case PlatformID.MacOSX:
                    destinationDir = "/var/lib/Matrox/NorreTra/";
                    break;
                case PlatformID.Win32NT:
                    destinationDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Matrox", "NorreTra");
                    break;
            }

            if (!Directory.Exists(destinationDir))
            {
                Directory.CreateDirectory(destinationDir);
            }

            return destinationDir;
        }

        /// <summary>
        /// A preQA of true always selects the DatabaseQA folder and ignores any databaseName passed
        /// in. Otherwise a null, empty or whitespace name falls back to Database. Permissions are
        /// only granted when the folder is first created.
        /// </summary>
        public static string GetDataBaseDirLocation(PlatformID platformID, bool preQA, string databaseName = null)
        {
            if(preQA)
            {
                databaseName = "DatabaseQA";
            }
            else if (string.IsNullOrWhiteSpace(databaseName))
            {
                databaseName = "Database";
            }

            string dirDest = Path.Combine(NorreTraUtils.GetNorreTraDirLocation(platformID), databaseName);

            if (!Directory.Exists(dirDest))
            {
                Directory.CreateDirectory(dirDest);
                GrantFolderAccess(dirDest);
            }

            return dirDest;
        }

        /// <summary>
        /// On Windows this is the application base directory. On other platforms it is the current
        /// working directory, which can differ from the executable's folder if the process was
        /// started elsewhere.
        /// </summary>
        public static string GetCurrentProcessDirectory()
        {
            string destinationDir;

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                destinationDir = AppDomain.CurrentDomain.BaseDirectory;
            }
            else
            {
                destinationDir = Directory.GetCurrentDirectory();
            }

            return destinationDir;
        }

        /// <summary>
        /// Does nothing on Windows. Elsewhere it starts chmod -R 755 on the folder without waiting
        /// for it to finish. Backslashes and double quotes are escaped so the name stays one quoted
        /// argument, and a null name becomes an empty quoted argument.
        /// </summary>
        public static void GrantFolderAccess(string folderName)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                Process.Start(new ProcessStartInfo { FileName = "/bin/chmod", Arguments = "-R 755 \"" + (folderName ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"" });
            }
        }

        /// <summary>
        /// Same pattern as the other subfolder getters: combine with the root, and create the
        /// folder and grant access only when it is missing.
        /// </summary>
        public static string GetImagesDirLocation(PlatformID platformID)
        {
            string dirDest = Path.Combine(NorreTraUtils.GetNorreTraDirLocation(platformID), "Images");

            if (!Directory.Exists(dirDest))
            {
                Directory.CreateDirectory(dirDest);
                GrantFolderAccess(dirDest);
            }

            return dirDest;
        }

        public static string GetLogsDirLocation(PlatformID platformID)
        {
            string dirDest = Path.Combine(NorreTraUtils.GetNorreTraDirLocation(platformID), "Logs");

            if (!Directory.Exists(dirDest))
            {
                Directory.CreateDirectory(dirDest);
                GrantFolderAccess(dirDest);
            }

            return dirDest;
        }

        public static string GetConfigDirLocation(PlatformID platformID)
        {
            string dirDest = Path.Combine(NorreTraUtils.GetNorreTraDirLocation(platformID), "Config");

            if (!Directory.Exists(dirDest))
            {
                Directory.CreateDirectory(dirDest);
                GrantFolderAccess(dirDest);
            }

            return dirDest;
        }

        public static string GetImagePreviewDirLocation(PlatformID platformID)
        {
            string dirDest = Path.Combine(NorreTraUtils.GetNorreTraDirLocation(platformID), "ImagePreview");

            if (!Directory.Exists(dirDest))
            {
                Directory.CreateDirectory(dirDest);
                GrantFolderAccess(dirDest);
            }

            return dirDest;
        }

        /// <summary>
        /// Only composes the path. Calling GetLogsDirLocation ensures the Logs folder exists, but
        /// log.txt itself is not created here.
        /// </summary>
        public static string GetLogFileLocation(PlatformID platformID)
        {
            string fileDest = Path.Combine(NorreTraUtils.GetLogsDirLocation(platformID), "log.txt");

            return fileDest;
        }

        public static string GetCapabilitiesDataFileLocation(PlatformID platformID)
        {
            string fileDest = Path.Combine(NorreTraUtils.GetNorreTraDirLocation(platformID), "NorreTra_Caps.data");

            return fileDest;
        }

        /// <summary>
        /// Unlike the data files, the capabilities spreadsheet and the help file below are looked
        /// up next to the running process, not under the data root.
        /// </summary>
        public static string GetCapabilitiesExcelFileLocation(PlatformID platformID)
        {
            string fileDest = Path.Combine(NorreTraUtils.GetCurrentProcessDirectory(), "NorreTra Cap.xlsx");

            return fileDest;
        }

        public static string GetSignalFileLocation(PlatformID platformID)
        {
            string fileDest = Path.Combine(NorreTraUtils.GetNorreTraDirLocation(platformID), "Signal");

            return fileDest;
        }

        public static string GetHelpFileLocation(PlatformID platformID)
        {
            string fileDest = Path.Combine(NorreTraUtils.GetCurrentProcessDirectory(), "NetworkAPI.txt");

            return fileDest;
        }

        public static string GetProxyFileLocation(PlatformID platformID)
        {
            string fileDest = Path.Combine(NorreTraUtils.GetNorreTraDirLocation(platformID), "NorreTraProxy.dat");

            return fileDest;
        }

        public static string GetPasswordFileLocation(PlatformID platformID)
        {
            string fileDest = Path.Combine(NorreTraUtils.GetNorreTraDirLocation(platformID), "NorreTraPassword.dat");

            return fileDest;
        }

        /// <summary>
        /// Swaps the red and blue channels and keeps alpha and green. For example, A=255, R=10,
        /// G=20, B=30 becomes A=255, R=30, G=20, B=10.
        /// </summary>
        public static Color ConvertARGBtoABGR(Color colorARGB)
        {
            Color colorABGR = Color.FromArgb(colorARGB.A, colorARGB.B, colorARGB.G, colorARGB.R);

            return colorABGR;
        }

        /// <summary>
        /// Same swap for a packed 32-bit ARGB value. For example, 0xFF0A141E is read as A=255,
        /// R=10, G=20, B=30 and returns a colour with R=30 and B=10.
        /// </summary>
        public static Color ConvertARGBtoABGR(int colorARGB)
        {
            Color fromArgb = Color.FromArgb(colorARGB);
            Color colorABGR = Color.FromArgb(fromArgb.A, fromArgb.B, fromArgb.G, fromArgb.R);

            return colorABGR;
        }

        /// <summary>
        /// NoInlining keeps this method as its own stack frame, so frame 1 is always the direct
        /// caller whose name is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentMethodName()
        {
            StackTrace st = new StackTrace();
            StackFrame sf = st.GetFrame(1);

            return sf.GetMethod().Name;
        }

        /// <summary>
        /// Decides from the runtime platform, not from the platformID argument. Windows always
        /// reports a display as available.
        /// </summary>
        public static NorreTraResult isValidDisplayAvailable(PlatformID platformID, out bool isAvailable)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                isAvailable = true;
                return NorreTraResult.Ok;
            }

            // isAvailable must be assigned before any later return, so it defaults to false for
            // the failure and unsupported-platform paths.
            isAvailable = false;

            if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                int returnCode = -1;
                string standardOutput = string.Empty;
                string standardError = string.Empty;

                try
                {
                    // xdpyinfo exits with code 0 only when it can connect to display :0, so the
                    // exit code alone decides availability. Its output is collected but not
                    // inspected.
                    returnCode = ExecuteProcess("xdpyinfo", "-display :0", ProcessStartType.Wait, out standardOutput, true, out standardError);
                    isAvailable = returnCode == 0;
                    return NorreTraResult.Ok;
                }
                catch
                {
                    Console.WriteLine("Error : isValidDisplayAvailable fails with " + standardError);
                    return NorreTraResult.InternalError;
                }
            }

            // Reached on any platform other than Windows, Unix or MacOSX. In that case isAvailable
            // stays false.
            return NorreTraResult.InvalidParameters;
        }

        /// <summary>
        /// Compares against each installed font family name, ignoring case under the current
        /// culture. Example: "arial" matches a family named "Arial".
        /// </summary>
        public static bool IsFontNameExist(string fontName)
        {
            InstalledFontCollection installedFontCollection = new InstalledFontCollection();

            foreach (var family in installedFontCollection.Families)
            {
                if (family.Name.Equals(fontName, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Runs a program without the shell. In Wait mode it blocks until the process exits,
        /// collects stdout and, when redirectError is set, stderr, then returns the exit code. In
        /// any other mode it returns 0 right after starting the process. If setup or start throws,
        /// it returns 1 and the outputs stay empty.
        /// </summary>
        public static int ExecuteProcess(string processPath, string args, ProcessStartType startType, out string standardOutput, bool redirectError, out string standardError)
        {
            int exitCode = 1;
            StringBuilder outputBuilder = new StringBuilder();
            StringBuilder errorBuilder = new StringBuilder();
            standardOutput = string.Empty;
            standardError = string.Empty;

            // Each handle is set once its stream has been fully read, or at once when that stream
            // is not read. The finally block waits on both, so every path must set them or the
            // call would hang.
            using (AutoResetEvent outputWaitHandle = new AutoResetEvent(false))
            using (AutoResetEvent errorWaitHandle = new AutoResetEvent(false))
            using (Process process = new Process())
            {
                try
                {
                    process.StartInfo.FileName = processPath;
                    process.StartInfo.Arguments = args;
                    process.StartInfo.RedirectStandardOutput = (startType == ProcessStartType.Wait);
                    process.StartInfo.RedirectStandardError = (redirectError && startType == ProcessStartType.Wait);
                    process.StartInfo.UseShellExecute = false;

                    if (startType == ProcessStartType.Wait)
                    {
                        // A null line marks the end of the stream and releases the wait handle. An
                        // empty line also takes this branch, so it releases the handle and is not
                        // recorded.
                        process.OutputDataReceived += (sender, e) => { if (string.IsNullOrEmpty(e.Data)) { outputWaitHandle.Set(); } else { outputBuilder.AppendLine(e.Data); } };
                        if (redirectError)
                        {
                            process.ErrorDataReceived += (sender, e) => { if (string.IsNullOrEmpty(e.Data)) { errorWaitHandle.Set(); } else { errorBuilder.AppendLine(e.Data); } };
                        }
                        else
                        {
                            // stderr is not redirected here, so its handle is released at once and
                            // the final WaitOne cannot block on it.
                            errorWaitHandle.Set();
                        }
                    }

                    process.Start();

                    if (startType == ProcessStartType.Wait)
                    {
                        // Asynchronous reading starts only after Start. The stderr reader is
                        // started only when its handler was attached above.
                        process.BeginOutputReadLine();
                        if (redirectError) { process.BeginErrorReadLine(); }

                        process.WaitForExit();

                        exitCode = process.ExitCode;
                    }
                    else
                    {
                        // In non-Wait mode nothing is read and the process is not awaited, so both
                        // handles are released straight away.
                        outputWaitHandle.Set();
                        errorWaitHandle.Set();
                        exitCode = 0;
                    }
                }
                catch (Exception)
                {
                    // Releases both handles so the finally block does not block after a failed
                    // start. exitCode keeps its initial value of 1.
                    outputWaitHandle.Set();
                    errorWaitHandle.Set();
                }
                finally
                {
                    outputWaitHandle.WaitOne();
                    errorWaitHandle.WaitOne();
                }
            }

            // The builders are copied out only after both handles were signalled, so all received
            // lines are included.
            if(startType == ProcessStartType.Wait)
            {
                standardOutput = outputBuilder.ToString();
                if (redirectError)
                    standardError = errorBuilder.ToString();
            }

            return exitCode;
        }

        // Converts a NULL terminated char array to string
        public static string ConvertCharArrayToString(char[] charArray)
        {
            try
            {
                int iLength = charArray.Length;

                StringBuilder sbValue = new StringBuilder();

                for (int iIndex = 0; iIndex < iLength; iIndex++)
                {
                    if (charArray[iIndex] == 0)
                        break;

                    sbValue.Append(charArray[iIndex]);
                }

                return sbValue.ToString();
            }
            catch (Exception)
            {
                // return null as string if we get an exception
                return null;
            }
        }

        /// <summary>
        /// Renders text into a new bitmap sized to the measured text and returns it to the caller
        /// to dispose. Measurement uses a throwaway 1x1 bitmap, because a Graphics object is needed
        /// before the final size is known.
        /// </summary>
        public static Image DrawText(String text, Font font, Color textColor, Color backColor, int? forceImageWidth = null, OverlayAlignment alignment = OverlayAlignment.MiddleCenter)
        {
            Image img = new Bitmap(1, 1);
            Graphics drawing = Graphics.FromImage(img);
            drawing.PageUnit = GraphicsUnit.Pixel;
            PointF location = new PointF(0f, 0f);

            //Measure the actual size of the text
            SizeF stringSize = new SizeF();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                //Using win32 api or SizeF will return wrong results and cause misalignment of the overlays on rendered videos.
                stringSize = TextRenderer.MeasureText(drawing, text, font, new System.Drawing.Size(int.MaxValue, int.MaxValue), TextFormatFlags.SingleLine | TextFormatFlags.NoPadding);
                // Widens the measured size by 3 pixels on Windows. Because the bitmap width comes
                // from stringSize, this also widens the image unless forceImageWidth is given.
                stringSize.Width += 3; //extra padding is required for win32 api
            }
            else
            {
                stringSize = drawing.MeasureString(text, font);
            }

            //Dispose of the old drawing references
            img.Dispose();
            drawing.Dispose();

            GraphicsPath gp;
            Brush textBrush;

            //Create a new bitmap with given size
            img = new Bitmap(forceImageWidth ?? (int)stringSize.Width, (int)stringSize.Height);
            drawing = Graphics.FromImage(img);

            drawing.Clear(backColor);

            // Only the horizontal part of the alignment matters, because text is always drawn at Y
            // 0. Example: image 200 wide and text 150 wide gives X=25 for the Center cases and
            // X=50 for the Right cases. A forced width smaller than the text makes X negative, so
            // the text is clipped.
            switch (alignment)
            {
                case OverlayAlignment.TopCenter:
                case OverlayAlignment.MiddleCenter:
                case OverlayAlignment.BottomCenter:
                    location.X = (img.Width - stringSize.Width) / 2f;
                    break;
                case OverlayAlignment.TopRight:
                case OverlayAlignment.MiddleRight:
                case OverlayAlignment.BottomRight:
                    location.X = img.Width - stringSize.Width;
                    break;
                default:
                    location.X = 0;
                    break;
            }

            // For windows, we use System.Drawing.Drawing2D graphic path. For linux, it seems that windows API active font name is bugged. So we keep .Net markup funtion
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // On Windows the text is drawn as a filled glyph outline at the computed X,
                // truncated to an integer, with high-quality smoothing.
                gp = new GraphicsPath();
                gp.AddString(text, font.FontFamily, (int)font.Style, font.Size, new Point((int)location.X, 0), StringFormat.GenericTypographic);
                drawing.SmoothingMode = SmoothingMode.HighQuality;
                drawing.FillPath(new SolidBrush(textColor), gp);               
            }
            else
            {             
                // Other platforms draw with DrawString at the unrounded location.
                textBrush = new SolidBrush(textColor);
                drawing.DrawString(text, font, textBrush, location);
                textBrush.Dispose();
            }

            drawing.Save();
            drawing.Dispose();

            return img;
        }

        /// <summary>
        /// Reports true when the text contains any of \ / : * ? " &lt; &gt; |. Null or empty text
        /// counts as valid and returns false.
        /// </summary>
        public static bool ContainsInvalidCharacters(string textToValidate)
        {
            if (!string.IsNullOrEmpty(textToValidate))
            {
                if (textToValidate.Contains("\\") ||
                    textToValidate.Contains("/") ||
                    textToValidate.Contains(":") ||
                    textToValidate.Contains("*") ||
                    textToValidate.Contains("?") ||
                    textToValidate.Contains("\"") ||
                    textToValidate.Contains("<") ||
                    textToValidate.Contains(">") ||
                    textToValidate.Contains("|"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A null or Undefined reference is invalid. A Caption reference is checked for forbidden
        /// characters, and an Index reference must be 0 or more. Any other type passes.
        /// </summary>
        public static bool IsWindowReferenceValid(WindowReference windowReference)
        {
            if (windowReference == null || windowReference.Type == WindowReferenceType.Undefined)
                return false;

            if (windowReference.Type == WindowReferenceType.Caption && ContainsInvalidCharacters(windowReference.Caption))
                return false;

            if (windowReference.Type == WindowReferenceType.Index && windowReference.Index < 0)
                return false;

            return true;
        }

        /// <summary>
        /// True for UNC paths starting with two backslashes or for smb: URLs, ignoring case.
        /// </summary>
        public static bool IsNetworkPath(string path)
        {
            return path.StartsWith("\\\\", StringComparison.InvariantCultureIgnoreCase) || path.StartsWith("smb:", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Any forward or backward slash counts as a path, so "a/b" and "C:\x" both return true.
        /// </summary>
        public static bool IsPath(string path)
        {
            return path.Contains("\\") || path.Contains("/");
        }

        public static bool IsIPAddress(string ipAddressString)
        {
            string[] splitValues = new[] { "^", "([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])\\.", "([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])\\.", "([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])\\.", "([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])", "$" };
            string pattern = string.Join(string.Empty, splitValues);
            return Regex.IsMatch(ipAddressString, pattern);
        }

        /// <summary>
        /// Encrypts the string as UTF-8 text with AES and returns Base64. Null or empty input
        /// returns an empty string. AESManagedDecrypt uses the same key and IV, which is what lets
        /// it reverse this output.
        /// </summary>
        public static string AESManagedEncrypt(string plainText)
        {
            if (plainText == null || plainText.Length <= 0)
                return string.Empty;

            string encrypted = string.Empty;

            using (AesManaged aesAlg = new AesManaged())
            {
                aesAlg.Key = Encoding.ASCII.GetBytes("AES_KEY_PLACEHOLDER_32_CHARS_XXX");
                aesAlg.IV = Encoding.ASCII.GetBytes("IV_PLACEHOLDER16");

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream msEnc = new MemoryStream())
                using (CryptoStream csEnc = new CryptoStream(msEnc, encryptor, CryptoStreamMode.Write))
                {
                    // Disposing the writer closes the CryptoStream, which writes the final padded
                    // block. The MemoryStream is therefore read only after this using block, or
                    // the last block would be missing.
                    using (StreamWriter swEnc = new StreamWriter(csEnc))
                        swEnc.Write(plainText);

                    encrypted = Convert.ToBase64String(msEnc.ToArray());
                }
            }

            return encrypted;
        }

        /// <summary>
        /// Reverses AESManagedEncrypt: decodes Base64, decrypts with the same key and IV, and reads
        /// the text back. Null or empty input returns an empty string. Input that is not valid
        /// Base64, or that decrypts to invalid padding, throws to the caller.
        /// </summary>
        public static string AESManagedDecrypt(string encrypted)
        {
            if (encrypted == null || encrypted.Length <= 0)
                return string.Empty;

            string plainText = null;

            using (AesManaged aesAlg = new AesManaged())
            {
                aesAlg.Key = Encoding.ASCII.GetBytes("AES_KEY_PLACEHOLDER_32_CHARS_XXX");
                aesAlg.IV = Encoding.ASCII.GetBytes("IV_PLACEHOLDER16");

                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream msDec = new MemoryStream(Convert.FromBase64String(encrypted)))
                using (CryptoStream csEnc = new CryptoStream(msDec, decryptor, CryptoStreamMode.Read))
                using (StreamReader srDec = new StreamReader(csEnc))
                    plainText = srDec.ReadToEnd();
            }

            return plainText;
        }

        /// <summary>
        /// Compares only the nine timing fields of oTimings: active size, pixel clock, and
        /// horizontal and vertical porches and sync. Other members of the video parameters are not
        /// considered.
        /// </summary>
        public static bool DoVidParamsMatch(VwVideoParams vidParams, VwVideoParams currentVidParams)
        {
            // We need to match others timing parameter values because changing a transmission parameter on a display where
            // a local ouput is present, will also change the local output on that display. So in orde to not modifiy the local output
            // when it is running and that we have to change something else, we make sure not to change other timing parameters.
            return (vidParams.oTimings.uiHActive == currentVidParams.oTimings.uiHActive &&
                    vidParams.oTimings.uiVActive == currentVidParams.oTimings.uiVActive &&
                    vidParams.oTimings.uiPixelClock_kHz == currentVidParams.oTimings.uiPixelClock_kHz &&
                    vidParams.oTimings.uiHFPorch == currentVidParams.oTimings.uiHFPorch &&
                    vidParams.oTimings.uiHSync == currentVidParams.oTimings.uiHSync &&
                    vidParams.oTimings.uiHBPorch == currentVidParams.oTimings.uiHBPorch &&
                    vidParams.oTimings.uiVFPorch == currentVidParams.oTimings.uiVFPorch &&
                    vidParams.oTimings.uiVSync == currentVidParams.oTimings.uiVSync &&
                    vidParams.oTimings.uiVBPorch == currentVidParams.oTimings.uiVBPorch);
        }

        /// <summary>
        /// Command names come from the enum member names and are compared ignoring case. The levels
        /// nest: a Window item accepts only window commands, a Layout item also accepts window
        /// commands, and a Controller item accepts all three sets.
        /// </summary>
        public static bool IsScheduleCommandValid(string command, ScheduleItemLevel level)
        {
            List<string> WindowCommandTypeValues = Enum.GetNames(typeof(SchedulerWindowCommandType)).ToList();
            List<string> LayoutCommandTypeValues = Enum.GetNames(typeof(SchedulerLayoutCommandType)).ToList();
            List<string> ControllerCommandTypeValues = Enum.GetNames(typeof(SchedulerControllerCommandType)).ToList();

            // The order matters. The layout list is extended with window commands before it is
            // appended to the controller list, which is how the controller list ends up holding
            // all three sets.
            LayoutCommandTypeValues.AddRange(WindowCommandTypeValues);
            ControllerCommandTypeValues.AddRange(LayoutCommandTypeValues);

            // A level not handled here falls through to false.
            switch (level)
            {
                case ScheduleItemLevel.Window:
                    {
                        if (WindowCommandTypeValues.Contains(command, StringComparer.InvariantCultureIgnoreCase))
                            return true;

                        break;
                    }

                case ScheduleItemLevel.Layout:
                    {
                        if (LayoutCommandTypeValues.Contains(command, StringComparer.InvariantCultureIgnoreCase))
                            return true;
                        break;
                    }

                case ScheduleItemLevel.Controller:
                    {
                        if (ControllerCommandTypeValues.Contains(command, StringComparer.InvariantCultureIgnoreCase))
                            return true;
                        break;
                    }
            }

            return false;
        }

        public static string GetLocalIPAddress()
        {
            var addresses = Dns.GetHostAddresses(Dns.GetHostName());
            foreach (var ip in addresses)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    if (ip.ToString() == "127.0.0.1")
                    {
                        return "No IP Available";
                    }
                    return ip.ToString();
                }
            }

            // Reached when the host has no IPv4 address, for example when it resolves only to IPv6
            // addresses.
            return "No IP Available";
        }
        #endregion
    }
}
