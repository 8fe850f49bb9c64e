/*
 * Keeps HTTPS settings (a port and a network adapter name) in the local machine registry and uses
 * them to manage the HTTPS listener. The four registry methods all open the same subkey in the
 * 32-bit view, so values written here are the ones read back here. Reads fall back to a built-in
 * port or an empty adapter name when the key or value is absent, and writes fail instead of
 * creating the key. The certificate bind and unbind methods check that the port is all digits
 * before building netsh argument strings, and they judge success by netsh's standard output. The
 * remaining helpers stop the running listener process and resolve an adapter name to the IPv4
 * address that RunHost puts in its listener prefix.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Win32;
using System.Xml.Linq;
using System.Diagnostics;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace NorreTraHttpsConfiguration
{
    public static class HttpsNorreTraHelper
    {
        /// <summary>
        /// Subkey under HKEY_LOCAL_MACHINE shared by every registry method below; the two value
        /// names that follow are the only values stored in it.
        /// </summary>
        private static string registryNorreTraValuePath = "SOFTWARE\\Matrox\\NetworkAPI";
        private static string registryPortValueName = "HttpsPort";
        private static string registryHttpsAdapterValueName = "HttpsAdapter";

        /// <summary>
        /// Read https port value from registry
        /// </summary>
        /// <returns>Https port as a string</returns>
        public static string GetPortFromRegistry()
        {
            // Returned unchanged when either the subkey or the value is missing; a stored value of
            // any registry type is turned into a string by ToString.
            string httpsPort = "46272";

            // Registry32 selects the 32-bit view, so on 64-bit Windows reads and writes land in
            // the same redirected location regardless of process bitness.
            RegistryKey rk32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            RegistryKey rk32sub = rk32.OpenSubKey(registryNorreTraValuePath);

            if (rk32sub != null)
            {
                Object value = rk32sub.GetValue(registryPortValueName);
                if (value != null)
                {
                    httpsPort = value.ToString();
                }
            }

            return httpsPort;
        }

        /// <summary>
        /// Read https adapter name from registry.
        /// </summary>
        /// <returns>Https adapter name as a string</returns>
        public static string GetHttpsAdapterNameFromRegistry()
        {
            RegistryKey rk32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            RegistryKey rk32sub = rk32.OpenSubKey(registryNorreTraValuePath);

            if (rk32sub != null)
            {
                Object value = rk32sub.GetValue(registryHttpsAdapterValueName);
                if (value != null)
                {
                    return value.ToString();
                }
            }

            // An empty name means no adapter was chosen; RunHost then uses "*" and never calls
            // GetIPAddressFromAdapterName.
            return "";
        }

        /// <summary>
        /// Write https port value to registry
        /// </summary>
        public static bool WritePortToRegistry(string httpsPort)
        {
            RegistryKey rk32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            // Opened writable; the subkey is never created, so a missing key makes the method
            // return false without writing.
            RegistryKey rk32sub = rk32.OpenSubKey(registryNorreTraValuePath, true);

            if (rk32sub != null)
            {
                rk32sub.SetValue(registryPortValueName, httpsPort);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Write https adapter name to registry.
        /// </summary>
        /// <param name="httpsAdapterName">Https adapter name</param>
        public static bool WriteHttpsAdapterNameToRegistry(string httpsAdapterName)
        {
            RegistryKey rk32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            RegistryKey rk32sub = rk32.OpenSubKey(registryNorreTraValuePath, true);

            if (rk32sub != null)
            {
                rk32sub.SetValue(registryHttpsAdapterValueName, httpsAdapterName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Delete https values from registry
        /// </summary>
        /// <returns></returns>
        public static bool DeleteHttpsValuesFromRegistry()
        {
            RegistryKey rk32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            RegistryKey rk32sub = rk32.OpenSubKey(registryNorreTraValuePath, true);

            if (rk32sub != null)
            {
                // Errors from either deletion, such as a value that does not exist, are ignored,
                // and the method still returns true once the key has opened.
                try
                {
                    rk32sub.DeleteValue(registryPortValueName);
                    rk32sub.DeleteValue(registryHttpsAdapterValueName);
                }
                catch
                {
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Bind application certificate with https port
        /// </summary>
        /// <param name="httpsPort">Https port</param>
        public static bool BindCertificateToPort(string httpsPort)
        {
            // Rejects empty or non-digit input before it reaches the netsh argument string, so
            // "8443" passes while "" or "8443 x" returns false.
            if (!IsValidPort(httpsPort))
            {
                return false;
            }

            string defaultHash = "7c6ca534d40ebc4cfe6a573f1ce606cdd82bbd9a";
            string hash = defaultHash;
            string certificateFile = "SSL_Certificate.xml";
            // The relative path is resolved against the current working directory, and the text of
            // the file's first child node is taken as the certificate hash.
            if (File.Exists(certificateFile))
            {
                XElement certificateData = XElement.Load(certificateFile);
                hash = ((XElement)certificateData.FirstNode).Value;
            }

            // The hash must be non-empty hex, in either letter case, or the built-in hash is used
            // instead; "ab12" is kept, "zz" is replaced.
            if (string.IsNullOrEmpty(hash) || !hash.All(Uri.IsHexDigit))
            {
                hash = defaultHash;
            }

            string netshCommand = "http add sslcert ipport=0.0.0.0:" + httpsPort + " certhash=" + hash + " appid={df8c8073-5a4b-4810-b469-5975a9c95230}";
            // If netsh does not report success, the binding is retried once with the built-in
            // hash, provided the port value stored in the registry is all digits.
            if (!RunNetshCommand(netshCommand))
            {
                // Try to use default certificate
                string registryPort = GetPortFromRegistry();
                if (!IsValidPort(registryPort))
                {
                    return false;
                }

                netshCommand = "http add sslcert ipport=0.0.0.0:" + httpsPort + " certhash=" + defaultHash + " appid={df8c8073-5a4b-4810-b469-5975a9c95230}";
                return RunNetshCommand(netshCommand);
            }

            return true;
        }

        /// <summary>
        /// Unbind application certificate from the port used
        /// </summary>
        public static void UnBindCertificateFromPort()
        {
            // The port comes from the registry instead of a parameter, so the stored value must
            // still match the bound port when this runs.
            string port = GetPortFromRegistry();
            if (!IsValidPort(port))
            {
                return;
            }

            string netshCommand = "http delete sslcert ipport=0.0.0.0:" + port;
            RunNetshCommand(netshCommand);
        }

        /// <summary>
        /// Check that a port value only holds digits
        /// </summary>
        /// <param name="port">Port value</param>
        /// <returns>True if the port value is made of digits only</returns>
        private static bool IsValidPort(string port)
        {
            // char.IsDigit takes each character on its own, so "443" is valid while "-1" and "
            // 443" are not.
            return !string.IsNullOrEmpty(port) && port.All(char.IsDigit);
        }

        /// <summary>
        /// Method used to run netsh tool
        /// </summary>
        /// <param name="netshCommand">Netsh command to run</param>
        /// <returns>True if command executed successfully</returns>
        private static bool RunNetshCommand(string netshCommand)
        {
            // Shell execution must be off for output redirection to work; netsh runs from the
            // system directory with no visible window.
            var psi = new ProcessStartInfo()
            {
                WorkingDirectory = Path.GetPathRoot(Environment.SystemDirectory),
                FileName = Path.Combine(Environment.SystemDirectory, "netsh.exe"),
                Arguments = netshCommand,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            var process = Process.Start(psi);
            process.WaitForExit();
            string output = process.StandardOutput.ReadToEnd();
            // The exit code is not read; success means only that standard output contains this
            // phrase.
            return output.Contains("SSL Certificate successfully");
        }

        public static string StopHttpsListener()
        {
            // Processes are matched by name only. The first match is killed and its executable
            // path returned, and an empty string means none was running.
            Process[] processes = Process.GetProcessesByName("NorreTraHttpsListener");
            foreach (Process process in processes)
            {
                // The path is read before Kill, while the process's main module can still be
                // queried.
                string executablePath = process.MainModule.FileName.ToString();
                process.Kill();
                process.WaitForExit();
                process.Dispose(); // Release resources used by process

                return executablePath;
            }

            return "";
        }

        /// <summary>
        /// Get the ip of the selected adapter
        /// </summary>
        /// <param name="adapterName">The selected adapter name</param>
        /// <returns></returns>
        public static string GetIPAddressFromAdapterName(string adapterName)
        {
            // Check if an ip address is bound to the selected adapter
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only Ethernet interfaces whose Name matches exactly are checked, and the first
                // IPv4 unicast address found wins.
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet &&
                    networkInterface.Name == adapterName)
                {
                    foreach (UnicastIPAddressInformation ip in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            return ip.Address.ToString();
                        }
                    }
                }
            }

            // "*" is the wildcard host in the listener prefix, so an unknown adapter or one
            // without IPv4 makes the listener bind on all addresses.
            return "*";
        }
    }
}
