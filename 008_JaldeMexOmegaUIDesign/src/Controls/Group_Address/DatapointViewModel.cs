namespace JaldeMex.Omega.UI.Design.Controls.Group_Address
{
	public class DatapointViewModel : JaldeMex.Omega.Common.Toolkit.NotifyPropertyChangedBase
	{
	}
}
