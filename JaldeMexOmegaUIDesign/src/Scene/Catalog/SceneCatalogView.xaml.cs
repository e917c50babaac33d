using System.Windows.Controls;

namespace JaldeMex.Omega.UI.Design.Scene.Catalog
{
	/// <summary>
	/// Scene and central-command list of the design view's scene panel; SceneCatControl's data
	/// context is the design view model's SceneCatalog.
	/// </summary>
	public partial class SceneCatalogView : UserControl
	{
		public SceneCatalogView()
		{
			InitializeComponent();
		}
	}
}
