/*
 * Holds the process-wide proxy settings as a lazily created singleton persisted to a JSON file
 * with ServiceStack.Text. On first access Instance builds a default object, then either loads the
 * file, which replaces that object, or writes the defaults to create the file. SaveProxyToDisk and
 * GetProxyInfosFromDisk always work on the static instance, not on the object they are called on.
 * Failures are logged at debug level and returned as InternalError instead of being thrown.
 */
namespace NorreTra.Common
{
    using ServiceStack.Text;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using Logging;

    [Serializable]
    [DataContract]
    public sealed class ProxyInfo
    {
        #region Members

        // Singleton
        private static ProxyInfo instance;

        #endregion

        #region Constructors

        /// <summary>
        /// Defaults are ProxyType.None and null for every string; Clear restores the same values.
        /// </summary>
        private ProxyInfo()
        {
            // Initialize empty variable here. If you add new field, please add a new initializer in here.
            ProxyType = ProxyType.None;
            ConfigFilePath = null;
            ProxyServer = null;
            Username = null;
            EncryptedPassword = null;
            ProxyByPass = null;
        }

        #endregion

        #region Properties

        // Singleton access
        public static ProxyInfo Instance
        {
            get
            {
                if (instance == null)
                {
                    // instance is assigned before the disk call because both disk methods read or
                    // write the static field; a successful load then replaces this default object.
                    instance = new ProxyInfo();
                    
                    string filePath = NorreTraUtils.GetProxyFileLocation(Environment.OSVersion.Platform);
                    if (File.Exists(filePath))
                    {
                        // The result is ignored, so on a failed read Instance returns the default
                        // settings.
                        instance.GetProxyInfosFromDisk();
                    }
                    else
                    {
                        // Writes the defaults so that the file exists on the next start.
                        instance.SaveProxyToDisk();
                    }
                }

                return instance;
            }
        }

        [DataMember(IsRequired = true)]
        public ProxyType ProxyType { get; set; }

        [DataMember(IsRequired = true)]
        public string ConfigFilePath { get; set; }

        [DataMember(IsRequired = true)]
        public string ProxyServer { get; set; }

        [DataMember(IsRequired = true)]
        public string Username { get; set; }

        /// <summary>
        /// Stored and serialized exactly as assigned; nothing in this class encrypts or decrypts
        /// it.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string EncryptedPassword { get; set; }

        [DataMember(IsRequired = true)]
        public string ProxyByPass { get; set; }

        // Description  : Revert proxy settings to default ones
        // Revision     : 3.1.0.1
        public void Clear()
        {
            // Resets memory only; the file keeps the old settings until SaveProxyToDisk runs.
            ProxyType = ProxyType.None;
            ConfigFilePath = null;
            ProxyServer = null;
            Username = null;
            EncryptedPassword = null;
            ProxyByPass = null;
        }

        // Dummy function
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Dummy Function")]
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // Writes only two attributes, a fixed Version of "0" and the ProxyType name, and no
            // other setting.
            writer.WriteAttributeString("Version", "0");
            writer.WriteAttributeString("Type", ProxyType.ToString());
        }
        #endregion

        #region Interface

        public NorreTraResult SaveProxyToDisk()
        {
            try
            {
                // Serialize to JSON obj
                string jsonObjString = JsonSerializer.SerializeToString<ProxyInfo>(instance);
                // Save to json file
                string outputFile = NorreTraUtils.GetProxyFileLocation(Environment.OSVersion.Platform);
                // Overwrites any existing file with the serialized static instance.
                File.WriteAllText(outputFile, jsonObjString, Encoding.UTF8);
            }
            catch (Exception e)
            {
                // Only the stack trace is logged, not the exception message.
                this.Log().Debug(String.Format("{0} - {1} : {2}", NorreTraUtils.GetCurrentMethodName(), "Application crashed. Call stack", e.StackTrace));
                return NorreTraResult.InternalError;
            }

            return NorreTraResult.Ok;
        }

        public NorreTraResult GetProxyInfosFromDisk()
        {
            try
            {
                // Load JSON file
                string filePath = NorreTraUtils.GetProxyFileLocation(Environment.OSVersion.Platform);
                // On any exception from here on, instance keeps its previous object and
                // InternalError is returned.
                string jsonString = File.ReadAllText(filePath);
                
                // Deserialize file
                instance = JsonSerializer.DeserializeFromString<ProxyInfo>(jsonString);
            }
            catch (Exception e)
            {
                this.Log().Debug(String.Format("{0} - {1} : {2}", NorreTraUtils.GetCurrentMethodName(), "Application crashed. Call stack", e.StackTrace));
                return NorreTraResult.InternalError;
            }

            return NorreTraResult.Ok;
        }
        #endregion
    }
}
