namespace JaldeMex.Omega.UI.Design.Controls
{
	public class ProductChannelControl : System.Windows.Controls.UserControl
	{
	}
}
