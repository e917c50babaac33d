using System.Windows;
using System.Windows.Controls;

namespace JaldeMex.Omega.UI.Validation.Tools.IdentifyDevice
{
    /// <summary>
    /// Interaction logic for IdentifyDeviceView.xaml; its DataContext is the IdentifyDeviceViewModel
    /// the Validation screen shows.
    /// </summary>
    public partial class IdentifyDeviceView : UserControl
    {
        public IdentifyDeviceView()
        {
            InitializeComponent();
            IsVisibleChanged += OnIsVisibleChanged;
        }

        /// <summary>
        /// Hiding the tool (another tool or screen shown) stops listening to the bus.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue && DataContext is IdentifyDeviceViewModel viewModel)
            {
                viewModel.BusMessagesIdentificationViewModel.LeaveView();
            }
        }
    }
}
