using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.UI.Panels.ActuatorCatalog;

namespace JaldeMex.Omega.UI.Panels.ActuatorModal
{
	/// <summary>
	/// The panel's actuators an extension can be attached to: those whose product id is one of
	/// the given master ids. No ids gives no master.
	/// </summary>
	public class MasterActuatorsViewModel : NotifyPropertyChangedBase
	{
		public ObservableCollection<ActuatorViewModel> MasterActuators { get; } = new ObservableCollection<ActuatorViewModel>();

		public MasterActuatorsViewModel(IEnumerable<ActuatorViewModel> actuators, string[] masterProductIds)
		{
			if (actuators == null || masterProductIds == null)
			{
				return;
			}

			foreach (var actuator in actuators.Where(a => a.Actuator != null && a.DeviceModel != null && masterProductIds.Contains(a.DeviceModel.ProductId)))
			{
				MasterActuators.Add(actuator);
			}
		}
	}
}
