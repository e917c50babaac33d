/*
 * Code-behind for the addressing view. It sets the supplied commissioning view model as the data
 * context and keeps the selected list item scrolled into view. It opens clicked hyperlinks through
 * the shell, and attaches the selected device's report to a flow document viewer only while that
 * viewer is loaded.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;

namespace JaldeMex.Omega.UI.Commissioning.Addressing
{
    public partial class AddressingView
    {
        private AddressingViewModel viewModel;

        public AddressingViewModel ViewModel
        {
            get { return viewModel; }
            set { viewModel = value; }
        }

        public AddressingView(CommissioningViewModel commissioningVM)
        {
            InitializeComponent();
            // XAML bindings resolve against the commissioning view model, not against the
            // AddressingViewModel held in the field.
            DataContext = commissioningVM;
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListViewForSelectedItems.ScrollIntoView(ListViewForSelectedItems.SelectedItem);
        }
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Without UseShellExecute, Process.Start would try to run the URI as an executable
            // instead of opening the default handler.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri){UseShellExecute = true});
            // Marking the event handled stops the hyperlink's own navigation.
            e.Handled = true;
        }
        /// <summary>
        /// A FlowDocument can be hosted by only one viewer, so the report is bound on load and
        /// released again on unload.
        /// </summary>
        private void FlowDocumentScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as FlowDocumentScrollViewer).SetBinding(FlowDocumentScrollViewer.DocumentProperty, new Binding("SelectedDeviceToCommission.Report"));
        }

        private void FlowDocumentScrollViewer_Unloaded(object sender, RoutedEventArgs e)
        {
            (sender as FlowDocumentScrollViewer).Document = null;
        }
    }
}
