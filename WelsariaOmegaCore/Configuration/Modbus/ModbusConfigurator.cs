using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Commons;
using Welsaria.Omega.Core.Model;

namespace Welsaria.Omega.Core.Configuration.Modbus
{
	/// <summary>
	/// Commissioning of a Modbus device: done by hand following the product's instructions; the
	/// outcome is recorded on the device.
	/// </summary>
	public class ModbusConfigurator
	{
		private readonly BusDevice device;

		public ModbusConfigurator(BusDevice device)
		{
			this.device = device;
		}

		/// <summary>
		/// The instruction's text with the device's Modbus settings filled in ({address},
		/// {baudrate}, {parity}, {duplex}).
		/// </summary>
		public string GetInstructionDescription(Instruction instruction)
		{
			var modbus = device.PhysicalDevice as ModbusDevice;
			return (instruction.Text ?? string.Empty)
				.Replace("{address}", modbus?.Address?.ToString() ?? string.Empty)
				.Replace("{baudrate}", modbus?.BaudRate.ToString() ?? string.Empty)
				.Replace("{parity}", modbus?.Parity ?? string.Empty)
				.Replace("{duplex}", modbus?.Duplex ?? string.Empty);
		}

		public void ApplySuccess()
		{
			BusDeviceDesigner.SetBusState(device, BusDeviceBusState.Configured, false);
		}

		public void ApplyFailure()
		{
			BusDeviceDesigner.SetBusState(device, BusDeviceBusState.ToConfigure, false);
		}
	}
}
