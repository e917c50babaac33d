using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NSwag
{
    /// <summary>
    /// The controller's Modbus RTU line.
    /// </summary>
    public class ModbusRtuSettings
    {
        /// <summary>
        /// Half (0) or full (1) duplex. Typed as any enum because the project's own duplex enum
        /// lives in a later assembly; it is sent as its number.
        /// </summary>
        [JsonProperty("duplex")]
        public Enum Duplex { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// None with 1 stop bit (0), odd (1), even (2) or none with 2 stop bits (3). Typed as any
        /// enum for the same reason as <see cref="Duplex"/>; sent as its number.
        /// </summary>
        [JsonProperty("parity")]
        public Enum Parity { get; set; }

        [JsonProperty("baudrate")]
        public ModbusRtuSettingsBaudrate Baudrate { get; set; }
    }

    /// <summary>
    /// Line speed in baud; each value is its own number.
    /// </summary>
    public enum ModbusRtuSettingsBaudrate
    {
        _1200 = 1200,
        _2400 = 2400,
        _4800 = 4800,
        _9600 = 9600,
        _19200 = 19200,
        _38400 = 38400,
        _57600 = 57600,
        _115200 = 115200,
        _230400 = 230400,
        _460800 = 460800,
        _500000 = 500000
    }

    /// <summary>
    /// A Modbus device on the controller, keyed by the id the controller gives it.
    /// </summary>
    public class ModbusDevice
    {
        [JsonProperty("id")]
        public int? Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("profile")]
        public string Profile { get; set; }

        [JsonProperty("slave")]
        public int? Slave { get; set; }

        /// <summary>
        /// Seconds between two reads.
        /// </summary>
        [JsonProperty("pollinterval")]
        public int? Pollinterval { get; set; }

        [JsonProperty("proto")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ModbusDeviceCreateProto Proto { get; set; }
    }

    public enum ModbusDeviceCreateProto
    {
        [EnumMember(Value = "rtu")]
        Rtu,
        [EnumMember(Value = "tcp")]
        Tcp
    }

    /// <summary>
    /// Device profiles the controller knows; each member's EnumMember value is the profile name
    /// the project's Modbus devices carry.
    /// </summary>
    public enum ModbusDeviceCreateProfile
    {
        [EnumMember(Value = "generic")]
        Generic
    }
}
