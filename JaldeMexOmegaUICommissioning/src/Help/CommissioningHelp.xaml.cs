using System.Windows.Controls;

namespace JaldeMex.Omega.UI.Commissioning.Help
{
    /// <summary>
    /// Interaction logic for CommissioningHelp.xaml
    /// </summary>
    public partial class CommissioningHelp : UserControl
    {
        /// <summary>
        /// Code-behind for the help panel; its content is declared in the XAML.
        /// </summary>
        public CommissioningHelp()
        {
            InitializeComponent();
        }
    }
}
