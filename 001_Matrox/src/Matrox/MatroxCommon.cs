/*
 * Loads localized UI strings and objects from satellite resource assemblies, and defines the plain
 * data types and callback delegates shared by the updater. The resource lookups first call
 * GetLocalizedResources, which loads once and caches two ResourceManagers: one over a
 * language-specific DLL found on disk, and one over the executing assembly. Each lookup tries the
 * on-disk manager first and falls back to the embedded one. The name/value pair types compare by
 * content, and the secure variant compares secret values only through unmanaged BSTR copies that
 * are zeroed and freed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Security;

namespace Matrox {
    public class MatroxCommon {
        /// <summary>
        /// Manager over the external language DLL; set together with InternalResources by
        /// GetLocalizedResources and null until then.
        /// </summary>
        public static ResourceManager Resources { get; private set; }
        /// <summary>
        /// Manager over the executing assembly's own resources, used when the external manager has
        /// no usable value.
        /// </summary>
        public static ResourceManager InternalResources { get; private set; }

        /// <summary>
        /// The relative DLL names checked in GetLocalizedResources resolve against the current
        /// directory, so this points that directory at the folder holding the executing assembly.
        /// </summary>
        public static void FixCurrentDirectory() {
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
        }

        /// <summary>
        /// Passing a culture looks the key up for that culture instead of the current UI culture,
        /// in both managers.
        /// </summary>
        public static object GetResourceObject(string resource, System.Globalization.CultureInfo cultureInfo = null) {
            GetLocalizedResources();
            object obj = (cultureInfo == null) ? Resources.GetObject(resource) : Resources.GetObject(resource, cultureInfo);
            if (obj == null)
            {
                obj = (cultureInfo == null) ? InternalResources.GetObject(resource) : InternalResources.GetObject(resource, cultureInfo);
            }
            // Never returns null: a key missing from both managers yields a fresh empty object.
            return obj ?? new object();
        }

        /// <summary>
        /// Always uses the current UI culture; unlike GetResourceObject there is no culture
        /// parameter.
        /// </summary>
        public static string GetResourceString(string resource) {
            GetLocalizedResources();
            string resourceString = string.Empty;
            resourceString = Resources.GetString(resource);
            // A whitespace-only external string is treated as missing, so the embedded text
            // replaces it.
            if (string.IsNullOrWhiteSpace(resourceString))
            {
                resourceString = InternalResources.GetString(resource);
            }
            // A key found in neither manager gives an empty string, so callers can call Replace on
            // the result without a null check.
            return resourceString ?? string.Empty;
        }

        /// <summary>
        /// Runs its body only on the first call, when either manager is still null; later calls
        /// return at once.
        /// </summary>
        public static void GetLocalizedResources() {
            if (Resources != null && InternalResources != null) {
                return;
            }
            // find the appropriate language
            var currentCulture = CultureInfo.InstalledUICulture;
            // For example, an installed German UI gives language code "de" and the name
            // UpdaterResources_de.dll; if that is absent, English and then the unsuffixed DLL are
            // tried in turn.
            String assemblyFileName = ("UpdaterResources_" + currentCulture.TwoLetterISOLanguageName + ".dll");

            if (!File.Exists(assemblyFileName)) {
                assemblyFileName = "UpdaterResources_en.dll";
            }
            if (!File.Exists(assemblyFileName)) {
                assemblyFileName = "UpdaterResources.dll";
            }
            // If none of the three files exists, LoadFrom throws and neither property is set, so
            // the next call searches again.
            var assembly = Assembly.LoadFrom(assemblyFileName);
            // assign resource manager
            Resources = new ResourceManager("Sv2Updater.Properties.Resources", assembly);
            // Both managers use the same base name, so the embedded resources must have the same
            // keys as the external DLL.
            InternalResources = new ResourceManager("Sv2Updater.Properties.Resources", Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Uses the same file search as GetLocalizedResources but builds a new manager on every
        /// call, caches nothing and offers no embedded fallback.
        /// </summary>
        public static ResourceManager GetLocalizedResourcesOld() {
            // find the appropriate language
            var currentCulture = CultureInfo.InstalledUICulture;
            String assemblyFileName = ("UpdaterResources_" + currentCulture.TwoLetterISOLanguageName + ".dll");

            if (!File.Exists(assemblyFileName)) {
                assemblyFileName = "UpdaterResources_en.dll";
            }
            if (!File.Exists(assemblyFileName)) {
                assemblyFileName = "UpdaterResources.dll";
            }
            var assembly = Assembly.LoadFrom(assemblyFileName);
            // return the correct resources object
            return new ResourceManager("Sv2Updater.Properties.Resources", assembly);
        }
    }

    public struct VersionInformation {
        public int CurrentVersion;
        public int MinimumSupportedVersion;
    }

    public class NameValuePair {
        public NameValuePair() { }

        public NameValuePair(string name, string value) {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }

        public override string ToString() {
            return Name + "=" + Value;
        }

        /// <summary>
        /// Compares Name and Value with ordinal string equality, so two pairs with null in the same
        /// fields are equal; any non-pair argument gives false.
        /// </summary>
        public override bool Equals(Object obj) {
            bool result = false;
            if (obj is NameValuePair) {
                NameValuePair that = (NameValuePair)obj;
                result = ((this.Name == that.Name) && (this.Value == that.Value));
            }
            return result;
        }
    }

    public class SecureNameValuePair {
        public SecureNameValuePair() { }

        public SecureNameValuePair(string name, SecureString value) {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public SecureString Value { get; set; }

        /// <summary>
        /// Equal only when the names match and the secret contents match byte for byte; the secrets
        /// are copied into unmanaged memory only for the comparison.
        /// </summary>
        public override Boolean Equals(Object obj) {
            bool result = false;
            if (obj is SecureNameValuePair) {
                SecureNameValuePair that = (SecureNameValuePair)obj;
                if (this.Name == that.Name) {
                    IntPtr a = IntPtr.Zero;
                    IntPtr b = IntPtr.Zero;
                    try {
                        a = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(this.Value);
                        b = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(that.Value);
                        // A BSTR keeps its length in bytes in the four bytes just before the
                        // pointer, so "ab" stored as UTF-16 reports 4 and the loop below compares
                        // 4 bytes.
                        int aLength = System.Runtime.InteropServices.Marshal.ReadInt32(a, -4);
                        int bLength = System.Runtime.InteropServices.Marshal.ReadInt32(b, -4);
                        if (aLength == bLength) {
                            result = true;
                            for (int i = 0; i < aLength; i++) {
                                byte aByte = System.Runtime.InteropServices.Marshal.ReadByte(a, i);
                                byte bByte = System.Runtime.InteropServices.Marshal.ReadByte(b, i);
                                if (aByte != bByte) {
                                    result = false;
                                    break;
                                }
                            }
                        }
                    } catch {
                        result = false;
                    } finally {
                        if (b != IntPtr.Zero) {
                            System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(b);
                        }
                        if (a != IntPtr.Zero) {
                            System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(a);
                        }
                    }
                }
            }
            return result;
        }
    }

    public class ProductInformation {
        /// <summary>
        /// Only these three fields are set here; the other properties keep their defaults (null or
        /// 0) until assigned.
        /// </summary>
        public ProductInformation(string pcbNumber, string subsysID, string serialNumber) {
            PcbNumber = pcbNumber;
            SubsysID = subsysID;
            SerialNumber = serialNumber;
        }

        public ProductInformation() { }

        public string ProductIdentifier { get; set; }

        public string SKU { get; set; }

        public string PcbNumber { get; set; }

        public string SerialNumber { get; set; }

        public string SubsysID { get; set; }

        public int HardwareRevision { get; set; }

        public string Sv2Temperature { get; set; }

        public List<NameValuePair> FpgaTemperatureList { get; set; }

        public CustomizableInformation OriginalProductInformation { get; set; }

        public CustomizableInformation OemProductInformation { get; set; }

        public override string ToString() {
            return ProductIdentifier + " " + SerialNumber;
        }
    }

    public class CustomizableInformation {
        /// <summary>
        /// ModelList starts as an empty list so callers can add to it right away.
        /// </summary>
        public CustomizableInformation() {
            ModelList = new List<string>();
        }
        public string UpnpIdentifier { get; set; }

        public string Manufacturer { get; set; }

        public string ManufacturerUrl { get; set; }

        public List<string> ModelList { get; set; }

        public string ModelUrl { get; set; }

        public string EthernetPortPriority { get; set; }

        public string PowerSetting { get; set; }

        public string RecordingSupported { get; set; }

        public string TelnetSupported { get; set; }

        public string DefaultIPv { get; set; }

        public string ControlSystem1 { get; set; }

        public string ControlSystem2 { get; set; }
    }

    public delegate void LogDelegate(string message);
    public delegate void UpdateDelegate(int percentComplete, string message);
}
