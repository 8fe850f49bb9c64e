using System.Collections.Generic;
using log4net;

namespace Matrox
{
    /// <summary>
    /// Plain data holder; properties not given to the constructor stay null or zero, including the
    /// temperature list and both information sets.
    /// </summary>
    public class ProductInformation
    {
        #region <constructors>
        public ProductInformation(string pcbNumber, string subsysID, string serialNumber)
        {
            PcbNumber = pcbNumber;
            SubsysID = subsysID;
            SerialNumber = serialNumber;
        }

        public ProductInformation()
        {
        }
        #endregion

        #region <properties>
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

        public override string ToString()
        {
            // Used for display as the identifier and serial separated by a space.
            return ProductIdentifier + " " + SerialNumber;
        }
        #endregion
    }

    /// <summary>
    /// Only ModelList starts out set, as an empty list, so items can be added without a null check.
    /// </summary>
    public class CustomizableInformation
    {
        public CustomizableInformation()
        {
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
}
