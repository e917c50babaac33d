using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.UI.Panels.Domains;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Panels.ActuatorCatalog
{
	/// <summary>
	/// An actuator of a panel: its core device, its channels and the loads wired to them.
	/// </summary>
	public class ActuatorViewModel : NotifyPropertyChangedBase
	{
		private readonly Panel panel;
		private readonly ActuatorsUrlConfig urlConfig;
		private string actuatorName;
		private bool showDetails;
		private ObservableCollection<ChannelContainer> channelList = new ObservableCollection<ChannelContainer>();

		public BusDevice Actuator { get; private set; }

		public CatalogProduct DeviceModel { get; private set; }

		public string ActuatorName
		{
			get { return actuatorName; }
			set
			{
				actuatorName = value;
				OnPropertyChanged("ActuatorName");
			}
		}

		public string ActuatorModel => DeviceModel?.Model;

		public Uri UserGuideLink => urlConfig?.GetUserGuideLink(DeviceModel?.ProductId);

		public bool ShowDetails
		{
			get { return showDetails; }
			set
			{
				showDetails = value;
				OnPropertyChanged("ShowDetails");
			}
		}

		/// <summary>
		/// Replaced (not cleared) by RefreshChannelList, so a caller holding the previous list can
		/// still compare it with the new one.
		/// </summary>
		public ObservableCollection<ChannelContainer> ChannelList
		{
			get { return channelList; }
			private set
			{
				channelList = value;
				OnPropertyChanged("ChannelList");
			}
		}

		/// <summary>
		/// The actuator's functions followed by those of its extensions, which show under a master.
		/// </summary>
		public IEnumerable<IFunction> Functions => Actuator != null ? Actuator.GetAllFunctions() : Enumerable.Empty<IFunction>();

		public ActuatorViewModel MasterActuatorViewModel { get; set; }

		/// <summary>
		/// Creates the actuator in the panel's domain: a device of the model, or, with a master, an
		/// extension of that master. Actuator stays null when the core creates nothing.
		/// </summary>
		public ActuatorViewModel(Domain panelDomain, CatalogProduct model, Panel panel, ActuatorViewModel master, ActuatorsUrlConfig urlConfig)
		{
			this.panel = panel;
			this.urlConfig = urlConfig;
			MasterActuatorViewModel = master;
			BusDevice device;
			if (master != null)
			{
				device = DomainDesigner.CreateExtensionDevice(panelDomain, model, model.Model, master.Actuator, new ActivationProcessor());
			}
			else
			{
				device = DomainDesigner.CreateBusDevice(panelDomain, model, model.Model);
			}

			if (device != null)
			{
				ComputeActuatorName(device);
				UpdateProductFromCore(device, panelDomain);
			}
		}

		public ActuatorViewModel(Panel panel, ActuatorsUrlConfig urlConfig)
		{
			this.panel = panel;
			this.urlConfig = urlConfig;
		}

		/// <summary>
		/// Takes the core device as this actuator and rebuilds its channels and wired loads.
		/// </summary>
		public void UpdateProductFromCore(BusDevice device, Domain domain)
		{
			Actuator = device;
			DeviceModel = device.CatalogProduct;
			ActuatorName = device.Name;
			OnPropertyChanged("ActuatorModel");
			OnPropertyChanged("UserGuideLink");
			RefreshChannelList();
			InitializeChannels();
		}

		/// <summary>
		/// One channel per function of the device, in a new collection. A function another actuator
		/// of the panel shows already (a master and its extensions) keeps that actuator's channel, so
		/// both show the same load.
		/// </summary>
		public void RefreshChannelList()
		{
			var channels = new ObservableCollection<ChannelContainer>();
			var shown = panel != null ? panel.Actuators.Where(a => a != this).SelectMany(a => a.ChannelList).ToList() : new List<ChannelContainer>();
			foreach (var function in Functions)
			{
				channels.Add(shown.FirstOrDefault(c => c.Function == function) ?? new ChannelContainer { Function = function, Identity = function.Id, ParentActuator = this });
			}

			ChannelList = channels;
		}

		/// <summary>
		/// Shows on each channel the load its function is wired to through a panel connector.
		/// </summary>
		public void InitializeChannels()
		{
			foreach (var channel in ChannelList)
			{
				var connector = (channel.Function as AbstractFunction)?.GetPanelConnectors().FirstOrDefault();
				var load = connector?.GetPowerDevices(true).FirstOrDefault();
				channel.LoadAdded = load != null ? new LoadsProductViewModel(load) : null;
			}
		}

		/// <summary>
		/// An extension is named after its master and its position, e.g. "Master 1 - 2".
		/// </summary>
		public void RepairExtensionActuatorName()
		{
			if (Actuator == null || MasterActuatorViewModel?.Actuator == null)
			{
				return;
			}

			var extension = Actuator.PhysicalDevice as ExtensionDevice;
			if (extension == null)
			{
				return;
			}

			Actuator.Name = MasterActuatorViewModel.Actuator.Name + " - " + extension.Position;
			BusDeviceDesigner.ModifyDevice(Actuator);
			ActuatorName = Actuator.Name;
		}

		/// <summary>
		/// Names a new device after its model and the next free number among the devices of that
		/// model in its domain, e.g. the third "MTN649908" becomes "MTN649908 3".
		/// </summary>
		public static void ComputeActuatorName(BusDevice device)
		{
			if (device?.Domain == null || device.CatalogProduct == null)
			{
				return;
			}

			var model = device.CatalogProduct.Model;
			var names = new HashSet<string>(device.Domain.GetRoot().GetAllDevices().Where(d => d != device).Select(d => d.Name));
			int number = 1;
			while (names.Contains(model + " " + number))
			{
				number++;
			}

			device.Name = model + " " + number;
			BusDeviceDesigner.ModifyDevice(device);
		}
	}
}
