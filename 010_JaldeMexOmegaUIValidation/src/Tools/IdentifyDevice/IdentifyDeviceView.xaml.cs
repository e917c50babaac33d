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
        }
    }
}
