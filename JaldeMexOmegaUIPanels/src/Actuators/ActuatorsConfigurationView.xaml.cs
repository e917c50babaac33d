/*
 * Runs the actuator configuration screen as a WPF user control: it builds its view model from the
 * installation, building, floors, panels and spare count, and uses it as the data context. Loads
 * move by drag and drop between three sources, tagged in the DataObject "source" entry as
 * "catalog", "panel" (the semi-automatic list) or "channel", and each drop handler dispatches on
 * that tag to the view model's add and remove methods. During a drag, a DragDropAdorner in the
 * adorner layer of ContainerGrid follows the cursor, and it is cleared on drop or when the mouse
 * re-enters with the left button up. Loaded subscribes to catalog and not-connected-load messages
 * and opens a toaster window, and Unloaded undoes both, so Loaded must run first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Model;
using JaldeMex.Omega.Common.Controls.Adorners;
using JaldeMex.Omega.Common.Controls.Catalog;
using JaldeMex.Omega.Common.Controls.Toaster;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.Events;
using JaldeMex.Omega.UI.Panels.Domains;
using JaldeMex.Omega.UI.Panels.ActuatorCatalog;
using JaldeMex.Omega.UI.Panels.Resources;

namespace JaldeMex.Omega.UI.Panels.Actuators
{
    /// <summary>
    /// Interaction logic for ActuatorsConfigurationView.xaml
    /// </summary>
    public partial class ActuatorsConfigurationView : UserControl, IDragDropAdornerSupport
    {
        #region Private Fields
        #region Event Aggregator Subscriptions
        /// <summary>
        /// The tokens are kept so that Unloaded can unsubscribe exactly the handlers that Loaded
        /// registered.
        /// </summary>
        private Subscription<UpdateActuatorCatalogEventMessage> updateActuatorCatalogToken;
        private Subscription<UpdateNotConnectedLoadsEventMessage> updateNotConnectedLoadsToken;
        #endregion

        /// <summary>
        /// Created once in the constructor, it serves as both the DataContext and the target of
        /// every drop operation.
        /// </summary>
        private readonly ActuatorsConfigurationViewModel actuatorConfViewModel;
        /// <summary>
        /// The drag image currently shown, or null when none is shown; MouseEnter and DragOver test
        /// it for null.
        /// </summary>
        private DragDropAdorner adorner;
        /// <summary>
        /// This is only assigned in Loaded, so AddAdorner, SetAdorner, RemoveAdorner and DragOver
        /// depend on Loaded having run.
        /// </summary>
        private AdornerLayer adornerLayer;
        /// <summary>
        /// Created in Loaded and closed in Unloaded; Thumb_Drop uses it to show the
        /// incompatible-load warning.
        /// </summary>
        private ToasterWindow toasterWindow;

        #endregion

        #region Public Constructor

        /// <summary>
        /// Initializes a new instance of the ActuatorsConfigurationView class
        /// </summary>
        public ActuatorsConfigurationView(Installation installation, Domain defaultBuilding, IList<OmegaFloor> floors, ObservableCollection<Domains.Panel> panels, int preferenceSpares)
        {
            // The DataContext is set before InitializeComponent, so XAML bindings resolve against
            // the view model as the tree is built.
            actuatorConfViewModel = new ActuatorsConfigurationViewModel(installation, defaultBuilding, floors, panels, preferenceSpares);
            DataContext = this.actuatorConfViewModel;
            InitializeComponent();
            // A drop anywhere on the control removes the drag image, whichever child handled the
            // drop.
            this.Drop += ActuatorsConfigurationView_Drop;
            this.MouseEnter += ActuatorsConfigurationView_MouseEnter;
            // Loaded and Unloaded can each fire again if the control is detached and reattached;
            // every Loaded creates new subscriptions and a new toaster, and every Unloaded
            // releases them.
            this.Loaded += this.ActuatorsConfigurationView_Loaded;
            this.Unloaded += ActuatorsConfigurationView_Unloaded;
        }

        #endregion



        #region Private Events & Methods 
        void ActuatorsConfigurationView_Unloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Unsubscribing stops the aggregator from calling the view model once the control has
            // left the tree.
            EventAggregator.Instance.UnSubscribe(updateActuatorCatalogToken);
            EventAggregator.Instance.UnSubscribe(updateNotConnectedLoadsToken);
            // The reference is cleared after closing, so the next Loaded creates a fresh window.
            this.toasterWindow.Close();
            this.toasterWindow = null;
        }

        private void ActuatorsConfigurationView_Loaded(object sender, RoutedEventArgs e)
        {
            // The layer is looked up here rather than in the constructor because an element only
            // finds an adorner layer once it is in a loaded visual tree.
            adornerLayer = AdornerLayer.GetAdornerLayer(this.ContainerGrid);
            // The view model methods are passed directly as handlers, so each published message
            // updates the catalog or the not-connected loads.
            updateActuatorCatalogToken = EventAggregator.Instance.Subscribe<UpdateActuatorCatalogEventMessage>(actuatorConfViewModel.UpdateCatalog);
            updateNotConnectedLoadsToken = EventAggregator.Instance.Subscribe<UpdateNotConnectedLoadsEventMessage>(actuatorConfViewModel.UpdateNotConnectedLoads);
            this.toasterWindow = new ToasterWindow();
            this.toasterWindow.Show();
        }

        private void ActuatorsConfigurationView_MouseEnter(object sender, MouseEventArgs e)
        {
            // A drag that ended outside this control leaves its adorner behind; re-entering with
            // the left button released clears it.
            if (e.LeftButton == MouseButtonState.Released && this.adorner != null)
            {
                RemoveAdorner();
            }
        }

        private void ActuatorsConfigurationView_Drop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
        }
        public void AddAdorner(Adorner newAdorner)
        {
            // Only DragDropAdorner is accepted, because DragOver calls UpdatePosition on it; any
            // other type throws NotSupportedException.
            DragDropAdorner dragDropadorner = newAdorner as DragDropAdorner;
            if (dragDropadorner == null)
            {
                throw new NotSupportedException("Adorners that are not of type DragDropAdorner are not supported.");
            }
            adorner = dragDropadorner;
            adornerLayer.Add(adorner);
        }

        /// <summary>
        /// The control itself is the element that drag images are drawn over.
        /// </summary>
        public UIElement GetUIElement()
        {
            return this;
        }

        /// <summary>
        /// Works like AddAdorner without the type check; the callers in this class pass a
        /// DragDropAdorner directly.
        /// </summary>
        public void SetAdorner(DragDropAdorner newAdorner)
        {
            this.adorner = newAdorner;
            this.adornerLayer.Add(this.adorner);
        }

        /// <summary>
        /// This may be called with no adorner shown; the field is reset to null either way, which
        /// is the state MouseEnter and DragOver check.
        /// </summary>
        public void RemoveAdorner()
        {
            if (this.adorner != null)
            {
                adornerLayer.Remove(this.adorner);
            }
            this.adorner = null;
        }



        /// <summary>
        /// Carousel navigation
        /// Allow to nagivate --> and <--
        /// </summary>
        #region  FloorCarousel NavigationManagement

        private void FloorCarouselPreviousButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty carousel does nothing. Otherwise index 0 wraps to the last item; for
            // example, with 4 floors, 0 becomes 3.
            if (FloorsCarousel.HasItems)
            {
                if (FloorsCarousel.SelectedIndex == 0)
                { FloorsCarousel.SelectedIndex = FloorsCarousel.Items.Count - 1; }
                //"<--" If the first tab is selected, then the last will be displayed
                else { FloorsCarousel.SelectedIndex--; }
            }
        }

        private void FloorCarousselNextButton_Click(object sender, RoutedEventArgs e)
        {
            if (FloorsCarousel.HasItems)
            {

                // The last index wraps to 0, and any other index moves up by one; for example,
                // with 4 floors, 3 becomes 0 and 1 becomes 2.
                if (FloorsCarousel.Items.Count - 1 == FloorsCarousel.SelectedIndex)
                { FloorsCarousel.SelectedIndex = 0; } //"-->" If the last tab is selected, then the first will be displayed
                else { FloorsCarousel.SelectedIndex++; }
            }
        }
        #endregion


        /// <summary>
        /// PanelCarousel navigation
        /// Allow to nagivate --> and <-- and reset the state of the controlls
        /// </summary>
        #region PanelCarousel NavigationManagement
        private void PanelCarouselPreviousButton_Click(object sender, RoutedEventArgs e)
        {
            if (PanelCarousel.HasItems)
            {
                // This wraps around the same way as the floor carousel: the first panel goes to
                // the last one.
                if (PanelCarousel.SelectedIndex == 0)
                {
                    PanelCarousel.SelectedIndex = PanelCarousel.Items.Count - 1;
                    //"<--" If the first tab is selected, then the last will be displayed
                }
                else
                {
                    PanelCarousel.SelectedIndex--;
                }
                // After the panel changes, the actuator expanders go back to their initial state
                // and the actuator list scrolls to the top, so the new panel does not keep the
                // previous one's expansion or scroll position.
                this.actuatorConfViewModel.ActuatorsExpandInitState();
                this.SetScrollbarToTop(PanelCarousel, "ActuatorScrollViewer");
            }
        }

        private void PanelsCarouselNextButton_Click(object sender, RoutedEventArgs e)
        {
            if (PanelCarousel.HasItems)
            {

                // This wraps around like the previous button: the last panel goes to index 0, and
                // the view state is then reset the same way.
                if (PanelCarousel.Items.Count - 1 == PanelCarousel.SelectedIndex)
                {
                    PanelCarousel.SelectedIndex = 0; //"-->" if last tab is selected then the first will be displayed
                }
                else { PanelCarousel.SelectedIndex++; }
                this.actuatorConfViewModel.ActuatorsExpandInitState();
                this.SetScrollbarToTop(PanelCarousel, "ActuatorScrollViewer");
            }
        }
        /// <summary>
        /// Searches the visual tree depth first and returns the first element of type T whose Name
        /// matches, or null when no element matches or the parent has no children.
        /// </summary>
        private T FindVisualChildByName<T>(DependencyObject parent, string name) where T : FrameworkElement
        {
            T child = default(T);
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child_local = VisualTreeHelper.GetChild(parent, i);
                child = child_local as T;
                // An element of the right type with a different name is still searched into, so a
                // matching descendant can be found beneath it.
                if (child == null || child.Name != name)
                {
                    child = FindVisualChildByName<T>(child_local, name);
                    if (child != null) break;
                }
                else
                    break;
            }

            return child;
        }



        private void SetScrollbarToTop(TabControl panelCarousel, string scrollViewerName)
        {
            // If no ScrollViewer with that name is found under the tab control, nothing is
            // scrolled.
            var scrollViewer = FindVisualChildByName<ScrollViewer>(panelCarousel, scrollViewerName);
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToHome();

            }
        }

        #endregion

        /// <summary>
        /// Change the mouse icon to a Hand when mouse hover the textBlock to edit the panelName
        /// </summary>
        private void TextBlockToEditPanelName_MouseEnter(object sender, MouseEventArgs e)
        {
            // The cursor is set on the whole control rather than the TextBlock, so MouseLeave has
            // to restore the Arrow cursor.
            this.Cursor = Cursors.Hand;
        }
        private void TextBlockToEditPanelName_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// A drop onto the semi-automatic zone adds the load to the list and then removes it from
        /// its source; the elapsed time is written to the console.
        /// </summary>
        private void SemiAutomaticDropZone_Drop(object sender, DragEventArgs e)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            var data = e.Data as DataObject;
            // Drops that do not carry a DataObject are ignored.
            if (data == null) { return; }

            // The "Product" entry must be a LoadsProductViewModel or absent; any other type would
            // make this cast throw.
            var load = (LoadsProductViewModel)data.GetData("Product");

            if (load != null)
            {
                // The load is added before it is removed from its source, and the add is skipped
                // when no product was dragged.
                this.actuatorConfViewModel.AddLoadToLoadList(load);
            }

            var source = data.GetData("source");
            var channelOrigin = (ChannelContainer)data.GetData("channelOrigin");
            if (source != null)
            {
                // Only the "channel" and "catalog" tags cause a removal; "panel" and any other tag
                // do nothing more here.
                switch (source.ToString())
                {
                    case "channel":
                        if (channelOrigin != null)
                        {
                            // A load dragged from a channel is taken off that originating channel.
                            this.actuatorConfViewModel.RemoveDeviceFromChannel(channelOrigin);
                        }
                        break;
                    case "catalog":
                        this.actuatorConfViewModel.RemoveDeviceFromCatalog(load);
                        break;
                    default:
                        break;

                }
            }
            stopWatch.Stop();
            Console.WriteLine("=== SemiAutomaticDropZone_Drop {0} ms", stopWatch.ElapsedMilliseconds);
        }
        /// <summary>
        /// Called when load is selected to be dragged in the panel list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DraggedLoad_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The sender is the list item, and its DataContext is the load being dragged.
            FrameworkElement container = (FrameworkElement)sender;

            LoadsProductViewModel loadProduct = (LoadsProductViewModel)container.DataContext;
            DataObject data = new DataObject("Product", loadProduct);
            // The "panel" tag tells drop targets to remove the load from the semi-automatic list.
            data.SetData("source", "panel");



            // Any leftover adorner is cleared before a new one is created.
            RemoveAdorner();

            // A snapshot of the item is used as the drag image; if the capture returns null, no
            // drag starts at all.
            FrameworkElement captureDeltaOutline = BitmapHelpers.CaptureVisual(container, new Rect(0, 0, container.ActualWidth, container.ActualHeight));
            if (captureDeltaOutline == null) { return; }

            captureDeltaOutline.Opacity = 0.8;
            captureDeltaOutline.Width = container.ActualWidth;
            captureDeltaOutline.Height = container.ActualHeight;

            DragDropAdorner dropAdorner = new DragDropAdorner(this, captureDeltaOutline, true);
            SetAdorner(dropAdorner);

            // DoDragDrop blocks until the drop completes or is cancelled, and it offers only the
            // Move effect.
            DragDrop.DoDragDrop(container, data, DragDropEffects.Move);
        }
        /// <summary>
        /// Manages the position of the drag-drop watermark image associated with the cursor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ActuatorsConf_DragOver(object sender, DragEventArgs e)
        {
            if (this.adorner != null)
            {
                // The position is taken relative to ContainerGrid, whose adorner layer holds the
                // image, and the layer is then told to re-render.
                Point position = e.GetPosition(this.ContainerGrid);
                this.adorner.UpdatePosition(position);
                adornerLayer.Update(this.adorner.AdornedElement);
            }
        }
        /// <summary>
        /// Applies a drop onto a channel according to where the load came from, returning any load
        /// it displaces.
        /// </summary>
        private void RemoveChannelFromSource(string selector, ChannelContainer originChannel, ChannelContainer channel, LoadsProductViewModel loadProduct)
        {
            switch (selector)
            {
                case "panel":
                    {
                        // From the panel: a load already in the target channel goes back to the
                        // catalog, then the dragged load leaves the semi-automatic list and goes
                        // into the channel.
                        if (channel.LoadAdded != null)
                        {
                            actuatorConfViewModel.AddDevicetoCatalog(channel.LoadAdded);
                            actuatorConfViewModel.RemoveDeviceFromSemiAutoPanel(loadProduct);
                            actuatorConfViewModel.AddDeviceToActuator(loadProduct, channel);
                        }
                        else
                        {
                            actuatorConfViewModel.RemoveDeviceFromSemiAutoPanel(loadProduct);
                            actuatorConfViewModel.AddDeviceToActuator(loadProduct, channel);
                        }
                        break;
                    }

                case "channel":
                    {
                        // Between channels, dropping onto the same channel or without an origin
                        // does nothing.
                        if (originChannel != null && channel != originChannel)
                        {
                            // If the target is occupied, the two loads swap: the target's load
                            // goes into the origin channel, and the dragged load goes into the
                            // target.
                            if (channel.LoadAdded != null)
                            {
                                actuatorConfViewModel.AddDeviceToActuator(channel.LoadAdded, originChannel);
                                actuatorConfViewModel.AddDeviceToActuator(loadProduct, channel);
                            }
                            else
                            {
                                // If the target is empty, the origin is cleared and the load is
                                // placed, but only when the origin still holds a load.
                                if (originChannel.LoadAdded != null)
                                {
                                    actuatorConfViewModel.RemoveDeviceFromChannel(originChannel);
                                    actuatorConfViewModel.AddDeviceToActuator(loadProduct, channel);
                                }
                            }
                        }
                        break;
                    }

                case "catalog":
                    {
                        // From the catalog: an occupant goes back to the catalog, and the dragged
                        // load is placed in the channel and removed from the catalog.
                        if (loadProduct != null)
                        {
                            if (channel.LoadAdded != null)
                            {
                                this.actuatorConfViewModel.AddDevicetoCatalog(channel.LoadAdded);
                                this.actuatorConfViewModel.AddDeviceToActuator(loadProduct, channel);
                                this.actuatorConfViewModel.RemoveDeviceFromCatalog(loadProduct);
                            }
                            else
                            {
                                this.actuatorConfViewModel.AddDeviceToActuator(loadProduct, channel);
                                this.actuatorConfViewModel.RemoveDeviceFromCatalog(loadProduct);
                            }
                        }
                        break;
                    }

            }
        }
        private void Thumb_Drop(object sender, DragEventArgs e)
        {

            DataObject data = e.Data as DataObject;
            if (data == null) { return; }

            // The drop target's DataContext is the channel that receives the load.
            ChannelContainer channel = (ChannelContainer)((FrameworkElement)sender).DataContext;
            LoadsProductViewModel loadProduct = (LoadsProductViewModel)data.GetData("Product");

            var selector = data.GetData("source");
            var originChannel = (ChannelContainer)data.GetData("channelOrigin");

            if (selector != null)
            {
                // The status starts as UNKNOWN and stays non-compliant when the load, channel or
                // function is missing, so those drops also end in the warning toast.
                ConnectabilityStatus isConnectable = ConnectabilityStatus.UNKNOWN;

                BusFunction adaptFunctionToPowerDevice = null;
                bool isConverted = false;
                if (loadProduct != null && channel != null && channel.Function != null)
                {
                    isConnectable = PowerDesigner.IsConnectable(loadProduct.Load, channel.Function, false);
                    if (isConnectable != ConnectabilityStatus.COMPLIANT)
                    {
                        // When the load does not fit the channel's function, an adapted function
                        // is requested; any exception counts as no adaptation.
                        try
                        {
                            adaptFunctionToPowerDevice = PowerDesigner.AdaptFunctionToPowerDevice(channel.Function, loadProduct.Load);
                        }
                        catch (Exception)
                        {
                            adaptFunctionToPowerDevice = null;
                        }
                        // An adaptation counts only if it produces a function with a different Id,
                        // and connectability is then checked again against that function.
                        if (adaptFunctionToPowerDevice != null && adaptFunctionToPowerDevice.Id != channel.Function.Id)
                        {
                            isConverted = true;
                            isConnectable = PowerDesigner.IsConnectable(loadProduct.Load, adaptFunctionToPowerDevice, false);
                        }

                    }

                    if (isConnectable == ConnectabilityStatus.COMPLIANT)
                    {
                        if (isConverted)
                        {
                            var actuator = channel.ParentActuator;

                            // The old list is kept so it can be compared after the rebuild; old
                            // channels whose Identity still exists are removed from it, leaving
                            // only channels that disappeared.
                            var oldChannelList = actuator.ChannelList;

                            // Refresh the list of available channels
                            actuator.RefreshChannelList();
                            actuator.InitializeChannels();
                            actuatorConfViewModel.ApplyCurrentOrder();

                            // Find the channels to restore in the catalog
                            foreach (ChannelContainer c in actuator.ChannelList)
                            {
                                foreach (ChannelContainer o in oldChannelList)
                                {
                                    if (c.Identity == o.Identity)
                                    {
                                        oldChannelList.Remove(o);
                                        break;
                                    }
                                }
                            }

                            // Restore the loads in the catalog
                            foreach (ChannelContainer c in oldChannelList)
                            {
                                if (c.LoadAdded != null)
                                {
                                    actuatorConfViewModel.AddDevicetoCatalog(c.LoadAdded);
                                }
                            }

                            // Find the adapted channel
                            foreach (ChannelContainer c in actuator.ChannelList)
                            {
                                if (c.Identity == adaptFunctionToPowerDevice.Id)
                                {
                                    channel = c;
                                    break;
                                }
                            }
                            channel.Identity = adaptFunctionToPowerDevice.Id;
                            channel.Function = adaptFunctionToPowerDevice;
                        }
                        // The move runs only for a compliant drop, whether the channel was
                        // converted or not.
                        RemoveChannelFromSource(selector.ToString(), originChannel, channel, loadProduct);
                    }
                }
                // Every non-compliant outcome, including a missing load, channel or function,
                // shows the warning toast.
                if (isConnectable != ConnectabilityStatus.COMPLIANT)
                {
                    this.toasterWindow.NewToast(Criticity.Warning, Resources_Panel.toastTitleIncompatibleLoad, Resources_Panel.toastMsgincompatibleLoad);

                }
            }
        }
        private void Thumb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement container = (FrameworkElement)sender;
            ChannelContainer channel = (ChannelContainer)container.DataContext;
            ImageSource adornerImage = null;


            DataObject data = null;

            // Pressing on an empty channel starts no drag.
            if (channel != null && channel.LoadAdded != null)
            {
                data = new DataObject("Product", channel.LoadAdded);
                adornerImage = channel.LoadAdded.IconMediumSource;
            }
            if (data != null)
            {
                data.SetData("source", "channel");
                // The origin channel travels with the data so that drop targets can clear it or
                // swap loads with it.
                data.SetData("channelOrigin", channel);

                // A load without a medium icon is still dragged, just without an image.
                if (adornerImage != null)
                {
                    RemoveAdorner();
                    Image dragImage = new Image() { Source = adornerImage };
                    dragImage.Opacity = 0.8;
                    // The image is sized to its source's own width and height.
                    dragImage.Width = dragImage.Source.Width;
                    dragImage.Height = dragImage.Source.Height;


                    DragDropAdorner dropAdorner = new DragDropAdorner(this, dragImage, true);
                    SetAdorner(dropAdorner);

                }
                DragDrop.DoDragDrop(container, data, DragDropEffects.Move);
            }

        }

        /// <summary>
        /// Puts a dropped load back into the catalog and removes it from its source; drops that
        /// come from the catalog itself, or carry no tag, are ignored.
        /// </summary>
        private void CatalogControl_Drop(object sender, DragEventArgs e)
        {
            var data = e.Data as DataObject;
            if (data == null)
            {
                return;
            }

            var selector = data.GetData("source");
            if (selector == null || selector.ToString() == "catalog")
            {
                return;
            }
            var loadProduct = (LoadsProductViewModel)data.GetData("Product");

            if (loadProduct != null)
            {
                // The load is added to the catalog before it is removed from the panel list or its
                // channel.
                actuatorConfViewModel.AddDevicetoCatalog(loadProduct);

                if (actuatorConfViewModel != null)
                {
                    var channelOrigin = (ChannelContainer)data.GetData("channelOrigin");

                    switch (selector.ToString())
                    {
                        case "panel":
                            {
                                actuatorConfViewModel.RemoveDeviceFromSemiAutoPanel(loadProduct);

                                break;
                            }
                        case "channel":
                            {
                                if (channelOrigin != null)
                                {
                                    actuatorConfViewModel.RemoveDeviceFromChannel(channelOrigin);
                                }
                                break;
                            }
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Expander functions in charge of the initial state of the actuators
        /// </summary>
        private void Expander_OnExpanded(object sender, RoutedEventArgs e)
        {
            // Expansion and collapse are forwarded to the view model as true and false.
            this.actuatorConfViewModel.ActuatorsExpandStateUpdate(true);
        }

        private void Expander_OnCollapsed(object sender, RoutedEventArgs e)
        {
            this.actuatorConfViewModel.ActuatorsExpandStateUpdate(false);
        }

        private void UserGuideClick(object sender, RoutedEventArgs e)
        {
            // The sender is expected to be a Hyperlink; the URI is opened only when it is present
            // and not empty.
            Hyperlink link = (Hyperlink)sender;
            if (link != null && link.NavigateUri != null)
            {
                string url = link.NavigateUri.ToString();
                try
                {
                    if (!string.IsNullOrEmpty(url))
                    {
                        // UseShellExecute makes the shell open the URL with its default handler.
                        ProcessStartInfo pinfo = new ProcessStartInfo()
                        {
                            FileName = url,
                            UseShellExecute = true
                        };
                        Process.Start(pinfo);
                    }
                }
                catch (System.ComponentModel.Win32Exception noBrowser)
                {
                    // A Win32Exception is shown only for this one error code; other codes are
                    // ignored without a message.
                    if (noBrowser.ErrorCode == -2147467259)
                        MessageBox.Show(noBrowser.Message);
                }
                catch (Exception other)
                {
                    MessageBox.Show(other.Message);
                }
            }
            // The event is marked handled so that it stops routing beyond this handler.
            e.Handled = true;
        }
        #endregion
    }
}
