using JaldeMex.Omega.Common.Controls.Themes;
using System.Windows;
using System.Windows.Controls;

namespace JaldeMex.Omega.UI.Dali.Controls
{
    /// <summary>
    /// Interaction logic for DaliGroupView.xaml
    /// </summary>
    public partial class DaliGroupView : UserControl
    {
        #region Constructor
        /// <summary>
        /// Constructor method for DaliGroupView.
        /// Initializes the component.
        /// </summary>
        public DaliGroupView()
        {
            // Runs before InitializeComponent, so anything it provides is in place while the XAML
            // is loaded.
            ThemesHelper.InitializeDesignTimeResources(this);
            InitializeComponent();
        }
        #endregion
    }
}
