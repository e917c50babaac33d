namespace JaldeMex.Omega.UI.Design.Controls.Group_Address
{
	public class GroupAddressManagementView : System.Windows.Controls.UserControl
	{
	}
}
