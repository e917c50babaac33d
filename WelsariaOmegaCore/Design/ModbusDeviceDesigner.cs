/*
 * Finds the serial setting value most common among the installation's Modbus devices and writes
 * one chosen value to all of them. The Find methods pass a per-device setting to Best, and the
 * Apply methods pass a setter to Apply; both walk the same device list from Devices.
 */
using System.Collections.Generic;
using System.Linq;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;

namespace Welsaria.Omega.Core.Design
{
	/// <summary>
	/// The serial line settings the installation's Modbus devices share: the one most of them use
	/// (0 or null when none has one), written to all of them.
	/// </summary>
	public static class ModbusDeviceDesigner
	{
		public static int FindBestBaudRate(Installation installation)
		{
			// A rate of 0 counts as unset, so it is dropped like a null parity. For example, rates
			// 9600, 9600, 19200 and 0 give 9600.
			return Best(installation, d => d.BaudRate == 0 ? null : (object)d.BaudRate) as int? ?? 0;
		}

		public static string FindBestParity(Installation installation)
		{
			return Best(installation, d => d.Parity) as string;
		}

		public static string FindBestDuplex(Installation installation)
		{
			return Best(installation, d => d.Duplex) as string;
		}

		public static void ApplyBaudRate(Installation installation, int baudRate)
		{
			Apply(installation, d => d.BaudRate = baudRate);
		}

		public static void ApplyParity(Installation installation, string parity)
		{
			Apply(installation, d => d.Parity = parity);
		}

		public static void ApplyDuplex(Installation installation, string duplex)
		{
			Apply(installation, d => d.Duplex = duplex);
		}

		private static IEnumerable<ModbusDevice> Devices(Installation installation)
		{
			return installation.GetBusDevices(BusType.Modbus).Select(d => d.PhysicalDevice).OfType<ModbusDevice>();
		}

		private static object Best(Installation installation, System.Func<ModbusDevice, object> setting)
		{
			// GroupBy keeps first-seen order and the sort is stable, so a tie goes to the value
			// met first in device order.
			return Devices(installation).Select(setting).Where(v => v != null).GroupBy(v => v).OrderByDescending(g => g.Count()).Select(g => g.Key).FirstOrDefault();
		}

		private static void Apply(Installation installation, System.Action<ModbusDevice> apply)
		{
			foreach (ModbusDevice device in Devices(installation))
			{
				apply(device);
			}
			// Saves once, after every device is set, even when there are no Modbus devices.
			installation.Save();
		}
	}
}
