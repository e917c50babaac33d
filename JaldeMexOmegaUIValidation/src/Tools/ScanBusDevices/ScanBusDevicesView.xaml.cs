/*
 * Code-behind for a user control that shows found, missing and unknown devices either as three
 * grids or as three tree views, switched by two toggle buttons that uncheck each other. Three
 * handlers resize columns 0, 2 and 4 of ScanLineResultsGrid as each device grid is shown or
 * hidden, and they overwrite each other's widths, so the final layout follows whichever visibility
 * change is handled last. The view model is read from DataContext on Loaded, and its LeaveView is
 * called whenever the control becomes hidden.
 */
using System.Windows;
using System.Windows.Controls;

namespace JaldeMex.Omega.UI.Validation.Tools.ScanBusDevices
{
	/// <summary>
	/// Interaction logic for ScanBusDevicesView.xaml
	/// </summary>
	public partial class ScanBusDevicesView : UserControl
	{
		private ScanBusDevicesViewModel viewModel;
		public ScanBusDevicesView()
		{
			InitializeComponent();
			// Starts the control in raw grid mode.
			RawViewToggleButton.IsChecked = true;
			Loaded += OnLoaded;
			IsVisibleChanged += OnIsVisibleChanged;
		}

		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			viewModel = (ScanBusDevicesViewModel)DataContext;
		}

		private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			// Only the change to hidden matters; becoming visible again calls nothing on the view
			// model.
			if ((bool)dependencyPropertyChangedEventArgs.NewValue == false)
			{
				viewModel.LeaveView();
			}
		}

		private void FoundDevicesGrid_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Guards the bool cast below.
			if (e.NewValue == null)
			{
				return;
			}

			if (!(bool)e.NewValue)
			{
				ScanLineResultsGrid.ColumnDefinitions[0].Width = new GridLength(0);
				// With the found column at zero width, missing and unknown split the remaining
				// star space evenly, 1:1.
				ScanLineResultsGrid.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
				ScanLineResultsGrid.ColumnDefinitions[4].Width = new GridLength(1, GridUnitType.Star);
			}
			else
			{
				ScanLineResultsGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
				ScanLineResultsGrid.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
				// With all three shown the ratios are 1:1:0.5, so found and missing each get two
				// fifths of the star space and unknown gets one fifth.
				ScanLineResultsGrid.ColumnDefinitions[4].Width = new GridLength(0.5, GridUnitType.Star);
			}
		}

		private void MissingDevicesGrig_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue == null)
			{
				return;
			}

			if (!(bool)e.NewValue)
			{
				ScanLineResultsGrid.ColumnDefinitions[2].Width = new GridLength(0);
			}
			else
			{
				ScanLineResultsGrid.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
			}
		}

		private void UnknownDevicesGrid_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue == null)
			{
				return;
			}

			if ((bool)e.NewValue == false)
			{
				ScanLineResultsGrid.ColumnDefinitions[4].Width = new GridLength(0);
			}
			else if ((bool)e.NewValue && FoundDevicesGrid.Visibility == Visibility.Visible)
			{
				ScanLineResultsGrid.ColumnDefinitions[4].Width = new GridLength(0.5, GridUnitType.Star);
			}
			else
			{
				ScanLineResultsGrid.ColumnDefinitions[4].Width = new GridLength(1, GridUnitType.Star);
			}
		}

		private void RawViewToggleButtonOnChecked(object sender, RoutedEventArgs e)
		{
			// Unchecking the other button makes the two buttons act as a pair.
			TreeViewToogleButton.IsChecked = false;
			FoundDevicesGrid.Visibility = Visibility.Visible;
			MissingDevicesGrid.Visibility = Visibility.Visible;
			UnknownDevicesGrid.Visibility = Visibility.Visible;
			FoundDevicesTreeView.Visibility = Visibility.Collapsed;
			MissingDevicesTreeView.Visibility = Visibility.Collapsed;
			UnknownDevicesTreeView.Visibility = Visibility.Collapsed;
		}
		private void TreeViewToogleButtonOnChecked(object sender, RoutedEventArgs e)
		{
			RawViewToggleButton.IsChecked = false;
			FoundDevicesGrid.Visibility = Visibility.Collapsed;
			MissingDevicesGrid.Visibility = Visibility.Collapsed;
			UnknownDevicesGrid.Visibility = Visibility.Collapsed;
			FoundDevicesTreeView.Visibility = Visibility.Visible;
			MissingDevicesTreeView.Visibility = Visibility.Visible;
			UnknownDevicesTreeView.Visibility = Visibility.Visible;
		}
	}
}
