namespace NorreTra.TerminalCommands.Common.Commands
{
    using System;
    using System.Collections.Generic;

    using NorreTra.Common;

    using NorreTra.TerminalCommands.Common.Utilities;

    /// <summary>
    /// Terminal command which sets new IP settings.
    /// </summary>
    public class NetSetup : BaseCommand
    {
        #region Constructors and Destructors
        /// <summary>
        /// Initializes a new instance of the <see cref="NetSetup"/> class.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public NetSetup(string parameters)
            : base(parameters)
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the adapter index.
        /// 1st as lowest alphabetical index.
        /// Up to 5 network adapters are supported.
        /// </summary>
        /// <value>
        /// The adapter index.
        /// </value>
        [NorreTraParameter(0, typeof(int), UseDelimiter = false)]
        public int AdapterIndex
        {
            get
            {
                // Throws if the index was never given, since the backing field is nullable.
                return networkAdapterIndex.Value;
            }

            set
            {
                this.networkAdapterIndex = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [automatic ip].
        /// </summary>
        /// <value>
        /// <c>true</c> if [automatic ip]; otherwise, <c>false</c>.
        /// </value>
        [NorreTraParameter("/AutoIP", typeof(Flag))]
        public bool AutoIP
        {
            get
            {
                return autoIp.Value;
            }

            set
            {
                this.autoIp = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether automatic DNS is set
        /// </summary>
        /// <value>
        ///   <c>True</c> if automatic DNS should be set; otherwise, <c>False</c>.
        /// </value>
        [NorreTraParameter("/AutoDns", typeof(Flag))]
        public bool AutoDns
        {
            get
            {
                return autoDns.Value;
            }

            set
            {
                this.autoDns = value;
            }
        }

        /// <summary>
        /// Gets or sets the IP address.
        /// </summary>
        /// <value>
        /// The IP address.
        /// </value>
        [NorreTraParameter("/IP", typeof(string))]
        public string IPAddress
        {
            get
            {
                // Returns only the address part of the stored index and address pair; throws if
                // /IP was never given.
                return ipAddress.Value.Value;
            }

            set
            {
                this.ParseAddressParameter(value, out this.ipAddress);
            }
        }

        /// <summary>
        /// Gets or sets the subnet mask.
        /// </summary>
        /// <value>
        /// The subnet mask.
        /// </value>
        [NorreTraParameter("/Subnet", typeof(string))]
        public string SubnetMask
        {
            get
            {
                return subnetMask.Value.Value;
            }

            set
            {
                this.ParseAddressParameter(value, out this.subnetMask);
            }
        }

        /// <summary>
        /// Gets or sets the default gateway.
        /// </summary>
        /// <value>
        /// The default gateway.
        /// </value>
        [NorreTraParameter("/Gateway", typeof(string))]
        public string DefaultGateway
        {
            get
            {
                return gatewayAddress.Value.Value;
            }

            set
            {
                this.ParseAddressParameter(value, out this.gatewayAddress);
            }
        }

        /// <summary>
        /// Gets or sets the DNS address.
        /// </summary>
        /// <value>
        /// The DNS address.
        /// </value>
        [NorreTraParameter("/DNS", typeof(string))]
        public string DNSAddress
        {
            get
            {
                return dnsAddress.Value.Value;
            }

            set
            {
                this.ParseAddressParameter(value, out this.dnsAddress);
            }
        }

        /// <summary>
        /// Gets or sets the name of the host.
        /// </summary>
        /// <value>
        /// The name of the host.
        /// </value>
        [NorreTraParameter("/Host:", typeof(string))]
        public string HostName
        {
            get
            {
                return hostName;
            }

            set
            {
                this.hostName = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the domain.
        /// </summary>
        /// <value>
        /// The name of the domain.
        /// </value>
        [NorreTraParameter("/Domain:", typeof(string))]
        public string Domain
        {
            get
            {
                return domain;
            }

            set
            {
                this.domain = value;
            }
        }
        #endregion
        #region Private fields
        /// <summary>
        /// The network adapter being configured
        /// </summary>
        private NetworkAdapter networkAdapter;
        private string hostName;
        private string domain;

        /// <summary>
        /// Null on these fields means the option was not given, and Execute leaves that setting
        /// untouched.
        /// </summary>
        private int? networkAdapterIndex = null;
        private bool? autoIp = null;
        private bool? autoDns = null;
        private KeyValuePair<int, string>? ipAddress = null;
        private KeyValuePair<int, string>? subnetMask = null;
        private KeyValuePair<int, string>? gatewayAddress = null;
        private KeyValuePair<int, string>? dnsAddress = null;
        #endregion

        public override bool IsValid
        {
            get
            {
                // An automatic IP and an explicit address together are rejected as a
                // contradiction.
                if (autoIp.HasValue && autoIp.Value) 
                {
                    if (this.ipAddress.HasValue && !String.IsNullOrEmpty(this.ipAddress.Value.Value))
                    {
                        // If autoIp is set ipAddress should not have a value
                        return false;
                    }
                }

                if (autoDns.HasValue && autoDns.Value)
                {
                    if (this.dnsAddress.HasValue && !String.IsNullOrEmpty(this.dnsAddress.Value.Value))
                    {
                        // If autoDns is set dnsAddress should not have a value
                        return false;
                    }                     
                }

                // The adapter index is mandatory; Execute reads networkAdapterIndex.Value on the
                // assumption that this check has passed.
                if (this.networkAdapterIndex == null)
                {
                    return false;
                }
                
                return true;
            }
        }

        #region Public Methods and Operators

        /// <summary>
        /// Executes the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>Command result</returns>
        public override string Execute(string parameters)
        {
            string result = Messages.ReturnCodes.Ok;
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return Messages.ReturnCodes.NotSupported;
            }

            if (!NetworkAdapter.IsValidIndex(this.networkAdapterIndex.Value))
            {
                return Messages.ReturnCodes.InvalidIndex;
            }

            // Settings are applied to this adapter object and only written when SetValues is
            // called.
            this.networkAdapter = new NetworkAdapter(this.networkAdapterIndex.Value);
            if (this.autoIp != null)
            {
                // This runs before the address steps, so a static address given next to /AutoIP
                // still leaves DHCP switched off.
                this.networkAdapter.IsDHCPEnabled = this.autoIp.Value;
            }

            if (this.autoDns != null)
            {
                this.networkAdapter.AutoDNSEnabled = this.autoDns.Value;
            }

            if (ipAddress != null)
            {
                // Replaces only the slot named by the key; other slots in the list keep their
                // present values.
                this.networkAdapter.IpAdresses[this.ipAddress.Value.Key] = this.ipAddress.Value.Value;
                // If static IP is set, DHCP should not be enabled
                this.networkAdapter.IsDHCPEnabled = false;
            }

            if (this.subnetMask != null)
            {
                this.networkAdapter.SubnetMasks[this.subnetMask.Value.Key] = this.subnetMask.Value.Value;
                // If static IP is set, DHCP should not be enabled
                this.networkAdapter.IsDHCPEnabled = false;
            }

            if (this.gatewayAddress != null)
            {
                this.networkAdapter.GatewayAddresses[this.gatewayAddress.Value.Key] = this.gatewayAddress.Value.Value;
                // If static IP is set, DHCP should not be enabled
                this.networkAdapter.IsDHCPEnabled = false;
            }

            if (this.dnsAddress != null)
            {
                this.networkAdapter.DnsAddresses[this.dnsAddress.Value.Key] = this.dnsAddress.Value.Value;
                // If static DNS is set, DHCP for DNS should not be enabled
                this.networkAdapter.AutoDNSEnabled = false;
            }

            if (!String.IsNullOrEmpty(this.hostName))
            {
                this.networkAdapter.HostName = this.hostName;
            }

            if (!String.IsNullOrEmpty(this.domain))
            {
                this.networkAdapter.DomainName = this.domain;
            }

            // The host name is written only when one was given, and that choice is passed on to
            // SetValues.
            bool setHostName = !string.IsNullOrEmpty(hostName);
            int res = this.networkAdapter.SetValues(setHostName);
            // Turns the numeric result of SetValues into a return code string.
            result = EvaluateReturnCode(res);
            return result;
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Evaluates the return code.
        /// </summary>
        /// <param name="returnCode">The return code.</param>
        /// <returns>
        /// Evaluated return code
        /// </returns>
        private string EvaluateReturnCode(int returnCode)
        {
            string result = string.Empty;
            switch (returnCode)
            {
                // 0 means applied, 1 means applied but needs a reboot, and 70 means the address
                // was rejected; any other value, including -1, maps to InternalError.
                case 0:
                    {
                        result = Messages.ReturnCodes.Ok;
                        break;
                    }

                case 1:
                    {
                        result = Messages.ReturnCodes.NeedReboot;
                        break;
                    }

                case 70:
                    {
                        result = Messages.ReturnCodes.InvalidIP;
                        break;
                    }

                case -1:
                default:
                    {
                        result = Messages.ReturnCodes.InternalError;
                        break;
                    }
            }

            return result;
        }
        /// <summary>
        /// Parses an address parameter of the form index:address.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="address">The parsed index and address.</param>
        private void ParseAddressParameter(string input, out KeyValuePair<int, string>? address)
        {
            // Splitting on ':' means an address that itself contains a colon keeps only the part
            // before the second colon.
            string[] tokens = input.Split(':');
            // An empty index before the colon becomes slot 0.
            tokens[0] = string.IsNullOrEmpty(tokens[0]) ? "0" : tokens[0];
            // Throws when there is no colon, because tokens[1] is then out of range, and
            // Convert.ToInt32 throws on an index that is not a number.
            address = new KeyValuePair<int, string>(Convert.ToInt32(tokens[0]), tokens[1]);
        }
        #endregion
    }
}
