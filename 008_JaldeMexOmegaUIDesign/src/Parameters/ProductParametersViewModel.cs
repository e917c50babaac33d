namespace JaldeMex.Omega.UI.Design.Parameters
{
	public class ProductParametersViewModel : JaldeMex.Omega.Common.Toolkit.NotifyPropertyChangedBase
	{
	}
}
