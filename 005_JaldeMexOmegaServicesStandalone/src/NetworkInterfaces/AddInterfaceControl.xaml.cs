using System.Windows.Controls;

namespace JaldeMex.Omega.Services.Standalone.NetworkInterfaces
{
    public partial class AddInterfaceControl : UserControl
    {
        /// <summary>
        /// The layout holds a result label above a button area.
        /// </summary>
        public AddInterfaceControl()
        {
            InitializeComponent();
        }
    }
}
