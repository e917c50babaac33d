using Welsaria.Omega.Core.Library.ChannelTypes;
using Welsaria.Omega.Core.Library.ProductCategories;
using Welsaria.Omega.Core.Library.Products;

namespace Welsaria.Omega.Core.Library.Catalog
{
	/// <summary>
	/// Labels of the library's items as shown: the name the catalog gives, else the id.
	/// ShortLabel of a product is its model (the commercial designation) when it has one.
	/// </summary>
	public static class LocalizationManager
	{
		public static string Label(Product product)
		{
			return product == null ? string.Empty : Or(product.Name, product.Id);
		}

		public static string ShortLabel(Product product)
		{
			return (product as CatalogProduct)?.Model ?? Label(product);
		}

		public static string Label(ProductCategory category)
		{
			return Or(category.Name, category.Id);
		}

		public static string Label(Channel channel)
		{
			return channel == null ? string.Empty : channel.Label();
		}

		public static string Label(ChannelTypePreset preset)
		{
			return preset == null ? string.Empty : preset.Label();
		}

		public static string Label(Welsaria.Omega.Core.Library.Preset.DevicePreset preset)
		{
			return preset == null ? string.Empty : Or(preset.Name, preset.Id);
		}

		public static string Label(Datapoint datapoint)
		{
			return Or(datapoint.Name, datapoint.Id);
		}

		private static string Or(string name, string id)
		{
			return string.IsNullOrEmpty(name) ? id : name;
		}
	}
}
