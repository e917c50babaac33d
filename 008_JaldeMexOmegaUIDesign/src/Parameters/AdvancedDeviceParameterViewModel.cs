namespace JaldeMex.Omega.UI.Design.Parameters
{
	public class AdvancedDeviceParameterViewModel : JaldeMex.Omega.Common.Toolkit.NotifyPropertyChangedBase
	{
	}
}
