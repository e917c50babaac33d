using Newtonsoft.Json;

namespace NSwag
{
    /// <summary>
    /// The controller's LAN interface.
    /// </summary>
    public class NetworkLanSettings
    {
        [JsonProperty("proto")]
        public NetworkLanSettingsProto Proto { get; set; }

        [JsonProperty("ipaddr")]
        public string Ipaddr { get; set; }

        [JsonProperty("netmask")]
        public string Netmask { get; set; }

        [JsonProperty("gateway")]
        public string Gateway { get; set; }

        [JsonProperty("dns")]
        public string Dns { get; set; }

        [JsonProperty("dns_alt")]
        public string Dns_alt { get; set; }

        /// <summary>
        /// Null keeps the controller's.
        /// </summary>
        [JsonProperty("mtu")]
        public int? Mtu { get; set; }
    }

    /// <summary>
    /// DHCP (0) or static address (1), sent as the number.
    /// </summary>
    public enum NetworkLanSettingsProto
    {
        _0 = 0,
        _1 = 1
    }
}
