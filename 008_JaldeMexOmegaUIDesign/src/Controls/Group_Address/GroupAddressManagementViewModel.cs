namespace JaldeMex.Omega.UI.Design.Controls.Group_Address
{
	public class GroupAddressManagementViewModel : JaldeMex.Omega.Common.Toolkit.NotifyPropertyChangedBase
	{
	}
}
