/*
 * Models a configuration of server and proxy URIs, time server, manual-control mode and serial
 * port, credentials, three status light colors, brightness, USB and power-button flags, and audio
 * gains, and moves it to and from JSON with Newtonsoft.Json. Deserialize and Serialize share one
 * settings object that omits default values on write and fills missing members with defaults on
 * read; neither calls Validate. Copy returns an independent instance with default lights and
 * brightness substituted. Equals and GetHashCode cover every property, and they compare gain maps
 * without regard to insertion order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MelvaDex.Configure
{
    [DataContract(Name = "PanoptoManualControlType")]
    public enum PanoptoManualControlType
    {
        [EnumMember]
        DeviceButtons,
        [EnumMember]
        LockDeviceButtons,
        [EnumMember]
        Rs232
    }

    [DataContract]
    public class PanoptoConfiguration
    {
        /// <summary>
        /// Fallbacks used only by Copy when a light is all zero: full red for errors, full green
        /// for recording, and full red plus green for paused.
        /// </summary>
        private static readonly LightColor DefaultErrorColor = new LightColor { Red = 100 };
        private static readonly LightColor DefaultRecordingColor = new LightColor { Green = 100 };
        private static readonly LightColor DefaultPausedColor = new LightColor { Red = 100, Green = 100 };
        private static readonly float DefaultBrightness = 1.0f;
        [DataMember(IsRequired = true)]
        public Uri PanoptoUri { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public Uri ProxyUri { get; set; }
        /// <summary>
        /// A new instance starts with a DNS-name time server.
        /// </summary>
        [DataMember(IsRequired = true)]
        public NtpAddress NtpAddress { get; set; } = new NtpAddress("time.vendor.example");
        /// <summary>
        /// Enum names are written as strings. DeviceButtons, the zero value, is left out on write.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        [JsonConverter(typeof(StringEnumConverter))]
        public PanoptoManualControlType PanoptoManualControlType { get; set; }
        /// <summary>
        /// Starting with default serial settings means a freshly constructed instance passes the
        /// Rs232 check in Validate.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public SerialPortSerializable SerialPort { get; set; } = new SerialPortSerializable();
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string PanoptoUserName { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string PanoptoPassword { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public LightColor ErrorLight { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public LightColor RecordLight { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public LightColor PausedLight { get; set; }
        /// <summary>
        /// With IgnoreAndPopulate, a Brightness of 1.0 is left out on write, and a missing one
        /// reads back as 1.0.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        [DefaultValue(1.0f)]
        public float Brightness { get; set; } = 1.0f;
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool EnableUSBCopy { get; set; } = false;
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool DisablePowerButton { get; set; } = false;
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        [DefaultValue(null)]
        public Dictionary<int, double> HDMIAudioGains { get; set; } = null;
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        [DefaultValue(null)]
        public Dictionary<int, double> AudioLineInGains { get; set; } = null;
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        [DefaultValue(0.0)]
        public double MicrophoneGain { get; set; } = 0.0;
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        [DefaultValue(0.0)]
        public double HeadphoneGain { get; set; } = 0.0;

        public void Validate()
        {
            // PanoptoUri must be absolute, use HTTPS and carry both a host and a user-info part. A
            // URI with no user name before the host is rejected.
            if (!PanoptoUri.IsAbsoluteUri ||
                PanoptoUri.Scheme != Uri.UriSchemeHttps ||
                PanoptoUri.Host == string.Empty ||
                PanoptoUri.UserInfo == string.Empty)
            {
                throw new Exception("Malformed uri in PanoptoUri field (must be an absolute HTTPS URI with an Host and UserInfo)");
            }
            // A proxy is optional. When one is given, it only needs to be absolute with a host,
            // and any scheme is accepted.
            if (ProxyUri != null)
            {
                if (!ProxyUri.IsAbsoluteUri || ProxyUri.Host == string.Empty)
                {
                    throw new Exception("Malformed uri in ProxyUri field (must be an absolute URI with an Host)");
                }
            }
            NtpAddress.Validate();
            // In RS232 mode, a SerialPort must be specified...
            if (PanoptoManualControlType == PanoptoManualControlType.Rs232 && SerialPort == null)
            {
                throw new Exception("The type Rs232 is selected, but the Serial Port is null.");
            }
            // HasLightColor counts a null light as present, so only a light given with all three
            // channels zero fails here.
            if (!HasLightColor(ErrorLight) || !HasLightColor(PausedLight) || !HasLightColor(RecordLight) )
            {
                throw new Exception("Incomplete light color definitions");
            }
            // A Brightness of 0 passes this range check, even though Copy turns it into 1.
            if (Brightness < 0.0f || Brightness > 1.0f)
            {
                throw new Exception("Invalid brightness definition");
            }
        }

        /// <summary>
        /// URIs, the time server, the serial port, the lights and the gain maps are rebuilt. An
        /// all-zero light becomes a copy of its default, and a Brightness of 0 becomes 1.
        /// </summary>
        public PanoptoConfiguration Copy()
        {
            // A null light stays null because HasLightColor reports null as present. The time
            // server is rebuilt from its text, so it goes through the string constructor's
            // IP-or-DNS choice again. The gain maps get new dictionaries with the same entries.
            return new PanoptoConfiguration
            {
                // URIs are immutable...
                PanoptoUri = PanoptoUri == null ? null : new Uri(PanoptoUri.ToString()),
                ProxyUri = ProxyUri == null ? null : new Uri(ProxyUri.ToString()),
                NtpAddress = NtpAddress == null ? null : new NtpAddress(NtpAddress.ToString()),
                PanoptoManualControlType = PanoptoManualControlType,
                SerialPort = SerialPort?.Copy(),
                ErrorLight = (HasLightColor(ErrorLight) ? ErrorLight : DefaultErrorColor)?.Copy(),
                RecordLight = (HasLightColor(RecordLight) ? RecordLight : DefaultRecordingColor)?.Copy(),
                PausedLight = (HasLightColor(PausedLight) ? PausedLight : DefaultPausedColor)?.Copy(),
                Brightness = Brightness == 0.0f ? DefaultBrightness : Brightness,
                PanoptoUserName = PanoptoUserName,
                PanoptoPassword = PanoptoPassword,
                EnableUSBCopy = EnableUSBCopy,
                DisablePowerButton = DisablePowerButton,
                HDMIAudioGains = HDMIAudioGains == null ? null : new Dictionary<int, double>(HDMIAudioGains),
                AudioLineInGains = AudioLineInGains == null ? null : new Dictionary<int, double>(AudioLineInGains),
                MicrophoneGain = MicrophoneGain,
                HeadphoneGain = HeadphoneGain
            };
        }

        public override bool Equals(object obj)
        {
            var ret = false;
            var o = obj as PanoptoConfiguration;
            if (o != null)
            {
                // Uri equality ignores the user-info part, so the second clause compares it
                // separately. A null gain map is treated as empty; the maps are sorted by key and
                // compared pair by pair, so {1: 0.5, 2: 1.0} matches the same entries added in
                // reverse order.
                ret = (PanoptoUri?.Equals(o.PanoptoUri) ?? o.PanoptoUri == null) &&
                        (PanoptoUri?.UserInfo?.Equals(o.PanoptoUri?.UserInfo) ?? o.PanoptoUri?.UserInfo == null) &&
                        (ProxyUri?.Equals(o.ProxyUri) ?? o.ProxyUri == null) &&
                        (NtpAddress?.Equals(o.NtpAddress) ?? o.NtpAddress == null) &&
                        PanoptoManualControlType == o.PanoptoManualControlType &&
                        (SerialPort?.Equals(o.SerialPort) ?? o.SerialPort == null) &&
                        (ErrorLight?.Equals(o.ErrorLight) ?? o.ErrorLight == null) &&
                        (RecordLight?.Equals(o.RecordLight) ?? o.RecordLight == null) &&
                        (PausedLight?.Equals(o.PausedLight) ?? o.PausedLight == null) &&
                        Brightness == o.Brightness &&
                        (SerialPort?.Equals(o.SerialPort) ?? o.SerialPort == null) &&
                        (PanoptoUserName?.Equals(o.PanoptoUserName) ?? o.PanoptoUserName == null) &&
                        (PanoptoPassword?.Equals(o.PanoptoPassword) ?? o.PanoptoPassword == null) &&
                        EnableUSBCopy == o.EnableUSBCopy &&
                        DisablePowerButton == o.DisablePowerButton &&
                        (HDMIAudioGains ?? new Dictionary<int, double>()).OrderBy(p => p.Key).SequenceEqual((o.HDMIAudioGains ?? new Dictionary<int, double>()).OrderBy(p => p.Key)) &&
                        (AudioLineInGains ?? new Dictionary<int, double>()).OrderBy(p => p.Key).SequenceEqual((o.AudioLineInGains ?? new Dictionary<int, double>()).OrderBy(p => p.Key)) &&
                        MicrophoneGain == o.MicrophoneGain &&
                        HeadphoneGain == o.HeadphoneGain;
            }
            return ret;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = PanoptoUri?.GetHashCode() ?? 0;
                hash = (hash << 2 | hash >> 30) + (ProxyUri?.GetHashCode() ?? 0);
                hash = (hash << 2 | hash >> 30) + (NtpAddress?.GetHashCode() ?? 0);
                hash = (hash << 2 | hash >> 30) + PanoptoManualControlType.GetHashCode();
                hash = (hash << 2 | hash >> 30) + (SerialPort?.GetHashCode() ?? 0);
                hash = (hash << 2 | hash >> 30) + (ErrorLight?.GetHashCode() ?? 0);
                hash = (hash << 2 | hash >> 30) + (RecordLight?.GetHashCode() ?? 0);
                hash = (hash << 2 | hash >> 30) + (PausedLight?.GetHashCode() ?? 0);
                hash = (hash << 2 | hash >> 30) + Brightness.GetHashCode();
                hash = (hash << 2 | hash >> 30) + (PanoptoUserName?.GetHashCode() ?? 0);
                hash = (hash << 2 | hash >> 30) + (PanoptoPassword?.GetHashCode() ?? 0);
                hash = (hash << 2 | hash >> 30) + EnableUSBCopy.GetHashCode();
                hash = (hash << 2 | hash >> 30) + DisablePowerButton.GetHashCode();
                // XOR over the entries makes the map hash independent of order, which matches the
                // key-sorted comparison in Equals. A null map and an empty one both give 0, just
                // as Equals treats them alike.
                hash = (hash << 2 | hash >> 30) + (HDMIAudioGains?.Aggregate(0, (h, p) => h ^ (p.Key.GetHashCode() * 31 + p.Value.GetHashCode())) ?? 0);
                hash = (hash << 2 | hash >> 30) + (AudioLineInGains?.Aggregate(0, (h, p) => h ^ (p.Key.GetHashCode() * 31 + p.Value.GetHashCode())) ?? 0);
                hash = (hash << 2 | hash >> 30) + MicrophoneGain.GetHashCode();
                hash = (hash << 2 | hash >> 30) + HeadphoneGain.GetHashCode();
                return hash;
            }
        }

        #region Internal members

        /// <summary>
        /// Returns false only for a non-null light whose three channels are all zero; null returns
        /// true.
        /// </summary>
        private static bool HasLightColor(LightColor light)
        {
            return !(light != null && light.Red == 0 && light.Green == 0 && light.Blue == 0);
        }

        /// <summary>
        /// IgnoreAndPopulate omits members equal to their default on write. On read, it sets
        /// missing members to the value named in their DefaultValue attribute.
        /// </summary>
        static JsonSerializerSettings serializerSettings = new JsonSerializerSettings
        {
            DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate
        };

        /// <summary>
        /// The parsed result is not validated here; Validate is a separate call.
        /// </summary>
        public static PanoptoConfiguration Deserialize(string data)
        {
            return JsonConvert.DeserializeObject<PanoptoConfiguration>(data, serializerSettings);
        }

        /// <summary>
        /// Members at their defaults, such as Brightness 1.0 or false flags, are left out of the
        /// text.
        /// </summary>
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, serializerSettings);
        }
        #endregion
    }
}
