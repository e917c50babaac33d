namespace JaldeMex.Omega.UI.Design.Multifloor
{
	public class MultifloorSwitchingControl : System.Windows.Controls.UserControl
	{
	}
}
