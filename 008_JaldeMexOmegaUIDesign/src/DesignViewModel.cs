namespace JaldeMex.Omega.UI.Design
{
	public class DesignViewModel : JaldeMex.Omega.Common.Toolkit.NotifyPropertyChangedBase
	{
	}
}
