using System.Linq;
using Welsaria.Omega.Core.Model;

namespace Welsaria.Omega.Core.Design
{
	/// <summary>
	/// The wiring in a panel: connectors joining actuator channels to loads.
	/// </summary>
	public static class PanelDesigner
	{
		public static PanelConnector CreatePanelConnector(Domain panel)
		{
			var connector = new PanelConnector { Id = panel.PanelConnectors.Select(c => c.Id).DefaultIfEmpty(0).Max() + 1, Panel = panel };
			panel.PanelConnectors.Add(connector);
			return connector;
		}

		/// <summary>
		/// Wires the load to the connector (the last argument is unused by callers: null).
		/// </summary>
		public static void CreateConnection(PanelConnector connector, PowerDevice device, object options)
		{
			if (!connector.PowerDevices.Contains(device))
			{
				connector.PowerDevices.Add(device);
			}
			foreach (IFunction function in connector.Functions)
			{
				device.ConnectedChannel = function;
			}
			device.Save();
		}

		/// <summary>
		/// Wires the actuator function to the connector and so to its loads.
		/// </summary>
		public static void CreateConnection(PanelConnector connector, IFunction function, object options)
		{
			if (!connector.Functions.Contains(function))
			{
				connector.Functions.Add(function);
			}
			(function as AbstractFunction)?.PanelConnectors.Add(connector);
			foreach (PowerDevice device in connector.PowerDevices)
			{
				device.ConnectedChannel = function;
			}
			function.Save();
		}

		/// <summary>
		/// Removes the connector: its loads are no longer driven by its functions.
		/// </summary>
		public static void DeletePanelConnector(Domain panel, PanelConnector connector)
		{
			foreach (PowerDevice device in connector.PowerDevices.Where(d => connector.Functions.Contains(d.ConnectedChannel)))
			{
				device.ConnectedChannel = null;
			}
			foreach (AbstractFunction function in connector.Functions.OfType<AbstractFunction>())
			{
				function.PanelConnectors.Remove(connector);
			}
			panel.PanelConnectors.Remove(connector);
			DomainDesigner.ModifyDomain(panel);
		}
	}
}
