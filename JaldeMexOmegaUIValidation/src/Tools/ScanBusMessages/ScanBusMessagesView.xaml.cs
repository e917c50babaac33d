using NLog;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.UI.Validation.Resources;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JaldeMex.Omega.UI.Validation.Tools.ScanBusMessages
{
    /// <summary>
    /// Logica di interazione per ScanBusMessagesView.xaml
    /// </summary>
    public partial class ScanBusMessagesView : UserControl
    {
        private ScanBusMessagesViewModel viewModel;

        public ScanBusMessagesView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
            this.IsVisibleChanged += OnIsVisibleChanged;
        }

        /// <summary>
        /// If current page is hide the scan finish
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="dependencyPropertyChangedEventArgs"></param>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Hiding the view stops a running scan. LeaveView returns at once when nothing is
            // scanning.
            if (!(bool)dependencyPropertyChangedEventArgs.NewValue)
                viewModel.LeaveView();
        }

        /// <summary>
        /// On load perform event handlers
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="routedEventArgs"></param>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // DataContext must already be a ScanBusMessagesViewModel when the control loads,
            // otherwise the cast throws.
            this.viewModel = (ScanBusMessagesViewModel)this.DataContext;
            // The handler is attached to the collection instance present at load. A collection
            // assigned later through the ScanBusMessages setter is not followed.
            this.viewModel.ScanBusMessages.CollectionChanged += ScanBusMessagesOnCollectionChanged;
        }

        /// <summary>
        /// Check and update auto scroll while new packages are arriving
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="notifyCollectionChangedEventArgs"></param>
        private void ScanBusMessagesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            if (this.ScanBusMessagesDataGrid.Items.Count > 0)
            {
                // Expects the grid's first visual child to be a Decorator wrapping the
                // ScrollViewer; with another template nothing scrolls. Every change scrolls to the
                // end, including Clear.
                if ((VisualTreeHelper.GetChild(this.ScanBusMessagesDataGrid, 0) is Decorator decorator))
                {
                    if (decorator.Child is ScrollViewer scrollViewer)
                    {
                        scrollViewer.ScrollToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// Cleanup of event handlers
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="routedEventArgs"></param>
        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Detaches from the same collection instance so an unloaded view is no longer called
            // on changes.
            this.viewModel.ScanBusMessages.CollectionChanged -= ScanBusMessagesOnCollectionChanged;
        }
    }
}
