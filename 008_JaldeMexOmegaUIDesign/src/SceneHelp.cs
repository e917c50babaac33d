namespace JaldeMex.Omega.UI.Design
{
	public class SceneHelp : System.Windows.Controls.UserControl
	{
	}
}
