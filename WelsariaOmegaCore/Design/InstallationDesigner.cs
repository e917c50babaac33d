using System;
using System.Collections.Generic;
using System.Linq;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Model;

namespace Welsaria.Omega.Core.Design
{
	/// <summary>
	/// Works on the installation of the open project file and checks its design.
	/// </summary>
	public static class InstallationDesigner
	{
		/// <summary>
		/// The installation of the open project file; null when none is open.
		/// </summary>
		public static Installation GetInstallation()
		{
			return DatabaseFactory.CurrentInstallation;
		}

		/// <summary>
		/// Points the devices read from the project file at the library's products of the same id,
		/// so they follow the catalog loaded now. Devices whose product is not in the library keep
		/// the copy stored with them.
		/// </summary>
		public static void SyncWithLibrary(Installation installation)
		{
			var products = LibraryManager.AllProducts.GroupBy(p => p.Id).ToDictionary(g => g.Key, g => g.First());
			foreach (BusDevice device in installation.GetBusDevices())
			{
				if (device.ProductId != null && products.TryGetValue(device.ProductId, out CatalogProduct product))
				{
					device.CatalogProduct = product;
				}
			}
		}

		public static Domain CreateBuilding(Installation installation, string name)
		{
			var building = new Domain { Id = DomainDesigner.NextId(installation), Name = name, DomainType = DomainType.Building, Parent = installation };
			installation.Children.Add(building);
			installation.Save();
			return building;
		}

		public static void DeleteBuilding(Installation installation, Domain building)
		{
			DomainDesigner.DeleteChild(installation, building);
		}

		/// <summary>
		/// Forces every supervision group address, so giving addresses again keeps them.
		/// </summary>
		public static void ForceSupervisionGroupAddresses()
		{
			var installation = GetInstallation();
			installation.GroupAddresses.Where(g => g.IsSupervision).ToList().ForEach(g => g.IsForced = true);
			installation.Save();
		}

		public static void ResetForcedGroupAddresses()
		{
			var installation = GetInstallation();
			installation.GroupAddresses.ForEach(g => g.IsForced = false);
			installation.Save();
		}

		public static void DeleteAllGroupAddresses(Installation installation)
		{
			installation.GroupAddresses.Clear();
			installation.Save();
		}

		/// <summary>
		/// Ids of the loads none of whose functions is in a link.
		/// </summary>
		public static IEnumerable<int> CheckPowerLinked(Installation installation)
		{
			var linked = AllLinks(installation).SelectMany(l => l.Members).Select(m => m.Function?.Device).Where(d => d != null).ToList();
			return installation.GetDevices(DeviceType.Load).Where(l => !linked.Contains(l)).Select(l => l.Id).ToList();
		}

		/// <summary>
		/// Ids of the loads wired to no actuator channel.
		/// </summary>
		public static IEnumerable<int> CheckPowerConnected(Installation installation)
		{
			return installation.GetDevices(DeviceType.Load).OfType<PowerDevice>().Where(l => l.ConnectedChannel == null).Select(l => l.Id).ToList();
		}

		/// <summary>
		/// Links lacking a command source (an Input function) or anything it commands.
		/// </summary>
		public static IEnumerable<Link> CheckLinkComplete(Installation installation)
		{
			return AllLinks(installation).Where(l =>
				!l.Members.Any(m => m.Function != null && m.Function.Direction != FunctionDirection.Output)
				|| !l.Members.Any(m => m.Function != null && m.Function.Direction != FunctionDirection.Input)).ToList();
		}

		/// <summary>
		/// Functions whose datapoint main type differs from that of the link's first command source
		/// (or first member when it has none), with their link.
		/// </summary>
		public static IEnumerable<Tuple<IFunction, Link>> CheckFunctionCompatible(Installation installation)
		{
			var result = new List<Tuple<IFunction, Link>>();
			foreach (Link link in AllLinks(installation))
			{
				var functions = link.Members.Select(m => m.Function).Where(f => f != null && !string.IsNullOrEmpty(f.Dpt)).ToList();
				var reference = functions.FirstOrDefault(f => f.Direction == FunctionDirection.Input) ?? functions.FirstOrDefault();
				if (reference == null)
				{
					continue;
				}
				foreach (IFunction function in functions.Where(f => MainType(f.Dpt) != MainType(reference.Dpt)))
				{
					result.Add(new Tuple<IFunction, Link>(function, link));
				}
			}
			return result;
		}

		private static string MainType(string dpt)
		{
			return dpt.Split('.')[0];
		}

		private static IEnumerable<Link> AllLinks(Installation installation)
		{
			return installation.Links.Concat(installation.GetAllDomains().SelectMany(d => d.Links));
		}
	}
}
