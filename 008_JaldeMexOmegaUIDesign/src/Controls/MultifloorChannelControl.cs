namespace JaldeMex.Omega.UI.Design.Controls
{
	public class MultifloorChannelControl : System.Windows.Controls.UserControl
	{
	}
}
