// Stands in for Microsoft.Deployment.Compression.Cab.CabInfo (WiX DTF). The served WiX package unpacks
// cabinets through the Windows cabinet.dll, which Mono lacks; this replacement hands the cabinet to
// cabextract (Debian package "cabextract"). Only the members Sv2Updater calls.
using System;
using System.Diagnostics;
using System.IO;

namespace Microsoft.Deployment.Compression.Cab
{
    public class CabInfo
    {
        public CabInfo(string path)
        {
            FullName = Path.GetFullPath(path);
        }

        public string FullName { get; private set; }

        /// <summary>
        /// Extracts every file of the cabinet into destDirectory.
        /// </summary>
        public void Unpack(string destDirectory)
        {
            if (!File.Exists(FullName))
            {
                throw new FileNotFoundException("Cabinet not found", FullName);
            }

            ProcessStartInfo startInfo = new ProcessStartInfo("cabextract", "-q -d \"" + destDirectory + "\" \"" + FullName + "\"");
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardError = true;
            using (Process process = Process.Start(startInfo))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new IOException("cabextract failed on " + FullName + ": " + error);
                }
            }
        }
    }
}
