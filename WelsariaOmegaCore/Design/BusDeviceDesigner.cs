using Welsaria.Omega.Core.Model;

namespace Welsaria.Omega.Core.Design
{
	/// <summary>
	/// Changes and questions about one bus device.
	/// </summary>
	public static class BusDeviceDesigner
	{
		private const string LineCouplerModel = "Line coupler";
		private const string IpCouplerModel = "IP coupler";

		public static bool IsLineCoupler(this BusDevice device)
		{
			return device.CatalogProduct?.Model?.Contains(LineCouplerModel) == true;
		}

		public static bool IsIpCoupler(this BusDevice device)
		{
			return device.CatalogProduct?.Model?.Contains(IpCouplerModel) == true;
		}

		/// <summary>
		/// True once the device was configured on the bus and nothing changed since.
		/// </summary>
		public static bool IsConfigured(BusDevice device)
		{
			return device.BusState >= BusDeviceBusState.Configured;
		}

		public static void SetBusState(BusDevice device, BusDeviceBusState state)
		{
			SetBusState(device, state, false);
		}

		/// <summary>
		/// The model (commercial designation) of the device's product.
		/// </summary>
		public static string Model(BusDevice device)
		{
			return device.CatalogProduct?.Model;
		}

		/// <summary>
		/// Gives each channel of the device the channel preset the device preset names.
		/// </summary>
		public static void ApplyPreset(BusDevice device, Welsaria.Omega.Core.Library.Preset.DevicePreset preset, ActivationProcessor processor, bool commit)
		{
			device.PresetId = preset.Id;
			foreach (IFunction function in device.GetFunctions())
			{
				if (function.ChannelId != null && preset.ChannelPresets.TryGetValue(function.ChannelId, out string presetId))
				{
					var channelPreset = function.Channel?.Type.Presets.Find(p => p.Id == presetId);
					if (channelPreset != null)
					{
						BusFunctionDesigner.ApplyPreset(function, channelPreset, processor, false);
					}
				}
			}
			if (commit)
			{
				processor?.Commit();
				ModifyDevice(device);
			}
		}

		/// <summary>
		/// Sets the bus state, written to the project file unless the caller saves later itself.
		/// </summary>
		public static void SetBusState(BusDevice device, BusDeviceBusState state, bool delaySave)
		{
			device.BusState = state;
			if (!delaySave)
			{
				ModifyDevice(device);
			}
		}

		/// <summary>
		/// Writes the device's installation to its project file.
		/// </summary>
		public static void ModifyDevice(BusDevice device)
		{
			(device.Domain?.GetRoot() as Installation)?.Save();
		}
	}
}
