using JaldeMex.Omega.Common.Controls.Catalog;
using JaldeMex.Omega.Common.Toolkit;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Panels.ActuatorCatalog
{
	/// <summary>
	/// A load (power device) of the installation as a catalogue entry that can be dragged onto a
	/// channel or into a panel's waiting zone.
	/// </summary>
	public class LoadsProductViewModel : CatalogProductViewModel
	{
		public PowerDevice Load { get; }

		public LoadsProductViewModel(PowerDevice load)
		{
			Load = load;
			LoadModel = load.Product;
			Label = load.Name;
			IconMediumSource = ProductImageHelper.LoadImage(load.Preset?.Icon?.ImageMedium, false, ImageSize.Medium);
		}
	}
}
