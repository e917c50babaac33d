using System.Windows.Controls;

namespace JaldeMex.Omega.Services.Standalone.NetworkInterfaces
{
    public partial class AddInterfaceControl : UserControl
    {
        /// <summary>
        /// The form's fields above the result text (validation message and test result) and
        /// the test-connection, OK and Cancel buttons.
        /// </summary>
        public AddInterfaceControl()
        {
            InitializeComponent();
        }
    }
}
