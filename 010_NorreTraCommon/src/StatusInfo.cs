/*
 * Gathers the controller's status and exposes it as a data contract. The constructor fills
 * placeholder defaults, then Initialize overwrites the appliance name, user description and
 * location from an XML file, samples total CPU usage and reads the package version from a text
 * file beside the executable. SetControllerInfoFields writes the two user-editable entries back to
 * that XML file but leaves this object's properties unchanged, so Initialize has to run again to
 * show the new text. OnDeserializing supplies empty strings for two optional strings that a
 * configuration may lack.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Linq;
using System.Xml.XPath;
using NorreTra.Common.Logging;

namespace NorreTra.Common
{
    /// <summary>
    /// Contains the status of the controller and the version
    /// </summary>
    [System.Serializable]
    [DataContract]
    public class StatusInfo
    {
        public enum StartState
        {
            Undefined,
            NotStarted,
            Started,
            Stopped,
            Ready,
        }

        /// <summary>
        /// The path is relative, so the XML file is looked up in the current working directory,
        /// which need not be the directory holding the executable.
        /// </summary>
        private readonly string ControllerInfoPath;

        public StatusInfo()
        {
            ControllerInfoPath = "./ControllerInfo.xml";
            Appliance = "N/A";
            UserDescription = string.Empty;
            Location = string.Empty;
            CurrentLayout = string.Empty;
            CPUUsage = 0;
            APILevel = 10;
            // The time is taken once at construction, formatted day/month/year with a one- or
            // two-digit hour, and is never refreshed.
            SystemTime = DateTime.Now.ToString("dd/MM/yyyy H:mm", CultureInfo.InvariantCulture);
            NoBackground = false;
            StaticCapture = false;
            NoWindowsFrame = false;
            AlwaysOnTop = false;
            ShowID = false;
            NoLayout = false;
            // PackageVersion stays empty when Initialize finds no version line or cannot read the
            // file.
            PackageVersion = "";
        }


        /// <summary>
        /// Returns InternalError at the first failure; properties assigned before that point keep
        /// their new values, so a failed call can leave a partly updated object.
        /// </summary>
        public NorreTraResult Initialize()
        {

            try
            {
                //Appliance infos
                XElement doc = XElement.Load(ControllerInfoPath);
                if (doc == null)
                    return NorreTraResult.InternalError;

                // XElement.Load returns the root element, so this path expects a ControllerInfo
                // element directly under the root with ModelDescription inside it.
                XElement element = doc.XPathSelectElement("./ControllerInfo/ModelDescription");
                if (element == null)
                    return NorreTraResult.InternalError;
                Appliance = element.Value;


                //User description
                element = doc.XPathSelectElement("./ControllerInfo/UserDescription");
                if (element == null)
                    return NorreTraResult.InternalError;
                UserDescription = element.Value;

                //Location
                element = doc.XPathSelectElement("./ControllerInfo/Location");
                if (element == null)
                    return NorreTraResult.InternalError;
                Location = element.Value;

                //CPU Usage
                PerformanceCounter cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                // A processor-time counter reports a rate between two samples, so the first
                // NextValue gives no useful figure; the 100 ms pause gives the second read an
                // interval to measure.
                CPUUsage = (int) cpuCounter.NextValue();
                System.Threading.Thread.Sleep(100);
                // The cast drops the fraction, so 37.8 percent is stored as 37.
                CPUUsage = (int) cpuCounter.NextValue();
                cpuCounter.Dispose();

                // package version
                string versionFilePath =
                    Path.Combine(NorreTraUtils.GetCurrentProcessDirectory(),
                                 @"versions.txt");
                // This inner try keeps a missing or unreadable versions.txt from failing
                // Initialize: the error is logged and the method still returns Ok.
                try
                {
                    using (var streamReader = File.OpenText(versionFilePath))
                    {

                        const string packageVersionPrefix = "MURA=";
                        string line;
                        // Only the first line starting with the prefix counts; a line "MURA=abc"
                        // sets PackageVersion to "abc" and later matching lines are ignored.
                        while ((line = streamReader.ReadLine()) != null)
                        {
                            if (line.StartsWith(packageVersionPrefix))
                            {
                                PackageVersion = line.Substring(packageVersionPrefix.Length);
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Open, Read, or Parse failed
                    this.Log().Error(() => string.Format("Failed to parse versions.txt with following error: {0}", ex.Message));
                }
            }
            catch
            {
                // Any exception outside the inner block, such as a missing or malformed XML file
                // or an unavailable counter, is reported only as InternalError.
                return NorreTraResult.InternalError;
            }

            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Only UserDescription and Location are accepted; any other field returns
        /// InvalidParameters without touching the file.
        /// </summary>
        public NorreTraResult SetControllerInfoFields(ControllerInfoField field, string value)
        {
            try
            {
                if (field != ControllerInfoField.UserDescription &&
                    field != ControllerInfoField.Location)
                {
                    return NorreTraResult.InvalidParameters;
                }

                XElement doc = XElement.Load(ControllerInfoPath);
                // The enum member's name is used as the element name, so renaming either the
                // member or the XML element breaks the lookup.
                XElement element = doc.XPathSelectElement("./ControllerInfo/" + field.ToString());
                // If the element is missing, element is null and the resulting exception is caught
                // below and turned into InternalError.
                element.Value = value;
                // The whole document is rewritten to the same relative path.
                doc.Save(ControllerInfoPath);
            }
            catch
            {
                return NorreTraResult.InternalError;
            }

            return NorreTraResult.Ok;
        }

        /// <summary>
        /// Appliance name
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Appliance
        {
            get;
            set;
        }

        /// <summary>
        /// Appliance user description
        /// </summary>
        [DataMember(IsRequired = true)]
        public string UserDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Appliance location description
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Location
        {
            get;
            set;
        }

        /// <summary>
        /// Current layout name
        /// </summary>
        [DataMember(IsRequired = true)]
        public string CurrentLayout
        {
            get;
            set;
        }


        /// <summary>
        /// Is the appliance started?
        /// </summary>
        [DataMember(IsRequired = true)]
        public StartState ApplianceState
        {
            get;
            set;
        }

        /// <summary>
        /// Current CPU usage
        /// </summary>
        [DataMember(IsRequired = true)]
        public int CPUUsage
        {
            get;
            set;
        }

        /// <summary>
        /// Current API Level
        /// </summary>
        [DataMember(IsRequired = true)]
        public int APILevel
        {
            get;
            set;
        }

        /// <summary>
        /// Is the scheduler running?
        /// </summary>
        [DataMember(IsRequired = true)]
        public StartState SchedulerState
        {
            get;
            set;
        }

        /// <summary>
        /// Obsolete, do not use
        /// </summary>
        [DataMember(IsRequired = true)]
        public string SystemTime
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public bool NoBackground
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public bool StaticCapture
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public bool NoWindowsFrame
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public bool AlwaysOnTop
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public bool ShowID
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public bool NoLayout
        {
            get;
            set;
        }

        [DataMember(IsRequired = false)]
        public string PackageVersion
        {
            get;
            set;
        }

        /// <summary>
        /// The configuration file does not include this parameter but it is mandatory for the API.
        /// This code sets its value to empty string by default at deserialize time.
        /// </summary>
        /// <param name="fieldName">name of the field to default</param>
        /// <param name="value">value of the field deserialized</param>
        /// <returns>the object to set the field to</returns>
        public object OnDeserializing(string fieldName, object value)
        {
            // Field names are compared without regard to case; a value present in the data is
            // returned unchanged.
            if (fieldName.Equals("backgroundAudioTrackName", StringComparison.InvariantCultureIgnoreCase )
                && value == null)
            {
                BackgroundAudioTrackName = string.Empty;
                return BackgroundAudioTrackName;
            }
            // An older configuration without PackageVersion gets an empty string here rather than
            // null.
            if (fieldName.Equals("PackageVersion", StringComparison.InvariantCultureIgnoreCase)
                && value == null)
            {
                PackageVersion = string.Empty;
                return PackageVersion;
            }

            // Every other field, and any non-null value, passes through as read.
            return value;
        }

        [DataMember(IsRequired = false)]
        public string BackgroundAudioTrackName
        {
            get;
            set;
        }

    }
}
