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
	}

	/// <summary>
	/// A KNX S-mode device: its line, segment and device part of the individual address (null
	/// while none is given).
	/// </summary>
	public class SModeDevice : PhysicalDevice
	{
		public Line Line { get; set; }
		public int Segment { get; set; }
		public int? Ia { get; set; }
	}

	/// <summary>
	/// An extension module driven through its master device.
	/// </summary>
	public class ExtensionDevice : PhysicalDevice
	{
		public BusDevice Master { get; set; }
		public int MasterId => Master.Id;
	}
}
