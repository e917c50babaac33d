/*
 * Lists catalogue products that can be picked as actuators and holds the one picked. The
 * constructor fills Products once, and InitializeProducts rebuilds it from LibraryManager.Catalog.
 * Each kept product is wrapped with its model as label and its medium icon.
 */
using System.Collections.ObjectModel;
using System.Linq;
using JaldeMex.Omega.Common.Controls.Catalog;
using JaldeMex.Omega.Common.Toolkit;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Panels.ActuatorCatalog
{
	/// <summary>
	/// The actuators of the catalogue (masters, extensions, and the DIN products whose channels
	/// drive a load kind, such as a DALI gateway) offered by the add-actuator dialog.
	/// </summary>
	public class ActuatorCatalogViewModel : NotifyPropertyChangedBase
	{
		private readonly Installation installation;
		private CatalogProductViewModel selectedProduct;

		public ObservableCollection<CatalogProductViewModel> Products { get; } = new ObservableCollection<CatalogProductViewModel>();

		public CatalogProductViewModel SelectedProduct
		{
			get { return selectedProduct; }
			set
			{
				selectedProduct = value;
				OnPropertyChanged("SelectedProduct");
			}
		}

		public ActuatorCatalogViewModel(Installation installation)
		{
			this.installation = installation;
			InitializeProducts();
		}

		public void InitializeProducts()
		{
			// Clearing the same collection, rather than replacing it, lets a repeated call rebuild
			// the list without duplicates while bindings keep the same instance.
			Products.Clear();
			// Optimus and Extension products always pass. A DIN product passes only if at least
			// one channel's type lists a power device type, so a DIN product whose channels all
			// list none is left out.
			foreach (CatalogProduct product in LibraryManager.Catalog.Where(p => p.BusType == BusType.Optimus || p.BusType == BusType.Extension
				|| (p.Mounting == Mounting.DIN && p.Channels.Any(c => c.Type.PowerDeviceTypes.Count > 0))))
			{
				Products.Add(new CatalogProductViewModel
				{
					DeviceModel = product,
					Label = product.Model,
					IconMediumSource = ProductImageHelper.LoadImage(product.Icon?.ImageMedium, false, ImageSize.Medium)
				});
			}
		}
	}
}
