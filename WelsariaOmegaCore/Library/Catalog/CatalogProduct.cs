using Welsaria.Omega.Core.Library.Products;

namespace Welsaria.Omega.Core.Library.Catalog
{
	/// <summary>
	/// A product of the catalog that devices are made from.
	/// </summary>
	public class CatalogProduct
	{
		public string ProductId { get; set; }
		public string Model { get; set; }
		public BusType BusType { get; set; }
	}
}
