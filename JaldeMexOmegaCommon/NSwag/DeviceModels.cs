using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NSwag
{
    /// <summary>
    /// Whether the REST API stays open after commissioning.
    /// </summary>
    public class DeviceConfigAPI
    {
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }
    }

    public class DeviceInfo
    {
        [JsonProperty("brand")]
        public string Brand { get; set; }

        /// <summary>
        /// "major.minor.revision", possibly followed by "-build".
        /// </summary>
        [JsonProperty("firmware")]
        public string Firmware { get; set; }
    }

    public class DeviceDateTime
    {
        [JsonProperty("timezone")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DeviceDateTimeTimezone Timezone { get; set; }

        /// <summary>
        /// First day of the week; null keeps the controller's.
        /// </summary>
        [JsonProperty("firstday")]
        public int? Firstday { get; set; }

        [JsonProperty("datetime")]
        public DateTime Datetime { get; set; }
    }

    /// <summary>
    /// Time zones the controller accepts, sent by name.
    /// </summary>
    public enum DeviceDateTimeTimezone
    {
        [EnumMember(Value = "GMT936")]
        GMT936
    }

    public class DeviceConfigGeneral
    {
        /// <summary>
        /// Whether the controller adds group addresses it sees on the bus by itself.
        /// </summary>
        [JsonProperty("autoadd")]
        public bool Autoadd { get; set; }

        [JsonProperty("language")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DeviceConfigGeneralLanguage Language { get; set; }
    }

    /// <summary>
    /// User interface language, sent in lower case; member names match the project's controller
    /// languages so they parse ignoring case.
    /// </summary>
    public enum DeviceConfigGeneralLanguage
    {
        [EnumMember(Value = "default")]
        _default,
        [EnumMember(Value = "bulgarian")]
        Bulgarian,
        [EnumMember(Value = "chinese")]
        Chinese,
        [EnumMember(Value = "czech")]
        Czech,
        [EnumMember(Value = "danish")]
        Danish,
        [EnumMember(Value = "dutch")]
        Dutch,
        [EnumMember(Value = "english")]
        English,
        [EnumMember(Value = "french")]
        French,
        [EnumMember(Value = "german")]
        German,
        [EnumMember(Value = "greek")]
        Greek,
        [EnumMember(Value = "hungarian")]
        Hungarian,
        [EnumMember(Value = "italian")]
        Italian,
        [EnumMember(Value = "polish")]
        Polish,
        [EnumMember(Value = "portuguese")]
        Portuguese,
        [EnumMember(Value = "russian")]
        Russian,
        [EnumMember(Value = "spanish")]
        Spanish,
        [EnumMember(Value = "swedish")]
        Swedish,
        [EnumMember(Value = "turkish")]
        Turkish
    }
}
