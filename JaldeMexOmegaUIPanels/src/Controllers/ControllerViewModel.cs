using System.Collections.Generic;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.Controllers;
using JaldeMex.Omega.Services.ProjectManagement;
using Newtonsoft.Json;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Panels.Controllers
{
	/// <summary>
	/// The controller settings of the project, shown by the six controller sub-views. The
	/// controller is loaded from the installation; without one, a controller for the project type
	/// is created and saved.
	/// </summary>
	public class ControllerViewModel : NotifyPropertyChangedBase
	{
		public Controller Controller { get; }

		public IEnumerable<ControllerReference> ControllerTypes => Controller.GetAllTypes();

		public Dictionary<string, string> Languages => Controller.GetAllLanguages();

		public IEnumerable<EthernetProtocol> Protocols => EthernetConfiguration.GetAllProtocols();

		public IEnumerable<int> Bitrates => ModbusConfiguration.GetAllBitrates();

		public IEnumerable<ModbusParity> Parities => ModbusConfiguration.GetAllParities();

		public bool ModbusVisible { get; }

		public bool KnxVisible { get; }

		public ControllerViewModel(Installation installation, ProjectTypeEnum projectType)
		{
			Controller = ControllerManager.Load(installation, true);
			if (Controller == null)
			{
				Controller = new Controller(projectType, installation);
				ControllerManager.Save(Controller);
				// The configured controller is what changes are compared with; a new one starts
				// as a copy of what was saved.
				ControllerManager.ConfiguredController = JsonConvert.DeserializeObject<Controller>(JsonConvert.SerializeObject(Controller));
			}

			ModbusVisible = ControllerManager.AreModbusDevicesPresent(installation);
			KnxVisible = ControllerManager.AreKnxDevicesPresent(installation);
		}
	}
}
