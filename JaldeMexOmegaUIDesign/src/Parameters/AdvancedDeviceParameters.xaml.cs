namespace JaldeMex.Omega.UI.Design.Parameters
{
    using System.Windows;
    using System.Windows.Controls;
    using JaldeMex.Omega.Common.Controls;
    using JaldeMex.Omega.Common.Controls.Parameters;
    using JaldeMex.Omega.UI.Design.Domains;
    using Welsaria.Omega.Core.Design;
    using JaldeMex.Omega.UI.Design.OmegaProduct;

    /// <summary>
    /// Interaction logic for AdvancedDeviceParameters.xaml
    /// </summary>
    public partial class AdvancedDeviceParameters : UserControl
    {
        #region Fields

        /// <summary>
        /// The advanced parameter view model.
        /// </summary>
        private readonly AdvancedDeviceParameterViewModel _advancedParameterViewModel;

        /// <summary>
        /// The _focused product parameters.
        /// </summary>
        private ProductParameters _focusedProductParameters;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedDeviceParameters"/> class.
        /// </summary>
        /// <param name="selectedProduct">
        /// The selected Product.
        /// </param>
        /// <param name="selectedFloor">
        /// The selected Floor.
        /// </param>
        /// <param name="proc">
        /// The proc.
        /// </param>
        public AdvancedDeviceParameters(ProductViewModel selectedProduct, FloorViewModel selectedFloor, ActivationProcessor proc)
        {
            this.InitializeComponent();
            this._advancedParameterViewModel = new AdvancedDeviceParameterViewModel(selectedProduct, selectedFloor, proc);
            // The handlers cast DataContext back to this view model, so it must stay this type.
            this.DataContext = this._advancedParameterViewModel;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The grid_ request bring into view.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// RequestBringIntoViewEventArgs.
        /// </param>
        private void Grid_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled keeps it from bubbling to an enclosing ScrollViewer, so
            // focusing a field inside the grid does not scroll the panel.
            e.Handled = true;
        }

        /// <summary>
        /// The text box_ got focus.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox fcontrol))
            {
                return;
            }

            if (fcontrol.DataContext is ProductParameters)
            {
                // The parameter is remembered so that losing focus can still commit it if the
                // box's DataContext is no longer a ProductParameters by then.
                this._focusedProductParameters = (ProductParameters)fcontrol.DataContext;
            }
        }

        /// <summary>
        /// The text box_ lost focus.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as AdvancedDeviceParameterViewModel;

            TextBox control = sender as TextBox;

            if (control.DataContext is ProductParameters)
            {
                if (viewModel.ParamSelectionChanged.CanExecute(control.DataContext))
                {
                    viewModel.ParamSelectionChanged.Execute(control.DataContext);
                }
            }
            else if (this._focusedProductParameters != null)
            {
                // This is the fallback path: it commits the parameter captured on focus when the
                // box's own DataContext no longer holds one.
                if (viewModel.ParamSelectionChanged.CanExecute(this._focusedProductParameters))
                {
                    viewModel.ParamSelectionChanged.Execute(this._focusedProductParameters);
                }
            }

            // This is cleared after every focus loss so a stale parameter is never committed by a
            // later text box.
            this._focusedProductParameters = null;
        }

        /// <summary>
        /// The preset selection selection changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void PresetSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = (AdvancedDeviceParameterViewModel)this.DataContext;
            // CanExecute is checked with null, so the check does not depend on which preset was
            // chosen.
            if (viewModel.PresetSelectionChangedCanExecute(null))
            {
                // Only the newly chosen preset is passed on. A cleared selection adds nothing, so no
                // call is made.
                if (e.AddedItems.Count > 0)
                {
                    viewModel.PresetSelectionChangedExecute(e.AddedItems[0] as ComboItem);
                }
            }
        }

        /// <summary>
        /// The param_ selection changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void Param_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes raised while the control is still loading come from setting
            // initial values, not from the user, and are ignored.
            if (!IsLoaded)
            {
                return;
            }

            if (!(sender is ComboBox comboBox) || !(this.DataContext is AdvancedDeviceParameterViewModel viewModel))
            {
                return;
            }

            if (!(comboBox.DataContext is ProductParameters parameter))
            {
                return;
            }

            // Both lists must be non-empty. A first selection, which removes nothing, and a
            // cleared selection, which adds nothing, are not sent.
            if (e.AddedItems.Count == 0 || e.RemovedItems.Count == 0)
            {
                return;
            }

            if (viewModel.ParamSelectionChangedCanExecute(parameter))
            {
                viewModel.ParamSelectionChanged.Execute(parameter);
            }
        }

        #endregion Methods
    }
}
