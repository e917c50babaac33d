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

		/// <summary>
		/// A Modbus product's serial line settings, given to the devices made from it: baud rate,
		/// parity (the number of the controller's parity: 0 none, 1 odd, 2 even, 3 none with two
		/// stop bits) and duplex (H half, F full).
		/// </summary>
		public int BaudRate { get; set; }
		public string Parity { get; set; }
		public string Duplex { get; set; }
	}
}
