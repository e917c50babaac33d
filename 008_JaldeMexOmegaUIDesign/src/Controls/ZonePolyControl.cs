namespace JaldeMex.Omega.UI.Design.Controls
{
	public class ZonePolyControl : System.Windows.Controls.UserControl
	{
	}
}
