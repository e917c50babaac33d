/*
 * Side panels that can be shown. The later names are aliases that share values with None, Catalog
 * and Scene.
 */
namespace JaldeMex.Omega.Services.ProjectManagement
{
	public enum SidePanelEnum
	{
		None,
		Catalog,
		Scene,
		SidePanelNone = None,
		CatalogSidePanel = Catalog,
		SceneCatalogSidePanel = Scene,
		Scenes = Scene
	}
}
