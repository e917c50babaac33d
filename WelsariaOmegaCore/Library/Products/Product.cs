using System.Collections.Generic;

namespace Welsaria.Omega.Core.Library.Products
{
	/// <summary>
	/// A product of the library (bus device or load) with its commercial references.
	/// </summary>
	public class Product
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public bool IsThirdParty { get; set; }
		public List<ProductReference> References { get; set; } = new List<ProductReference>();
	}

	/// <summary>
	/// A commercial reference of a product; the template one carries the product's picture.
	/// </summary>
	public class ProductReference
	{
		public string Reference { get; set; }
		public bool IsDeprecated { get; set; }
		public bool IsTemplate { get; set; }
		public string Image { get; set; }
	}

	public enum Mounting
	{
		None,
		Ambient,
		DIN
	}
}
