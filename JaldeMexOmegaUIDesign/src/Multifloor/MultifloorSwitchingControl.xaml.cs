using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JaldeMex.Omega.Common.Controls;

namespace JaldeMex.Omega.UI.Design.Multifloor
{
	/// <summary>
	/// Asks on which floor a multi-floor link goes on: the other floors of the building, the
	/// chosen one in ViewModel.SelectedFloor and the dialog's answer in ViewModel.ButtonResult.
	/// </summary>
	public partial class MultifloorSwitchingControl : UserControl
	{
		public MultifloorSwitchingControl(DesignViewModel designViewModel)
		{
			InitializeComponent();
			ViewModel = new MultifloorSwitchingViewModel(designViewModel);
			DataContext = ViewModel;
			// The dialog's own buttons answer: their result is the view model's when it closes.
			Loaded += (s, e) =>
			{
				if (Window.GetWindow(this) is ModalDialogWindow window)
				{
					window.Closed += (ws, we) =>
					{
						if (!ViewModel.IsAnswered)
						{
							ViewModel.ButtonResult = window.Result;
						}
					};
				}
			};
		}

		public MultifloorSwitchingViewModel ViewModel { get; }

		private void FloorsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (ViewModel.SelectedFloor != null)
			{
				ViewModel.Choose();
			}
		}
	}
}
