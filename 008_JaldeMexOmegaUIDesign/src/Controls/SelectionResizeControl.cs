namespace JaldeMex.Omega.UI.Design.Controls
{
	public class SelectionResizeControl : System.Windows.Controls.UserControl
	{
	}
}
