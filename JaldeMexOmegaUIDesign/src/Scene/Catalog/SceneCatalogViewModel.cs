using System.Collections.Generic;
using JaldeMex.Omega.Common.Controls.Catalog;

namespace JaldeMex.Omega.UI.Design.Scene.Catalog
{
	/// <summary>
	/// The scene panel's list: the scenes and central commands of the installation; the selected
	/// one is the scene being edited.
	/// </summary>
	public class SceneCatalogViewModel : CatalogViewModel
	{
		public SceneCatalogViewModel(IEnumerable<SceneViewModel> scenes)
		{
			foreach (var scene in scenes)
			{
				AllProducts.Add(scene);
			}
		}
	}
}
