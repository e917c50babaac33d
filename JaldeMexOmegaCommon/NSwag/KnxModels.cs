using System.Collections.Generic;
using Newtonsoft.Json;

namespace NSwag
{
    /// <summary>
    /// How the controller reaches the KNX bus: KNXnet/IP routing on a multicast address, or a
    /// serial path.
    /// </summary>
    public class KnxConnectionSettings
    {
        [JsonProperty("mcast")]
        public string Mcast { get; set; }

        [JsonProperty("knxip")]
        public bool Knxip { get; set; }

        [JsonProperty("cpath")]
        public string Cpath { get; set; }

        /// <summary>
        /// The controller's own individual address, such as "1.1.255".
        /// </summary>
        [JsonProperty("eibaddr")]
        public string Eibaddr { get; set; }

        [JsonProperty("cmode")]
        public KnxConnectionSettingsCmode Cmode { get; set; }
    }

    /// <summary>
    /// Connection mode, sent as its number.
    /// </summary>
    public enum KnxConnectionSettingsCmode
    {
        _0 = 0
    }

    /// <summary>
    /// A group address object on the controller, keyed by its address ("main/middle/sub").
    /// </summary>
    public class KnxGrpObj
    {
        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("datatype")]
        public KnxDt Datatype { get; set; }

        [JsonProperty("units")]
        public string Units { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("tags")]
        public ICollection<string> Tags { get; set; }

        [JsonProperty("enums")]
        public Enums Enums { get; set; }
    }

    /// <summary>
    /// Value labels of a group address object: value (as text) to label.
    /// </summary>
    public class Enums
    {
        private IDictionary<string, object> _additionalProperties;

        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }

    /// <summary>
    /// The controller's data type numbers, in the order of the project's controller data types
    /// (1 bit = 0 ... steps per second = 38), sent as numbers.
    /// </summary>
    public enum KnxDt
    {
        _0 = 0,
        _1 = 1,
        _2 = 2,
        _3 = 3,
        _4 = 4,
        _5 = 5,
        _6 = 6,
        _7 = 7,
        _8 = 8,
        _9 = 9,
        _10 = 10,
        _11 = 11,
        _12 = 12,
        _13 = 13,
        _14 = 14,
        _15 = 15,
        _16 = 16,
        _17 = 17,
        _18 = 18,
        _19 = 19,
        _20 = 20,
        _21 = 21,
        _22 = 22,
        _23 = 23,
        _24 = 24,
        _25 = 25,
        _26 = 26,
        _27 = 27,
        _28 = 28,
        _29 = 29,
        _30 = 30,
        _31 = 31,
        _32 = 32,
        _33 = 33,
        _34 = 34,
        _35 = 35,
        _36 = 36,
        _37 = 37,
        _38 = 38
    }
}
