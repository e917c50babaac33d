namespace JaldeMex.Omega.UI.Design.Controls
{
	public class MultifloorLinkNodeControl : System.Windows.Controls.UserControl
	{
	}
}
