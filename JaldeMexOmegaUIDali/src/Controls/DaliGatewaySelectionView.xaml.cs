/*
 * The code-behind only loads the design-time theme resources and then builds the XAML-defined
 * gateway selection view.
 */
using JaldeMex.Omega.Common.Controls.Themes;
using System.Windows;
using System.Windows.Controls;

namespace JaldeMex.Omega.UI.Dali.Controls {
	/// <summary>
	/// Interaction logic for DaliGatewaySelectionView.xaml
	/// </summary>
	public partial class DaliGatewaySelectionView : UserControl {
		public DaliGatewaySelectionView() {
			ThemesHelper.InitializeDesignTimeResources(this);
			InitializeComponent();
		}
	}

}
