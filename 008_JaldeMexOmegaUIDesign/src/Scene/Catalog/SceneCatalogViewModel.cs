namespace JaldeMex.Omega.UI.Design.Scene.Catalog
{
	public class SceneCatalogViewModel : JaldeMex.Omega.Common.Controls.Catalog.CatalogViewModel
	{
	}
}
