using System;
using System.Collections.Generic;
using System.Linq;

namespace Matrox
{
    public abstract class MatroxSv2Device
    {
        protected static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Default constructor
        /// </summary>
        public MatroxSv2Device()
        {
        }

        /// <summary>
        /// Callback to UpdaterOverBus API
        /// </summary>
        public UpdateDelegate UpdateHandler { get; set; }

        /// <summary>
        /// Gets the source folder path
        /// </summary>
        public string SourceFolder
        {
            get;
            protected set;
        }

        /// <summary>
        /// Identifier for a given device
        /// </summary>
        public string Identifier { get; protected set; }

        /// <summary>
        /// Prefixed to every progress message in ReportUpdate.
        /// </summary>
        public string UniqueIdentifier { get; set; }

        /// <summary>
        /// Firmware implementation provided by lower layer
        /// </summary>
        public MatroxSv2Firmware Firmware { get; protected set; }

        /// <summary>
        /// Lock the device for exclusive access
        /// </summary>
        /// <returns>True if the lock was obtained</returns>
        public abstract bool Lock();

        /// <summary>
        /// Release the exclusive access to the device
        /// </summary>
        public abstract void Unlock();

        /// <summary>
        /// Determine if the device can be updated according to the provided check list
        /// </summary>
        /// <param name="fileContents">packed file information for a particular update</param>
        /// <param name="updateParameters">control the update options provided by the callers</param>
        /// <param name="versionList">list of version names matching firmware component structure</param>
        /// <returns>The result of the update check</returns>
        public virtual UpdateReturnState CanUpdate(MatroxSv2FirmwareComponents.UpdatePackageContents fileContents = null,
                    UpdateParameters updateParameters = UpdateParameters.Default,
                    List<NameValuePair> versionList = null)
        {
            return this.Firmware.CanUpdate(fileContents, updateParameters, versionList);
        }

        /// <summary>Alternative method to return the state of the update as a referenced output</summary>
        /// <param name="returnState">The referenced value to return the status to the caller</param>
        /// <param name="fileContents">Wrapper object around files contained within the package - if null, assume files are on the device already</param>
        /// <param name="updateParameters">How the update should be performed</param>
        public virtual void PerformUpdate(out UpdateReturnState returnState, MatroxSv2FirmwareComponents.UpdatePackageContents fileContents = null, UpdateParameters updateParameters = UpdateParameters.Default)
        {
            // The update runs only when the pre-check returns Success; otherwise returnState
            // carries the check result.
            returnState = CanUpdate(fileContents, updateParameters);
            if (returnState == UpdateReturnState.Success)
            {
                returnState = PerformUpdate(fileContents, updateParameters);
            }
        }

        /// <summary>Perform an update using the package provided</summary>
        /// <param name="fileContents">Wrapper object around files contained within the package</param>
        /// <param name="updateParameters">How the update should be performed</param>
        /// <returns>An UpdateReturnState value which indicates the result of the call</returns>
        public virtual UpdateReturnState PerformUpdate(MatroxSv2FirmwareComponents.UpdatePackageContents fileContents, UpdateParameters updateParameters = UpdateParameters.Default)
        {
            if (fileContents == null)
            {
                return UpdateReturnState.MissingSourceFiles;
            }

            return this.Firmware.PerformUpdate(fileContents, updateParameters, true);
        }

        /// <summary>
        /// Default Equals implementation
        /// </summary>
        /// <param name="obj">reference target to a MatroxSv2Device type object</param>
        /// <returns>true if target point to the same unique Identifier for devices</returns>
        public override bool Equals(object obj)
        {
            if (!(obj is MatroxSv2Device))
            {
                return false;
            }

            MatroxSv2Device targetMatroxSv2Device = (MatroxSv2Device)obj;
            return this.Equals(targetMatroxSv2Device);
        }

        /// <summary>
        /// Default Equals implementation begin here from Equals overload
        /// </summary>
        /// <param name="compareMatroxSv2Device">referenced object to compare Identifiers</param>
        /// <returns>true if target Identifier is the same</returns>
        public bool Equals(MatroxSv2Device compareMatroxSv2Device)
        {
            // Throws NullReferenceException if the argument is null.
            return this.Identifier == compareMatroxSv2Device.Identifier;
        }

        /// <summary>Gives a hash code built from the Identifier that Equals compares.</summary>
        public override int GetHashCode()
        {
            return Identifier == null ? 0 : Identifier.GetHashCode();
        }

        /// <summary>
        /// Obtain the temperature and product information of the device
        /// </summary>
        /// <returns>ProductInformation object with the values that could be read</returns>
        public virtual ProductInformation GetProductInformation()
        {
            ProductInformation productInformation = new ProductInformation();
            productInformation.FpgaTemperatureList = new List<NameValuePair>();
            List<string> commandOutput = null;

            if (this.ParseProductInformation(ref productInformation))
            {
                // Temperatures are read only when board info parsed successfully and included a
                // product name.
                if (!string.IsNullOrWhiteSpace(productInformation.ProductIdentifier))
                {
                    // The command output will be on the format:
                    // GPU#0-FPGA SLOT0_1:50 'C
                    // GPU#0-SYS_ABIENT_TEMP:41 'C
                    this.Firmware.RunCommand("cd /tmp/tools/ ; ./temptool.sh", out commandOutput);

                    foreach (string line in commandOutput)
                    {
                        if (line.StartsWith("GPU#"))
                        {
                            string[] temperatureLine = line.Split(':');
                            if (temperatureLine.Length > 1)
                            {
                                // Not all temperatures should be reported to the caller.
                                // Get the value here and store it into a list based on type
                                string temperatureValue = temperatureLine[1].Trim();
                                if (line.Contains("FPGA"))
                                {
                                    NameValuePair fpga = new NameValuePair();
                                    if (temperatureLine[0].Contains("-FPGA") && temperatureLine[0].Contains("_"))
                                    {
                                        // Format the name (based on other generations in supported hardware)
                                        temperatureLine = temperatureLine[0].Split('-');
                                        // "GPU#0-FPGA SLOT0_1" splits at '-' and then at '_' into
                                        // ["FPGA SLOT0","1"], which gives the name "Add-in card
                                        // FPGA SLOT1". Longer suffixes keep only their last
                                        // character.
                                        temperatureLine = temperatureLine[1].Split('_');
                                        string index = temperatureLine[1].Trim();

                                        if (temperatureLine[1].Length == 1)
                                        {
                                            fpga.Name = "Add-in card FPGA SLOT" + index;
                                        }
                                        else
                                        {
                                            fpga.Name = "FPGA " + index.Substring(index.Length - 1);
                                        }
                                    }
                                    else
                                    {
                                        fpga.Name = "FPGA";
                                    }

                                    fpga.Value = temperatureValue;

                                    productInformation.FpgaTemperatureList.Add(fpga);
                                }
                                else
                                {
                                    // Any GPU# line without FPGA overwrites this value, so the
                                    // last such line wins.
                                    productInformation.Sv2Temperature = temperatureValue;
                                }
                            }
                        }
                    }
                }
            }

            // Stored on the firmware even if it is empty, because FlashEdid reads the serial
            // number from it.
            this.Firmware.ProductInformation = productInformation;
            return productInformation;
        }

        /// <summary>
        /// Base class wrapper around the UpdateHandler delegate
        /// </summary>
        /// <param name="percentComplete">Percent complete of the device update</param>
        /// <param name="message">Message to report to the handler</param>
        protected void ReportUpdate(int percentComplete, string message)
        {
            if (this.UpdateHandler != null)
            {
                message = this.UniqueIdentifier + ": " + message;
                this.UpdateHandler(percentComplete, message);
            }
        }

        /// <summary>
        /// Execute shell commands to parse the board information details and store in a helper structure
        /// for easy query/access.
        /// </summary>
        /// <param name="productInformation">Referenced object to store product information into</param>
        /// <returns>True if there is a PCBNumber list item - false on any other result</returns>
        private bool ParseProductInformation(ref ProductInformation productInformation)
        {
            List<string> commandOutput = null;
            this.Firmware.RunCommand("cd /tmp/tools/ ; ./boardinfo.sh ; echo $?", out commandOutput);

            bool hasPcbNumber = false;
            // The trailing "echo $?" line must be 0. Otherwise nothing is parsed and false is
            // returned with the fields left null.
            if (commandOutput[commandOutput.Count - 1] == "0")
            {
                foreach (string line in commandOutput)
                {
                    if (line.Contains(":"))
                    {
                        // Only the text between the first and second colon is kept, so values that
                        // contain ':' are cut short.
                        string[] keyValuePair = line.Split(':');
                        string key = keyValuePair[0];
                        string value = keyValuePair[1].Trim();
                        switch (key)
                        {
                            case "ProductName":
                                productInformation.ProductIdentifier = value;
                                productInformation.SKU = value;
                                break;

                            case "SerialNumber":
                                productInformation.SerialNumber = value;
                                break;

                            case "PcbNumber":
                                hasPcbNumber = true;
                                productInformation.PcbNumber = value;
                                break;

                            case "SubSystemId":
                                productInformation.SubsysID = value;
                                break;

                            default:
                                break;
                        }
                    }
                }

                // Ensure items are initialized to empty string
                if (string.IsNullOrWhiteSpace(productInformation.ProductIdentifier))
                {
                    productInformation.ProductIdentifier = string.Empty;
                }

                if (string.IsNullOrWhiteSpace(productInformation.SerialNumber))
                {
                    productInformation.SerialNumber = string.Empty;
                }

                if (string.IsNullOrWhiteSpace(productInformation.PcbNumber))
                {
                    productInformation.PcbNumber = string.Empty;
                }

                if (string.IsNullOrWhiteSpace(productInformation.SubsysID))
                {
                    productInformation.SubsysID = string.Empty;
                }
            }

            return hasPcbNumber;
        }
    }
}
