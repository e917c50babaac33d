using System;
using System.Collections.ObjectModel;
using System.Linq;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.UI.Design.Domains;

namespace JaldeMex.Omega.UI.Design.Multifloor
{
	/// <summary>
	/// The floors a multi-floor link can go to (every floor but the selected one), the chosen
	/// floor (the first by default) and the dialog's answer.
	/// </summary>
	public class MultifloorSwitchingViewModel : NotifyPropertyChangedBase
	{
		private FloorViewModel selectedFloor;

		public MultifloorSwitchingViewModel(DesignViewModel designViewModel)
		{
			Floors = new ObservableCollection<FloorViewModel>(designViewModel.Floors.Where(f => f != designViewModel.SelectedFloor));
			selectedFloor = Floors.FirstOrDefault();
			ButtonResult = DialogButtonResult.Cancel;
		}

		public ObservableCollection<FloorViewModel> Floors { get; }

		public FloorViewModel SelectedFloor
		{
			get { return selectedFloor; }
			set { selectedFloor = value; OnPropertyChanged("SelectedFloor"); }
		}

		public DialogButtonResult ButtonResult { get; set; }

		/// <summary>
		/// Closes the dialog hosting the control.
		/// </summary>
		public Action CloseModal { get; set; }

		/// <summary>
		/// The answer was given in the control (a floor double-clicked), not by the dialog's buttons.
		/// </summary>
		internal bool IsAnswered { get; private set; }

		/// <summary>
		/// Takes the selected floor and closes the dialog with Ok.
		/// </summary>
		public void Choose()
		{
			ButtonResult = DialogButtonResult.Ok;
			IsAnswered = true;
			CloseModal?.Invoke();
		}
	}
}
