using Newtonsoft.Json;

namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// The bus-specific part of a bus device.
	/// </summary>
	[JsonObject(IsReference = true)]
	public abstract class PhysicalDevice
	{
		public BusDevice Device { get; set; }

		[JsonIgnore]
		public int DeviceId => Device?.Id ?? 0;
	}

	/// <summary>
	/// A KNX S-mode device: its line, segment and device part of the individual address (null
	/// while none is given); mask version and serial number as read from the device once found on
	/// the bus.
	/// </summary>
	public class SModeDevice : PhysicalDevice
	{
		public Line Line { get; set; }
		public int Segment { get; set; }
		public int? Ia { get; set; }
		public ushort? MaskVersion { get; set; }
		public byte[] SerialNumber { get; set; }

		/// <summary>
		/// The full individual address (area&lt;&lt;12 | line&lt;&lt;8 | device), null while none.
		/// </summary>
		[JsonIgnore]
		public int? IndividualAddress => Ia.HasValue && Line != null ? (Line.Address << 8) | Ia.Value : (int?)null;
	}

	/// <summary>
	/// An extension module driven through its master device; Position is its 1-based place among
	/// the master's extensions.
	/// </summary>
	public class ExtensionDevice : PhysicalDevice
	{
		public BusDevice Master { get; set; }
		public int Position { get; set; }

		[JsonIgnore]
		public int MasterId => Master.Id;
	}

	/// <summary>
	/// A device reached over Modbus (RTU): its slave address and serial line settings.
	/// </summary>
	public class ModbusDevice : PhysicalDevice
	{
		public int? Address { get; set; }
		public int BaudRate { get; set; }
		public string Parity { get; set; }
		public string Duplex { get; set; }
	}
}
