using Newtonsoft.Json;
using Welsaria.Omega.Core.Library.Products;

namespace Welsaria.Omega.Core.Library.Catalog
{
	/// <summary>
	/// A product of the catalog that devices are made from: its bus and how it is mounted.
	/// </summary>
	public class CatalogProduct : Product
	{
		[JsonIgnore]
		public string ProductId { get => Id; set => Id = value; }
		public string Model { get; set; }
		public BusType BusType { get; set; }
		public Mounting Mounting { get; set; }
	}
}
