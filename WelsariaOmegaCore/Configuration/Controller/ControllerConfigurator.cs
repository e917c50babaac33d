/*
 * Builds the lists a controller is configured with from the installation its device belongs to.
 * Group addresses get a data type and unit derived from the datapoint type (DPT) of the datapoint
 * they serve, Modbus devices get a fixed poll interval and protocol, and widgets gather each
 * function's group addresses by datapoint. All three queries reach the installation through the
 * controller's domain root. ApplySuccess and ApplyFailure record the outcome as the controller's
 * bus state.
 */
using System.Collections.Generic;
using System.Linq;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;

namespace Welsaria.Omega.Core.Configuration.Controller
{
	/// <summary>
	/// KNX data types of the controller's objects.
	/// </summary>
	public enum KnxDataType
	{
		/// <summary>
		/// DataType returns the first member, the 1-bit type, for any DPT that has neither a full
		/// nor a main-type entry in DataTypes.
		/// </summary>
		W4KKnxDataTypes_DT_1BIT, W4KKnxDataTypes_DT_1BITCONTROLLED, W4KKnxDataTypes_DT_4BITSIGNEDMAGNITUDE,
		W4KKnxDataTypes_DT_8BITSIGNEDMAGNITUDE, W4KKnxDataTypes_DT_8BITUNSIGNEDMAGNITUDE, W4KKnxDataTypes_DT_ANGLE,
		W4KKnxDataTypes_DT_DECIPERCENT_U8, W4KKnxDataTypes_DT_DEG_KELVIN, W4KKnxDataTypes_DT_DEG_KELVIN_REL16,
		W4KKnxDataTypes_DT_DEG_KELVIN_REL32, W4KKnxDataTypes_DT_DEG_KELVIN_REL_SIGNED, W4KKnxDataTypes_DT_DELTA_HOURS,
		W4KKnxDataTypes_DT_DELTA_MINUTES, W4KKnxDataTypes_DT_DELTA_SECONDS, W4KKnxDataTypes_DT_KELVIN_PER_PERCENT,
		W4KKnxDataTypes_DT_PERCENT_PER_SECOND, W4KKnxDataTypes_DT_PERCENT_U8, W4KKnxDataTypes_DT_PERCENT_V16,
		W4KKnxDataTypes_DT_PERCENT_V32, W4KKnxDataTypes_DT_PERCENT_V8, W4KKnxDataTypes_DT_REL_SIGNED,
		W4KKnxDataTypes_DT_SCALING, W4KKnxDataTypes_DT_STEPS_PER_SECOND, W4KKnxDataTypes_DT_VALUE_1_UCOUNT,
		W4KKnxDataTypes_DT_VALUE_1_UCOUNT_8BIT, W4KKnxDataTypes_DT_VALUE_2_UCOUNT, W4KKnxDataTypes_DT_VALUE_2_UCOUNT_8BIT,
		W4KKnxDataTypes_DT_VALUE_AMPLITUDE, W4KKnxDataTypes_DT_VALUE_LUX, W4KKnxDataTypes_DT_VALUE_PRESSURE,
		W4KKnxDataTypes_DT_VALUE_PRESSURE_8BIT, W4KKnxDataTypes_DT_VALUE_TEMP, W4KKnxDataTypes_DT_VALUE_TEMPD,
		W4KKnxDataTypes_DT_VALUE_TEMPF, W4KKnxDataTypes_DT_VALUE_TEMPF_8BIT, W4KKnxDataTypes_DT_VALUE_TIME1,
		W4KKnxDataTypes_DT_VALUE_TIME2, W4KKnxDataTypes_DT_VALUE_TIME3, W4KKnxDataTypes_DT_VALUE_WSP
	}

	/// <summary>
	/// One group address as GetGroupAddresses returns it: the project group address with its
	/// number, function, link and datapoint, plus the derived data type and unit.
	/// </summary>
	public class ControllerGroupAddress
	{
		public int Address { get; set; }
		public string DatapointId { get; set; }
		public IFunction Function { get; set; }
		public Link Link { get; set; }
		public GroupAddress GroupAddress { get; set; }
		public KnxDataType DataType { get; set; }
		/// <summary>
		/// An empty string when the full DPT has no entry in Units.
		/// </summary>
		public string Unit { get; set; }
	}

	public class ControllerModbusDevice
	{
		public int DeviceId { get; set; }
		public string Name { get; set; }
		public string Profile { get; set; }
		/// <summary>
		/// Null when the Modbus bus device's physical device is not a ModbusDevice.
		/// </summary>
		public int? Slave { get; set; }
		public int? Pollinterval { get; set; }
		public string Proto { get; set; }
	}

	public class ControllerWidgetSource
	{
		public int Id { get; set; }
		/// <summary>
		/// ItemId is the function's Id, and WidgetGroupId is the DomainId of the function's device.
		/// </summary>
		public string ItemId { get; set; }
		public int WidgetGroupId { get; set; }
	}

	public class ControllerWidget
	{
		public string Name { get; set; }
		public string Type { get; set; }
		/// <summary>
		/// Maps a datapoint id to the number of the first group address found for it.
		/// </summary>
		public IDictionary<string, int> Objects { get; set; } = new Dictionary<string, int>();
		/// <summary>
		/// Bus types the widget's objects are on, separated by spaces.
		/// </summary>
		public string Systems { get; set; }
		public ControllerWidgetSource Source { get; set; }
		public Domain Domain { get; set; }
	}

	/// <summary>
	/// What the controller is given: the installation's group addresses, its Modbus devices and
	/// a widget per linked function (its group addresses by datapoint).
	/// </summary>
	public class ControllerConfigurator
	{
		/// <summary>
		/// Seconds between two reads of a Modbus device (RTU devices on the controller's serial bus).
		/// </summary>
		public const int DefaultPollInterval = 10;

		/// <summary>
		/// Controller data type of a datapoint type: by full DPT first, then by its main type.
		/// </summary>
		private static readonly Dictionary<string, KnxDataType> DataTypes = new Dictionary<string, KnxDataType>
		{
			{ "1", KnxDataType.W4KKnxDataTypes_DT_1BIT }, { "2", KnxDataType.W4KKnxDataTypes_DT_1BITCONTROLLED }, { "3", KnxDataType.W4KKnxDataTypes_DT_4BITSIGNEDMAGNITUDE },
			{ "5", KnxDataType.W4KKnxDataTypes_DT_8BITUNSIGNEDMAGNITUDE }, { "5.001", KnxDataType.W4KKnxDataTypes_DT_SCALING }, { "5.003", KnxDataType.W4KKnxDataTypes_DT_ANGLE },
			{ "5.004", KnxDataType.W4KKnxDataTypes_DT_PERCENT_U8 }, { "5.010", KnxDataType.W4KKnxDataTypes_DT_VALUE_1_UCOUNT }, { "6", KnxDataType.W4KKnxDataTypes_DT_8BITSIGNEDMAGNITUDE },
			{ "6.001", KnxDataType.W4KKnxDataTypes_DT_PERCENT_V8 }, { "7", KnxDataType.W4KKnxDataTypes_DT_VALUE_2_UCOUNT }, { "8.010", KnxDataType.W4KKnxDataTypes_DT_PERCENT_V16 },
			{ "9", KnxDataType.W4KKnxDataTypes_DT_VALUE_TEMPF }, { "9.001", KnxDataType.W4KKnxDataTypes_DT_VALUE_TEMP }, { "9.004", KnxDataType.W4KKnxDataTypes_DT_VALUE_LUX },
			{ "9.005", KnxDataType.W4KKnxDataTypes_DT_VALUE_WSP }, { "9.006", KnxDataType.W4KKnxDataTypes_DT_VALUE_PRESSURE }, { "10", KnxDataType.W4KKnxDataTypes_DT_VALUE_TIME1 },
			{ "11", KnxDataType.W4KKnxDataTypes_DT_VALUE_TIME2 }, { "17", KnxDataType.W4KKnxDataTypes_DT_VALUE_TIME3 }, { "18", KnxDataType.W4KKnxDataTypes_DT_VALUE_TIME3 }
		};

		/// <summary>
		/// Units is looked up by full DPT only, with no main-type fallback: "9.001" gives "°C",
		/// while "9.007" and a bare "9" give an empty unit.
		/// </summary>
		private static readonly Dictionary<string, string> Units = new Dictionary<string, string>
		{
			{ "5.001", "%" }, { "5.003", "°" }, { "5.004", "%" }, { "6.001", "%" }, { "8.010", "%" }, { "9.001", "°C" }, { "9.004", "lux" }, { "9.005", "m/s" }, { "9.006", "Pa" }
		};

		private readonly BusDevice controller;

		public ControllerConfigurator(BusDevice controller)
		{
			this.controller = controller;
		}

		/// <summary>
		/// Null when the controller has no domain or its root is not an Installation. The public
		/// queries dereference it without a check, so they need the controller placed in an
		/// installation.
		/// </summary>
		private Installation Installation => controller.Domain?.GetRoot() as Installation;

		public IEnumerable<ControllerGroupAddress> GetGroupAddresses()
		{
			return Installation.GroupAddresses.Select(g =>
			{
				// The DPT of the datapoint that the group address is bound to, found among its
				// function's datapoints by id. It is empty when there is no function or no
				// matching datapoint, which gives the 1-bit type and no unit.
				string dpt = g.Function?.GetDatapoints().FirstOrDefault(d => d.Id == g.DatapointId)?.MainCC.DPT ?? string.Empty;
				return new ControllerGroupAddress { Address = g.Address, DatapointId = g.DatapointId, Function = g.Function, Link = g.Link, GroupAddress = g, DataType = DataType(dpt), Unit = Units.TryGetValue(dpt, out string unit) ? unit : string.Empty };
			}).ToList();
		}

		public IEnumerable<ControllerModbusDevice> GetModbusDevices()
		{
			// Every Modbus device gets DefaultPollInterval and the "rtu" protocol, whatever its
			// profile.
			return Installation.GetBusDevices(BusType.Modbus).Select(d => new ControllerModbusDevice { DeviceId = d.Id, Name = d.Name, Profile = d.ProductId, Slave = (d.PhysicalDevice as ModbusDevice)?.Address, Pollinterval = DefaultPollInterval, Proto = "rtu" }).ToList();
		}

		/// <summary>
		/// A widget per function having group addresses; onlyLinked keeps those in links.
		/// </summary>
		public IEnumerable<ControllerWidget> GetWidgets(bool onlyLinked)
		{
			// With onlyLinked false, every group address that has a function counts. Within a
			// function, addresses are grouped by datapoint and the first one is kept: datapoints
			// A, A, B with addresses 10, 11, 12 give {A: 10, B: 12}.
			return Installation.GroupAddresses.Where(g => g.Function != null && (!onlyLinked || g.Link != null)).GroupBy(g => g.Function).Select(g => new ControllerWidget
			{
				Name = g.Key.Name,
				Type = g.Key.Channel?.Type.Id,
				Objects = g.GroupBy(a => a.DatapointId).ToDictionary(a => a.Key, a => a.First().Address),
				Systems = g.Key.Device.BusTypeName(),
				Source = new ControllerWidgetSource { Id = g.Key.Device.Id, ItemId = g.Key.Id, WidgetGroupId = g.Key.Device.DomainId },
				Domain = g.Key.Device.Domain
			}).ToList();
		}

		/// <summary>
		/// The full DPT is tried first, then the part before the first dot. "9.001" matches exactly
		/// (VALUE_TEMP), "9.007" falls back to "9" (VALUE_TEMPF), "17.001" to "17" (VALUE_TIME3),
		/// and "14.056" or an empty DPT match neither and give the 1-bit type.
		/// </summary>
		private static KnxDataType DataType(string dpt)
		{
			if (DataTypes.TryGetValue(dpt, out KnxDataType type) || DataTypes.TryGetValue(dpt.Split('.')[0], out type))
			{
				return type;
			}
			return KnxDataType.W4KKnxDataTypes_DT_1BIT;
		}

		public void ApplySuccess()
		{
			// A successful apply marks the controller Configured; a failed one sets it back to
			// ToConfigure.
			BusDeviceDesigner.SetBusState(controller, BusDeviceBusState.Configured, false);
		}

		public void ApplyFailure()
		{
			BusDeviceDesigner.SetBusState(controller, BusDeviceBusState.ToConfigure, false);
		}
	}

	internal static class DeviceExtensions
	{
		internal static string BusTypeName(this AbstractDevice device)
		{
			// Devices that are not bus devices report "Power", which fills a widget's Systems.
			return (device as BusDevice)?.BusType.ToString() ?? "Power";
		}
	}
}
