using System.Windows;
using System.Windows.Controls;

namespace JaldeMex.Omega.UI.Commissioning
{
    /// <summary>
    /// Interaction logic for CommissioningView.xaml: the commissioning page. It hosts a
    /// CommissioningViewModel, whose constructor already ran the topology check and built the
    /// two device lists and their filters.
    /// </summary>
    public partial class CommissioningView : UserControl
    {
        public CommissioningView(CommissioningViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        public CommissioningViewModel ViewModel
        {
            get { return DataContext as CommissioningViewModel; }
        }

        /// <summary>
        /// The design and panel check runs each time the page is shown, so the status panel
        /// reflects changes made on the other screens.
        /// </summary>
        private void CommissioningView_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.DesignAndPanelStatusVM?.CheckDesignAndPanels();
        }
    }
}
