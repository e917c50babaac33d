/*
 * Code-behind for a XAML user control. Its constructor calls
 * ThemesHelper.InitializeDesignTimeResources on itself first, and only then does
 * InitializeComponent load the markup.
 */
using System.Windows;
using System.Windows.Controls;
using JaldeMex.Omega.Common.Controls.Themes;

namespace JaldeMex.Omega.UI.Panels.Controllers
{
	/// <summary>
	/// Interaction logic for ControllerParametersSubView.xaml
	/// </summary>
	public partial class ControllerParametersSubView : UserControl
	{
		public ControllerParametersSubView()
		{
			ThemesHelper.InitializeDesignTimeResources(this);
			InitializeComponent();
		}
	}
}
