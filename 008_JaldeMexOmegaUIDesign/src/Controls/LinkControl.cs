namespace JaldeMex.Omega.UI.Design.Controls
{
	public class LinkControl : System.Windows.Controls.UserControl
	{
	}
}
