/*
 * Code-behind for a XAML user control. Its constructor calls
 * ThemesHelper.InitializeDesignTimeResources on itself, then InitializeComponent loads the markup.
 */
using System.Windows;
using System.Windows.Controls;
using JaldeMex.Omega.Common.Controls.Themes;

namespace JaldeMex.Omega.UI.Panels.Controllers
{
	/// <summary>
	/// Interaction logic for ControllerKnxSubView.xaml
	/// </summary>
	public partial class ControllerKnxSubView : UserControl
	{
		public ControllerKnxSubView()
		{
			ThemesHelper.InitializeDesignTimeResources(this);
			InitializeComponent();
		}
	}
}
