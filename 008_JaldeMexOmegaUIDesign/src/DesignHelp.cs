namespace JaldeMex.Omega.UI.Design
{
	public class DesignHelp : System.Windows.Controls.UserControl
	{
	}
}
