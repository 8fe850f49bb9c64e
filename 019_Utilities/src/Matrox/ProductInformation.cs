/*
 * Plain data holders that describe one product unit. ProductInformation carries identifiers,
 * serial number, hardware revision and temperature readings. It also carries two
 * CustomizableInformation sets, one labelled original and one OEM, each listing manufacturer,
 * model and feature settings as strings. Nothing here validates or derives values; callers fill
 * the properties.
 */
using System.Collections.Generic;

namespace Matrox
{
    public class ProductInformation
    {
        //Methods
        public ProductInformation(string pcbNumber, string subsysID, string serialNumber)
        {
            // Only the PCB number, subsystem ID and serial number are set. Every other property
            // stays null, including both CustomizableInformation sets and the FPGA temperature
            // list, and HardwareRevision stays 0.
            this.PcbNumber = pcbNumber;
            this.SubsysID = subsysID;
            this.SerialNumber = serialNumber;
        }

        public ProductInformation()
        {
        }

        //Properties
        public string ProductIdentifier
        {
            get; set;
        }

        public string SKU
        {
            get; set;
        }

        public string PcbNumber
        {
            get; set;
        }

        public string SerialNumber
        {
            get; set;
        }

        public string SubsysID
        {
            get; set;
        }

        public int HardwareRevision
        {
            get; set;
        }

        public string Sv2Temperature
        {
            get; set;
        }

        public List<NameValuePair> FpgaTemperatureList
        {
            get; set;
        }

        public CustomizableInformation OriginalProductInformation
        {
            get; set;
        }

        public CustomizableInformation OemProductInformation
        {
            get; set;
        }

        public override string ToString()
        {
            // The identifier and serial are joined by one space. A null part prints as empty,
            // which leaves a leading or trailing space.
            return this.ProductIdentifier + " " + this.SerialNumber;
        }
    }

    public class CustomizableInformation
    {
        // Methods
        public CustomizableInformation()
        {
            // ModelList starts empty so callers can add models without a null check, while the
            // other properties start null.
            this.ModelList = new List<string>();
        }

        public string UpnpIdentifier
        {
            get;
            set;
        }

        public string Manufacturer
        {
            get;
            set;
        }

        public string ManufacturerUrl
        {
            get;
            set;
        }

        public List<string> ModelList
        {
            get;
            set;
        }

        public string ModelUrl
        {
            get;
            set;
        }

        public string EthernetPortPriority
        {
            get;
            set;
        }

        public string PowerSetting
        {
            get;
            set;
        }

        public string RecordingSupported
        {
            get;
            set;
        }

        public string TelnetSupported
        {
            get;
            set;
        }

        public string DefaultIPv
        {
            get;
            set;
        }

        public string ControlSystem1
        {
            get;
            set;
        }

        public string ControlSystem2
        {
            get;
            set;
        }
    }
}
