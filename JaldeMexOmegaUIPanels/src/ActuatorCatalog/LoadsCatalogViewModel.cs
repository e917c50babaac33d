using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JaldeMex.Omega.Common.Controls.Catalog;
using JaldeMex.Omega.Common.Controls.Catalog.Filters;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.UI.Panels.Domains;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Panels.ActuatorCatalog
{
	/// <summary>
	/// The loads of the selected floor that are not yet in a panel.
	/// </summary>
	public class LoadsCatalogViewModel : NotifyPropertyChangedBase
	{
		private readonly Installation installation;
		private OmegaFloor selectedFloor;

		public ObservableCollection<CatalogProductViewModel> Products { get; } = new ObservableCollection<CatalogProductViewModel>();

		public ObservableCollection<FilterActivated<CatalogProductViewModel>> ActivatedFilters { get; } = new ObservableCollection<FilterActivated<CatalogProductViewModel>>();

		public OmegaFloor SelectedFloor
		{
			get { return selectedFloor; }
			set
			{
				selectedFloor = value;
				OnPropertyChanged("SelectedFloor");
				InitializeProducts();
			}
		}

		public LoadsCatalogViewModel(Installation installation, OmegaFloor floor)
		{
			this.installation = installation;
			SelectedFloor = floor;
		}

		/// <summary>
		/// Lists again the loads of the selected floor that have no panel.
		/// </summary>
		public void InitializeProducts()
		{
			Products.Clear();
			if (selectedFloor?.Floor == null)
			{
				return;
			}

			var loads = new List<LoadsProductViewModel>();
			GetAllLoadsInDomain(loads, selectedFloor.Floor);
			foreach (var load in loads)
			{
				Products.Add(load);
			}
		}

		/// <summary>
		/// A load returned to the catalogue shows again when it belongs to the selected floor.
		/// </summary>
		public void AddDevice(LoadsProductViewModel device)
		{
			if (device == null || Products.OfType<LoadsProductViewModel>().Any(p => p.Load == device.Load))
			{
				return;
			}

			if (selectedFloor?.Floor != null && IsInDomain(device.Load.Domain, selectedFloor.Floor))
			{
				Products.Add(device);
			}
		}

		public void RemoveDeviceFromCatalog(LoadsProductViewModel device)
		{
			var entry = Products.OfType<LoadsProductViewModel>().FirstOrDefault(p => device != null && p.Load == device.Load);
			if (entry != null)
			{
				Products.Remove(entry);
			}
		}

		/// <summary>
		/// Adds to the list every load under the domain (its sub-domains included) that is in no
		/// panel.
		/// </summary>
		public static void GetAllLoadsInDomain(List<LoadsProductViewModel> loads, Domain domain)
		{
			if (domain == null)
			{
				return;
			}

			foreach (var device in domain.GetAllDevices().OfType<PowerDevice>())
			{
				if (device.Panel == null)
				{
					loads.Add(new LoadsProductViewModel(device));
				}
			}
		}

		private static bool IsInDomain(Domain domain, Domain parent)
		{
			for (var d = domain; d != null; d = d.Parent)
			{
				if (d == parent)
				{
					return true;
				}
			}

			return false;
		}
	}
}
