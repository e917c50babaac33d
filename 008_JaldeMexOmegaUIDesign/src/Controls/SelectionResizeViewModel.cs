namespace JaldeMex.Omega.UI.Design.Controls
{
	public class SelectionResizeViewModel : JaldeMex.Omega.Common.Toolkit.NotifyPropertyChangedBase
	{
	}
}
