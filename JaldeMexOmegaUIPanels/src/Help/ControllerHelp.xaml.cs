/*
 * Code-behind for a help user control; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace JaldeMex.Omega.UI.Panels.Help
{
	public partial class ControllerHelp : UserControl
	{
		public ControllerHelp()
		{
			InitializeComponent();
		}
	}
}
