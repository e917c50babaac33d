/*
 * Represents a switchboard panel on a floor, backed by a core Domain. It holds the actuator view
 * models placed in it and the load devices still waiting for a connection. Any property change
 * writes PanelName back to the domain through DomainDesigner.ModifyDomain. Any change to the
 * actuator collection publishes an UpdateBomDevicesCountEventMessage. UpdatePanelFromCore fills
 * both collections from the domain, then links extension actuators to their masters.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.Events;
using JaldeMex.Omega.UI.Panels.Actuators;
using JaldeMex.Omega.UI.Panels.ActuatorCatalog;
using JaldeMex.Omega.UI.Panels.Resources;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Panels.Domains
{
	public class Panel : NotifyPropertyChangedBase
	{
		#region Fields

		private string panelName;

		private int number;

		private Domain domainPanel;

		private OmegaFloor floor;

		private readonly ObservableCollection<LoadsProductViewModel> loadsToConnect;

		private ObservableCollection<ActuatorViewModel> actuators;

		private readonly ActuatorsUrlConfig urlConfig;
		#endregion

		#region Properties

		public string PanelName
		{
			get
			{
				return panelName;
			}

			set
			{
				// Null or empty names are ignored, so the panel keeps its previous name and no
				// change is raised.
				if (!string.IsNullOrEmpty(value))
				{
					panelName = value;
					OnPropertyChanged("PanelName");
				}
			}
		}

		public int Number
		{
			get
			{
				return number;
			}

			set
			{
				number = value;
				OnPropertyChanged("Number");
			}
		}

		public Domain DomainPanel
		{
			get
			{
				return domainPanel;
			}

			set
			{
				domainPanel = value;
				OnPropertyChanged("DomainPanel");
			}
		}

		public ObservableCollection<ActuatorViewModel> Actuators
		{
			get
			{
				return actuators;
			}

			set
			{
				actuators = value;
				OnPropertyChanged("Actuators");
			}
		}

		public OmegaFloor Floor
		{
			get
			{
				return floor;
			}

			// Unlike the other setters, this raises no change notification, so bindings to Floor
			// are not refreshed when it is replaced.
			set
			{
				floor = value;
			}
		}

		public ObservableCollection<LoadsProductViewModel> LoadsToConnect
		{
			get
			{
				return loadsToConnect;
			}
		}
		#endregion

		#region Constructors

		/// <summary>
		/// domainPanel must not be null, because its Name is read here. Number is set through the
		/// field, so no notification fires for it. The write-back handler is attached last, so the
		/// assignments made here do not yet touch the domain.
		/// </summary>
		public Panel(Domain domainPanel, OmegaFloor domFloor = null)
		{
			urlConfig = new ActuatorsUrlConfig();
			DomainPanel  = domainPanel;
			PanelName    = domainPanel.Name ?? (Resources_Panel.txtSwitchboard + " 1");
			number       = 1;
			Floor        = domFloor;
			loadsToConnect = new ObservableCollection<LoadsProductViewModel>();
			actuators    = new ObservableCollection<ActuatorViewModel>();
			actuators.CollectionChanged += Actuators_CollectionChanged;
			PropertyChanged += SelectedPanel_PropertyChanged;
		}

		/// <summary>
		/// No DomainPanel is set here. SelectedPanel_PropertyChanged writes to DomainPanel.Name, so
		/// DomainPanel must be assigned before any other property changes. Assigning it raises
		/// PropertyChanged itself, which writes the current name into that domain.
		/// </summary>
		public Panel(OmegaFloor domFloor = null, int panelNumber = 1)
		{
			urlConfig      = new ActuatorsUrlConfig();
			PanelName      = Resources_Panel.txtSwitchboard + " " + panelNumber;
			Number         = panelNumber;
			Floor          = domFloor;
			loadsToConnect = new ObservableCollection<LoadsProductViewModel>();
			actuators      = new ObservableCollection<ActuatorViewModel>();
			actuators.CollectionChanged += Actuators_CollectionChanged;
			PropertyChanged += SelectedPanel_PropertyChanged;
		}
		#endregion

		#region Methods

		void Actuators_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			EventAggregator.Instance.Publish(new UpdateBomDevicesCountEventMessage());
		}

		/// <summary>
		/// Runs for every property, not only PanelName, so each change re-saves the current name to
		/// the core domain.
		/// </summary>
		void SelectedPanel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			DomainPanel.Name = PanelName;
			DomainDesigner.ModifyDomain(DomainPanel);
		}

		/// <summary>
		/// Adds to the existing collections without clearing them first, so a second call adds the
		/// same devices again.
		/// </summary>
		public void UpdatePanelFromCore(bool generation)
		{
			var panelDomain = DomainPanel;
			foreach (var loadDevice in panelDomain.GetAssociatedPowerDevices())
			{
				// Only loads with no connected functions are listed as waiting to be connected.
				if (loadDevice.GetConnectedFunctions().Count == 0)
				{
					var loadViewModel = new LoadsProductViewModel(loadDevice);
					LoadsToConnect.Add(loadViewModel);
				}
			}

			foreach (var actuatorDevice in panelDomain.GetBusDevices(BusType.NonDefine))
			{
				// Control-bus devices, line couplers and IP couplers are not shown as actuators.
				if (actuatorDevice.BusType != BusType.ControlBus && !BusDeviceDesigner.IsLineCoupler(actuatorDevice) && !BusDeviceDesigner.IsIpCoupler(actuatorDevice))
				{
					var actuatorViewModel = new ActuatorViewModel(this, urlConfig);
					actuatorViewModel.UpdateProductFromCore(actuatorDevice, actuatorDevice.Domain);
					// Each Add fires Actuators_CollectionChanged, so one count-update message is
					// published per actuator added.
					Actuators.Add(actuatorViewModel);
				}
			}

			//Tricky part to refresh extension master name too.
			var allMasters = new List<ActuatorViewModel>();
			// Masters are actuators with at least one extension. They are gathered first so each
			// extension can be matched against them in a second pass.
			foreach (var actuatorViewModel in Actuators)
			{
				if (OptimusDesigner.GetExtensions(actuatorViewModel.Actuator).Count > 0)
				{
					allMasters.Add(actuatorViewModel);
				}
			}

			foreach (var actuatorViewModel in Actuators)
			{
				if (actuatorViewModel.Actuator.BusType == BusType.Extension)
				{
					// This is a direct cast: a physical device of another type throws, and only a
					// null device is skipped.
					var extension = ((ExtensionDevice)actuatorViewModel.Actuator.PhysicalDevice);

					if (extension != null)
					{
						foreach (var masterActuatorViewModelLoop in allMasters)
						{
							// The first master whose device id equals the extension's MasterId is
							// taken. RepairExtensionActuatorName runs only after that master is
							// assigned.
							if (masterActuatorViewModelLoop.Actuator != null && masterActuatorViewModelLoop.Actuator.PhysicalDevice.DeviceId == extension.MasterId)
							{
								actuatorViewModel.MasterActuatorViewModel = masterActuatorViewModelLoop;
								actuatorViewModel.RepairExtensionActuatorName();
								break;
							}
						}
					}
				}
			}
		}
		#endregion
	}
}
