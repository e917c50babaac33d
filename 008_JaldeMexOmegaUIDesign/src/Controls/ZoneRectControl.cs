namespace JaldeMex.Omega.UI.Design.Controls
{
	public class ZoneRectControl : System.Windows.Controls.UserControl
	{
	}
}
