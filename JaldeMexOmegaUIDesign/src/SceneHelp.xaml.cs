using System.Windows.Controls;

namespace JaldeMex.Omega.UI.Design
{
	/// <summary>
	/// Help of the scene mode of the design screen.
	/// </summary>
	public partial class SceneHelp : UserControl
	{
		public SceneHelp()
		{
			InitializeComponent();
		}
	}
}
