/*
 * Binds a new PreferencesViewModel as DataContext each time the control is loaded and clears it on
 * unload, so reopening the view always gets a fresh view-model instance.
 */
using System.Windows;
using System.Windows.Controls;

namespace JaldeMex.Omega.Services.AppSettings.PreferencesView
{
  public partial class PreferencesView : UserControl
	{
    public PreferencesView()
    {
			InitializeComponent();

			this.Loaded += new RoutedEventHandler(PreferencesView_Loaded);
			this.Unloaded += new RoutedEventHandler(PreferencesView_Unloaded);
    }
		private void PreferencesView_Loaded(object sender, RoutedEventArgs e)
		{
			this.DataContext = new PreferencesViewModel();
		}

		private void PreferencesView_Unloaded(object sender, RoutedEventArgs e)
		{
			this.DataContext = null;
		}
	}
}
