/*
 * Sends branding and power settings to a device's HTTPS JSON API with Basic authentication, and
 * hands out Ethernet MAC addresses from a counter kept in mac.txt. SetBranding assigns one or two
 * addresses, logs each to devices.csv, writes the next free address back to mac.txt, and then
 * posts the branding string. SetPower brackets its settings post between two reboots. All HTTP
 * traffic goes through WebServicePost, which turns any failure into an empty response.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Matrox;

namespace Sv2Updater {
    public class BrandingExtension {
        private const string MacAddressFile = "mac.txt";
        private const string ColonSpace = ": ";
        /// <summary>
        /// Shared by all calls in the process so that reading, incrementing and rewriting mac.txt
        /// happens for one device at a time and no address is given out twice.
        /// </summary>
        private static ReaderWriterLockSlim macAddressAssignmentLocker = new ReaderWriterLockSlim();

        private BrandingExtension() { }

        public static void SetBranding(string address, string serialNumber, string manufacturer, string manufacturerUrl, string modelDescription, string modelUrl, string upnpIdentifier, string ethernetPortPriority, string recordingSupported, string telnetSupported, string defaultIPv, string controlSystem1, string controlSystem2, string userName, string password, System.Resources.ResourceManager resources, Func<int, string, int> updateDelegate) {
            // A blank manufacturer skips MAC assignment and makes the posted body empty.
            var isWifiDevice = string.IsNullOrWhiteSpace(manufacturer);

            string ethernetMacAssignment = string.Empty;
            bool hasStoredMacAddress = false;
            if (File.Exists(MacAddressFile)) {
                FileStream macFileStream = new FileStream(MacAddressFile, FileMode.Open, FileAccess.Read);
                TextReader reader = new StreamReader(macFileStream, Encoding.UTF8, true, 128);
                // The stored address counts only if the first line splits into exactly six
                // colon-separated octets.
                hasStoredMacAddress = reader.ReadLine().Split(':').Length == 6;
                reader.Close();
                macFileStream.Close();
            }

            if (hasStoredMacAddress && !isWifiDevice) {
                var wantsLan2 = !string.IsNullOrWhiteSpace(ethernetPortPriority);

                macAddressAssignmentLocker.EnterWriteLock();
                FileStream fileStream = new FileStream(MacAddressFile, FileMode.Open, FileAccess.Read);
                TextReader reader = new StreamReader(fileStream, Encoding.UTF8);
                string macAddress = reader.ReadLine();
                reader.Close();
                fileStream.Close();
                StreamWriter devicesWriter = File.AppendText("devices.csv");
                devicesWriter.WriteLine(serialNumber + ",LAN1," + macAddress);

                macAddress = macAddress.Replace(':', '-');
                string[] tokens = macAddress.Split('-');
                // The last three octets form one 24-bit counter; for example, 00:11:22:AA:BB:FF
                // gives 0xAABBFF, and the first three octets are carried over unchanged.
                int storedMacNumber = (int.Parse(tokens[3], System.Globalization.NumberStyles.HexNumber) << 16) + (int.Parse(tokens[4], System.Globalization.NumberStyles.HexNumber) << 8) + (int.Parse(tokens[5], System.Globalization.NumberStyles.HexNumber));

                // LAN1 gets the stored address as is; the device payload uses hyphens, while
                // devices.csv and the progress messages use colons.
                ethernetMacAssignment = ",MAC1:" + macAddress;
                // -1 is passed in the percent slot, so the callback receives only a message with
                // no progress value.
                updateDelegate.Invoke(-1, serialNumber + ColonSpace + Matrox.MatroxCommon.GetResourceString("MacAddressChanged").Replace("%lan%", "LAN1").Replace("%address%", macAddress.Replace('-', ':')));
                ++storedMacNumber;
                // Continuing the example, 0xAABBFF + 1 = 0xAABC00 becomes AA-BC-00. At FF-FF-FF
                // the masks drop the carry and the suffix wraps to 00-00-00.
                macAddress = tokens[0] + "-" + tokens[1] + "-" + tokens[2] + "-" + ((storedMacNumber & 0xFF0000) >> 16).ToString("X2") + "-" + ((storedMacNumber & 0x00FF00) >> 8).ToString("X2") + "-" + (storedMacNumber & 0x0000FF).ToString("X2");

                // LAN2 exists
                if (wantsLan2) {
                    ethernetMacAssignment += ",MAC2:" + macAddress;
                    updateDelegate.Invoke(-1, serialNumber + ColonSpace + Matrox.MatroxCommon.GetResourceString("MacAddressChanged").Replace("%lan%", "LAN2").Replace("%address%", macAddress.Replace('-', ':')));
                    devicesWriter.WriteLine(serialNumber + ",LAN2," + macAddress.Replace('-', ':'));
                    ++storedMacNumber;
                    macAddress = tokens[0] + "-" + tokens[1] + "-" + tokens[2] + "-" + ((storedMacNumber & 0xFF0000) >> 16).ToString("X2") + "-" + ((storedMacNumber & 0x00FF00) >> 8).ToString("X2") + "-" + (storedMacNumber & 0x0000FF).ToString("X2");
                }

                macAddress = macAddress.Replace('-', ':');

                devicesWriter.Close();
                // mac.txt receives the first unused address, so the next device continues from
                // there; the write happens while the lock is still held.
                FileStream macFileStream = new FileStream(MacAddressFile, FileMode.Open, FileAccess.Write);
                TextWriter macFileWriter = new StreamWriter(macFileStream, Encoding.UTF8);
                macFileWriter.WriteLine(macAddress);
                macFileWriter.Close();
                macFileStream.Close();

                macAddressAssignmentLocker.ExitWriteLock();
            }

            // Info2FileContents is a single comma-separated KEY:value string. Blank optional
            // fields are left out, CONTROL2 appears only when CONTROL1 does, and MAC entries come
            // last.
            var jsonMessage = isWifiDevice ? String.Empty : "{\"Info2FileContents\":\"UPnPDevicePrefix:" + upnpIdentifier + ",MANUFACTURER:" + manufacturer + ",MANUFACTURERURL:" + manufacturerUrl + ",PRODUCTNAME:" + modelDescription + (string.IsNullOrWhiteSpace(recordingSupported) ? string.Empty : ",RECORDINGSUPPORTED:" + recordingSupported) + (string.IsNullOrWhiteSpace(telnetSupported) ? string.Empty : ",TELNETSUPPORTED:" + telnetSupported) + (string.IsNullOrWhiteSpace(defaultIPv) ? string.Empty : ",DEFAULTIPV:" + defaultIPv) + (string.IsNullOrWhiteSpace(controlSystem1) ? string.Empty : ",CONTROL1:" + controlSystem1 + (string.IsNullOrWhiteSpace(controlSystem2) ? string.Empty : ",CONTROL2:" + controlSystem2)) + ",MODELURL:" + modelUrl + ethernetMacAssignment + "\"}";

            WebServicePost("https://" + address + "/api/updater/oem", jsonMessage, userName, password);
        }

        /// <summary>
        /// Settings are applied in maintenance mode: reboot into it, wait 20 seconds, post the
        /// settings, reboot normally and wait again.
        /// </summary>
        public static void SetPower(string address, string userName, string password, bool enableWOL, bool enablePowerButton, int autoStart) {
            Reboot(address, userName, password, true);
            Thread.Sleep(20 * 1000);
            var jsonMessage = "{\"WakeOnLan\":" + (enableWOL ? "true" : "false") + ",\"PowerDownButton\":" + (enablePowerButton ? "true" : "false") + ",\"PowerOnBehavior\":" + autoStart + "}";
            string response = string.Empty;
            // Retries once a second with no limit; because failed posts return an empty string, an
            // unreachable device keeps this loop running.
            while (!response.Contains("Success")) {
                response = WebServicePost("https://" + address + "/api/shared/power", jsonMessage, userName, password);
                if (!response.Contains("Success")) {
                    Thread.Sleep(1000);
                }
            }
            Reboot(address, userName, password, false);
            Thread.Sleep(20 * 1000);
        }

        public static void Reboot(string address, string userName, string password, bool rebootIntoMaintenance) {
            // The bool is concatenated as text, so true sends {"RebootIntoMaintenance":"True"}, a
            // quoted string rather than a JSON boolean.
            WebServicePost("https://" + address + "/api/updater/reboot", "{\"RebootIntoMaintenance\":\"" + rebootIntoMaintenance + "\"}", userName, password);
        }

        /// <summary>
        /// Returns the response body, or an empty string for an empty uri or any exception,
        /// including the WebException that GetResponse throws for an error status code.
        /// </summary>
        private static string WebServicePost(string uri, string message, string userName, string password) {
            string result = string.Empty;
            if (!string.IsNullOrEmpty(uri)) {
                try {
                    HttpWebRequest hwrWebRequest = (HttpWebRequest)HttpWebRequest.Create(uri);
                    // A null proxy sends the request straight to the device without going through
                    // any system proxy.
                    hwrWebRequest.Proxy = null;
                    hwrWebRequest.Accept = "application/json";
                    hwrWebRequest.ContentType = "application/json";
                    hwrWebRequest.Method = "POST";
                    // Basic authentication header: Base64 of "userName:password" encoded as ASCII.
                    string credentials = Convert.ToBase64String(ASCIIEncoding.ASCII.GetBytes(userName + ":" + password));
                    hwrWebRequest.Headers[HttpRequestHeader.Authorization] = String.Format("Basic {0}", credentials);
                    hwrWebRequest.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(delegate (Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) { return true; });
                    // The body is encoded as ASCII, so any non-ASCII character in the branding
                    // values is sent as '?'; ContentLength must be set before the request stream
                    // is opened.
                    byte[] bSendMessage = new ASCIIEncoding().GetBytes(message);
                    hwrWebRequest.ContentLength = bSendMessage.Length;
                    using (Stream stream = hwrWebRequest.GetRequestStream()) {
                        stream.Write(bSendMessage, 0, bSendMessage.Length);
                        stream.Close();
                    }
                    using (WebResponse hwpWebResponse = hwrWebRequest.GetResponse()) {
                        if (hwpWebResponse != null) {
                            using (var responseReader = new StreamReader(hwpWebResponse.GetResponseStream())) {
                                result = responseReader.ReadToEnd();
                                responseReader.Close();
                            }
                            hwpWebResponse.Close();
                        }
                    }
                    hwrWebRequest.Abort();
                } catch (Exception) { }
            }
            return result;
        }
    }
}
