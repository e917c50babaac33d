namespace JaldeMex.Omega.UI.Design.Controls
{
	public class ZoneInteractiveControl : System.Windows.Controls.UserControl
	{
	}
}
