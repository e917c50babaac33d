using System.Linq;
using System.Windows.Controls;
using JaldeMex.Omega.Common.Controls.Themes;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Panels.ModbusTopology
{
	/// <summary>
	/// The installation's Modbus devices with their addresses.
	/// </summary>
	public partial class ModbusTopologyView : UserControl
	{
		public ModbusTopologyView(Installation installation)
		{
			ThemesHelper.InitializeDesignTimeResources(this);
			InitializeComponent();
			// ToList takes a snapshot, so devices added later appear only when the view is created
			// again.
			DevicesList.ItemsSource = installation.GetBusDevices(BusType.Modbus).ToList();
		}
	}
}
