/*
 * A control that collapses itself whenever its DataContext changes and exposes a two-way
 * IsExpanded dependency property. Each change to IsExpanded also raises a plain IsExpandedChanged
 * event for code-behind listeners. Its OK status is read from a DesignAndPanelStatusViewModel, and
 * a missing view model counts as OK.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JaldeMex.Omega.UI.Commissioning
{
    /// <summary>
    /// Interaction logic for DesignAndPanelStatusView.xaml
    /// </summary>
    public partial class DesignAndPanelStatusView : UserControl
    {
        public DesignAndPanelStatusView()
        {
            InitializeComponent();
            this.DataContextChanged += DesignAndPanelStatus_DataContextChanged;
        }

        private void DesignAndPanelStatus_DataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // Goes through the property's change callback, so IsExpandedChanged fires when the
            // control was expanded at this point.
            this.IsExpanded = false;
        }

        public bool IsDesignAndPanelStatusOk
        {
            get
            {
                // A direct cast, so a DataContext of any other type throws InvalidCastException. A
                // null DataContext yields true.
                var vm = (DesignAndPanelStatusViewModel)DataContext;
                return vm != null ? vm.IsDesignAndPanelStatusOk : true;
            }
        }

        /// <summary>
        /// Defaults to false. It binds two-way by default, so a binding pushes collapse and expand
        /// changes back to its source without setting Mode.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(DesignAndPanelStatusView), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(RaiseIsExpandedChanged)));

        public bool IsExpanded
        {
            get { return (bool)this.GetValue(IsExpandedProperty); }
            set { this.SetValue(IsExpandedProperty, value); }
        }

        public event EventHandler IsExpandedChanged;

        /// <summary>
        /// WPF calls this static callback for every value change. The type check skips any other
        /// sender, and listeners receive the control as sender with empty EventArgs.
        /// </summary>
        private static void RaiseIsExpandedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (!(sender is DesignAndPanelStatusView me))
                return;

            me.IsExpandedChanged?.Invoke(sender, new EventArgs());
        }


    }
}
