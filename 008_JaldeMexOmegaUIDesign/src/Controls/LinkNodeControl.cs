namespace JaldeMex.Omega.UI.Design.Controls
{
	public class LinkNodeControl : System.Windows.Controls.UserControl
	{
	}
}
