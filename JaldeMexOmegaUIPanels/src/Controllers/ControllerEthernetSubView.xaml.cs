/*
 * Code-behind for a XAML user control whose constructor only loads its markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using JaldeMex.Omega.Common.Controls.Themes;

namespace JaldeMex.Omega.UI.Panels.Controllers
{
	/// <summary>
	/// Interaction logic for ControllerEthernetSubView.xaml
	/// </summary>
	public partial class ControllerEthernetSubView : UserControl
	{
		public ControllerEthernetSubView()
		{
			InitializeComponent();
		}
	}
}
