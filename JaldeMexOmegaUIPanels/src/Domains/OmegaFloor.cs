/*
 * Wraps a core floor Domain, exposing its name and id as change-notifying properties and
 * collecting the floor's products. GetAllProducts builds its list on the first call and caches it.
 * It wraps the bus devices and power devices of the floor itself, then those of each domain
 * returned by DomainDesigner.GetAllChildren, each in an OmegaProduct.
 */
using System.Collections.Generic;
using JaldeMex.Omega.Common.Controls.OmegaProduct;
using JaldeMex.Omega.Common.Toolkit;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Products;

namespace JaldeMex.Omega.UI.Panels.Domains
{
	public class OmegaFloor : NotifyPropertyChangedBase
	{
		private string name;

		public string Name
		{
			get { return name; }
			set
			{
				if (name != value)
				{
					name = value;
					OnPropertyChanged("Name");
				}
			}
		}

		private int id;

		public int Id
		{
			get { return id; }
			set
			{
				if (id != value)
				{
					id = value;
					OnPropertyChanged("Id");
				}
			}
		}

		public Welsaria.Omega.Core.Model.Domain Floor { get; set; }

		/// <summary>
		/// With a null domain, Name and Id keep their defaults of null and 0. GetAllProducts still
		/// needs a non-null Floor, since it calls Floor's methods directly.
		/// </summary>
		public OmegaFloor(Welsaria.Omega.Core.Model.Domain domFloor)
		{
			Floor = domFloor;
			if (Floor != null)
			{
				Name = Floor.Name;
				Id = Floor.Id;
			}
		}

		private IList<OmegaProduct> products;

		/// <summary>
		/// The cached list is never rebuilt, so devices added to the floor or its children after
		/// the first call do not appear in it.
		/// </summary>
		public IList<OmegaProduct> GetAllProducts()
		{
			if (products == null)
			{
				products = new List<OmegaProduct>();
				var productDomainList = Floor.GetBusDevices(BusType.NonDefine);

				if (productDomainList.Count > 0)
				{
					foreach (var product in productDomainList)
					{
						var prod = new OmegaProduct(product);
						products.Add(prod);
					}
				}

				var powerDevicesList = Floor.GetPowerDevices();

				if (powerDevicesList.Count > 0)
				{
					foreach (var powerDevice in powerDevicesList)
					{
						var pw = new OmegaProduct(powerDevice);
						products.Add(pw);
					}
				}

				var allChildren = DomainDesigner.GetAllChildren(Floor);

				foreach (var domain in allChildren)
				{
					if (domain.GetBusDevices(BusType.NonDefine).Count > 0)
					{
						var ls = domain.GetBusDevices(BusType.NonDefine);

						foreach (var busDevice in ls)
						{
							var prod = new OmegaProduct(busDevice);
							products.Add(prod);
						}
					}
					if (domain.GetPowerDevices().Count > 0)
					{
						var ls = domain.GetPowerDevices();
						foreach (var powerDevice in ls)
						{
							var pw = new OmegaProduct(powerDevice);
							products.Add(pw);
						}
					}
				}
			}

			return products;
		}
	}
}
