using System.Linq;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.ChannelTypes;
using Welsaria.Omega.Core.Model;

namespace Welsaria.Omega.Core.Design
{
	/// <summary>
	/// Whether an actuator channel can drive a load: COMPLIANT when its channel type drives the
	/// load's kind, ADAPTABLE when one of the channel's other modes does, NOT_COMPLIANT otherwise,
	/// UNKNOWN when the load or the function says nothing of it.
	/// </summary>
	public enum ConnectabilityStatus
	{
		UNKNOWN,
		COMPLIANT,
		ADAPTABLE,
		NOT_COMPLIANT
	}

	/// <summary>
	/// Loads in panels: their panel and the actuator channels that can drive them.
	/// </summary>
	public static class PowerDesigner
	{
		/// <summary>
		/// Sets the panel the load is wired in (null: none); a load leaving its panel loses its
		/// connections there.
		/// </summary>
		public static void SetPanel(PowerDevice device, Domain panel)
		{
			if (device.Panel != null && device.Panel != panel)
			{
				foreach (PanelConnector connector in device.Panel.PanelConnectors.Where(c => c.PowerDevices.Contains(device)).ToList())
				{
					PanelDesigner.DeletePanelConnector(device.Panel, connector);
				}
			}
			device.Panel = panel;
			device.Save();
		}

		/// <summary>
		/// Whether the function can drive the load; checkConnection also refuses a function already
		/// driving another load (without it, such a load is displaced or swapped by the caller).
		/// </summary>
		public static ConnectabilityStatus IsConnectable(PowerDevice device, IFunction function, bool checkConnection)
		{
			var type = function?.Channel?.Type;
			if (device?.Product == null || type == null)
			{
				return ConnectabilityStatus.UNKNOWN;
			}
			if (checkConnection && function is AbstractFunction f && f.PanelConnectors.Any(c => c.PowerDevices.Any(p => p != device)))
			{
				return ConnectabilityStatus.NOT_COMPLIANT;
			}
			string kind = device.Product.PowerDeviceType.ToString();
			if (type.PowerDeviceTypes.Contains(kind))
			{
				return ConnectabilityStatus.COMPLIANT;
			}
			return AlternateType(type, kind) != null ? ConnectabilityStatus.ADAPTABLE : ConnectabilityStatus.NOT_COMPLIANT;
		}

		/// <summary>
		/// The function switched to a mode of its channel that drives the load: a new function
		/// (another Id) replacing it on its device. The function itself when it drives the load
		/// already or no mode does.
		/// </summary>
		public static BusFunction AdaptFunctionToPowerDevice(IFunction function, PowerDevice device)
		{
			var busFunction = function as BusFunction;
			var type = function?.Channel?.Type;
			if (busFunction == null || type == null || device?.Product == null)
			{
				return busFunction;
			}
			string kind = device.Product.PowerDeviceType.ToString();
			if (type.PowerDeviceTypes.Contains(kind))
			{
				return busFunction;
			}
			var alternate = AlternateType(type, kind);
			if (alternate == null)
			{
				return busFunction;
			}
			var owner = busFunction.Device;
			var adapted = new BusFunction
			{
				Id = owner.Id + "." + busFunction.ChannelId + "." + alternate.Id,
				Name = busFunction.Name,
				ChannelId = busFunction.ChannelId,
				ChannelTypeId = alternate.Id,
				Device = owner
			};
			adapted.PresetId = alternate.Presets.FirstOrDefault(p => p.IsDefault)?.Id ?? alternate.Presets.FirstOrDefault()?.Id;
			int index = owner.Functions.IndexOf(busFunction);
			owner.Functions[index] = adapted;
			owner.Save();
			return adapted;
		}

		private static ChannelType AlternateType(ChannelType type, string kind)
		{
			return type.AlternateTypes.Select(LibraryManager.FindChannelType).FirstOrDefault(t => t != null && t.PowerDeviceTypes.Contains(kind));
		}
	}
}
