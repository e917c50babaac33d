using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using JaldeMex.Omega.Common.Controls.Themes;
using JaldeMex.Omega.UI.Panels.Domains;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Panels.KnxTopology
{
	/// <summary>
	/// The installation's KNX lines, each with the bus devices it holds.
	/// </summary>
	public partial class KnxTopologyView : UserControl
	{
		public KnxTopologyView(Installation installation, IList<OmegaFloor> floors, ObservableCollection<Domains.Panel> panels)
		{
			ThemesHelper.InitializeDesignTimeResources(this);
			InitializeComponent();
			// The items are anonymous objects with Name and Devices. Only SModeDevice devices
			// whose Line is this line are listed. The lists are built once, so later changes are
			// not shown.
			LinesList.ItemsSource = installation.GetAllDomains()
				.OfType<Line>()
				.Select(line => new
				{
					Name = line.Name,
					Devices = installation.GetBusDevices().Where(d => d.PhysicalDevice is SModeDevice s && s.Line == line).ToList()
				})
				.ToList();
		}
	}
}
