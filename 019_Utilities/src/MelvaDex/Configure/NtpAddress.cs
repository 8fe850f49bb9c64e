/*
 * Holds a time-server address as either a parsed IP address or a DNS name string, and Validate
 * rejects holding both or neither. The string constructor picks the IP form whenever the text
 * parses as one and checks only its address family there; DNS names are checked only when Validate
 * runs. Custom serialization writes and reads one named string entry and calls Validate on both
 * sides, so an address round-trips through its text. Equality compares the text from ToString.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace MelvaDex.Configure
{
    [Serializable]
    public sealed class NtpAddress : ISerializable
    {
        // RFC 1035
        private const int HostNameMax = 255;

        [DataMember]
        private IPAddress ipAddress;
        [DataMember]
        private string dnsName;

        private static readonly AddressFamily[] ValidAddressFamily = new AddressFamily[] { AddressFamily.InterNetwork, AddressFamily.InterNetworkV6 };

        // Letters, numbers, underscore, minus sign and dot.
        private static readonly Regex ValidDNSCharacters = new Regex(@"^[0-9a-zA-Z._\-]*$");

        public NtpAddress(IPAddress ipAddress)
        {
            this.ipAddress = ipAddress;
        }

        public NtpAddress(string address)
        {
            IPAddress parsedAddress;
            // Text that parses as an IP address is stored as one; any other text is kept as the
            // DNS name, unchecked until Validate runs.
            if (IPAddress.TryParse(address, out parsedAddress))
            {
                if (!ValidAddressFamily.Contains(parsedAddress.AddressFamily))
                {
                    throw new Exception("Invalid NTP address (IP address familly can only be IP V4 or IP V6).");
                }
                ipAddress = parsedAddress;
            }
            else
            {
                dnsName = address;
            }
        }

        /// <summary>
        /// Reads each entry by name. An entry with any other name throws, and the closing Validate
        /// throws when both entries or neither were present.
        /// </summary>
        public NtpAddress(SerializationInfo info, StreamingContext context)
        {
            SerializationInfoEnumerator enumerator = info.GetEnumerator();
            while (enumerator.MoveNext())
            {
                SerializationEntry serializationEntry = enumerator.Current;
                switch (serializationEntry.Name)
                {
                    case "ipAddress":
                        ipAddress = IPAddress.Parse(serializationEntry.Value.ToString());
                        break;
                    case "dnsName":
                        dnsName = serializationEntry.Value.ToString();
                        break;
                    default:
                        throw new Exception("Invalid NTP address serialization context");
                }
            }
            Validate();
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Validating first means an object holding both forms throws instead of writing.
            // Because the IP branch returns, at most one entry is written.
            Validate();
            if (ipAddress != null)
            {
                info.AddValue("ipAddress", ipAddress.ToString());
                return;
            }
            if (dnsName != null)
            {
                info.AddValue("dnsName", dnsName);
            }
        }

        public void Validate()
        {
            if (ipAddress != null)
            {
                if (ipAddress != null && dnsName != null)
                {
                    throw new Exception("Invalid NTP address (can be either an IP address or a dns name).");
                }
                if (!ValidAddressFamily.Contains(ipAddress.AddressFamily))
                {
                    throw new Exception("Invalid NTP address (IP address familly can only be IP V4 or IP V6).");
                }
            }
            else if (dnsName != null)
            {
                // A name may contain only letters, digits, underscore, minus and dot, must not end
                // with a dot, and may hold at most 255 characters.
                if (!ValidDNSCharacters.Match(dnsName).Success ||
                    dnsName.EndsWith(".") ||
                    dnsName.Count() > HostNameMax)
                {
                    throw new Exception("Invalid DNS address (the DNS name string contains invalid characters).");
                }
            }
            else
            {
                throw new Exception("Invalid NTP address either a DNS name or an IP address must be specified.");
            }
        }

        public override string ToString()
        {
            if (ipAddress == null)
            {
                return dnsName;
            }
            return ipAddress.ToString();
        }

        public override bool Equals(object obj)
        {
            var ret = false;
            if (obj != null && obj is NtpAddress)
            {
                var o = obj as NtpAddress;
                // Comparing text makes an address built from an IPAddress equal to one built from
                // the same address given as a string.
                ret = ToString().Equals(o.ToString());
            }
            return ret;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Null fields contribute zero, mixed in with the same shift-and-add step as the
                // other configuration types.
                int hash = ipAddress?.GetHashCode() ?? 0;
                hash = (hash << 2 | hash >> 30) + (dnsName?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }
}
