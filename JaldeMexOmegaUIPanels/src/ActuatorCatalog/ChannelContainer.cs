using JaldeMex.Omega.Common.Toolkit;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Panels.ActuatorCatalog
{
	/// <summary>
	/// One channel of an actuator: the bus function it stands for and the load wired to it.
	/// </summary>
	public class ChannelContainer : NotifyPropertyChangedBase
	{
		private LoadsProductViewModel loadAdded;

		public LoadsProductViewModel LoadAdded
		{
			get { return loadAdded; }
			set
			{
				loadAdded = value;
				OnPropertyChanged("LoadAdded");
			}
		}

		public IFunction Function { get; set; }

		public string Identity { get; set; }

		public ActuatorViewModel ParentActuator { get; set; }
	}
}
