using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Welsaria.Omega.Core.Library.ChannelTypes;
using Welsaria.Omega.Core.Library.Commons;
using Welsaria.Omega.Core.Library.Preset;
using Welsaria.Omega.Core.Library.ProductCategories;

namespace Welsaria.Omega.Core.Library.Products
{
	/// <summary>
	/// A product of the library (bus device or load) with its commercial references, its channels
	/// (each a function of the devices made from it) and its device presets. A load's
	/// PowerDeviceType says what kind of load it is.
	/// </summary>
	public class Product
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string Manufacturer { get; set; }
		public bool IsThirdParty { get; set; }
		public PowerDeviceType PowerDeviceType { get; set; }
		public ProductIcon Icon { get; set; } = new ProductIcon();
		public List<ProductReference> References { get; set; } = new List<ProductReference>();
		public List<Channel> Channels { get; set; } = new List<Channel>();
		public List<DevicePreset> Presets { get; set; } = new List<DevicePreset>();
		public List<Instruction> Instructions { get; set; } = new List<Instruction>();
		public List<string> Categories { get; set; } = new List<string>();

		public bool IsInCategory(ProductCategory category)
		{
			return category != null && Categories.Contains(category.Id);
		}
	}

	/// <summary>
	/// A commercial reference of a product; the template one carries the product's picture.
	/// </summary>
	public class ProductReference
	{
		public string Reference { get; set; }
		public string Model { get; set; }
		public bool IsDeprecated { get; set; }
		public bool IsTemplate { get; set; }
		public string Image { get; set; }

		[JsonIgnore]
		public string Id => Reference;
	}

	/// <summary>
	/// Icon files of a product or preset at each size.
	/// </summary>
	public class ProductIcon
	{
		public string ImageSmall { get; set; }
		public string ImageMedium { get; set; }
		public string ImageLarge { get; set; }
	}

	public enum Mounting
	{
		None,
		Ambient,
		DIN
	}

	/// <summary>
	/// Kind of load, which decides the actuator channels that can drive it.
	/// </summary>
	public enum PowerDeviceType
	{
		Other,
		Switching,
		Dimming,
		Blind,
		Heating,
		Socket,
		DaliGroup
	}
}
