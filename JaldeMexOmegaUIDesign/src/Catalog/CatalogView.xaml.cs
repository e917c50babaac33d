using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using JaldeMex.Omega.Common.Controls.Catalog;
using JaldeMex.Omega.Common.Toolkit;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Design.Catalog
{
	/// <summary>
	/// The product catalogue of the design screen: the devices of the library and the loads,
	/// each dragged onto the plan (the drag carries the entry under "Product").
	/// </summary>
	public partial class CatalogView : UserControl
	{
		private readonly Installation installation;

		public CatalogView(Installation installation)
		{
			this.installation = installation;
			InitializeComponent();
			DevicesCatalog.DataContext = new CatalogSection(LibraryManager.Catalog.Select(p => new CatalogProductViewModel
			{
				DeviceModel = p,
				Label = p.Model,
				IconMediumSource = ProductImageHelper.LoadImage(p.Icon?.ImageMedium, false, ImageSize.Medium, true)
			}));
			LoadsCatalog.DataContext = new CatalogSection(LibraryManager.PowerProducts.Select(p => new CatalogProductViewModel
			{
				LoadModel = p,
				Label = p.Name,
				IconMediumSource = ProductImageHelper.LoadImage(p.Icon?.ImageMedium, false, ImageSize.Medium, true)
			}));
		}

		/// <summary>
		/// The entries one catalogue list shows (it binds Products).
		/// </summary>
		public class CatalogSection
		{
			public CatalogSection(System.Collections.Generic.IEnumerable<CatalogProductViewModel> products)
			{
				Products = new ObservableCollection<CatalogProductViewModel>(products);
			}

			public ObservableCollection<CatalogProductViewModel> Products { get; }
		}
	}
}
