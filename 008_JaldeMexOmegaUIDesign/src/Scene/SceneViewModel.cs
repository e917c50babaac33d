namespace JaldeMex.Omega.UI.Design.Scene
{
	public class SceneViewModel : JaldeMex.Omega.Common.Toolkit.NotifyPropertyChangedBase
	{
	}
}
