/*
 * Hosts the plan editor: it builds a DesignViewModel from the project, catches routed events
 * raised by canvas children (channels, products, links, zones, selection), and manages zoom,
 * scroll offsets, panning, keyboard shortcuts, scene-mode channel clicks, report screenshots and
 * the rectangle-zone tool. Zoom runs one way: code sets DesignOptions.Zoom, OnZoomChanged calls
 * ApplyZoom to size Backdrop and DesignCanvas, keeps the anchor point in place, and writes the
 * zoom into the selected floor. The selected floor also stores HorizontalOffset and
 * VerticalOffset, which SetFloorOffset writes and ApplyWorkspaceOffset reads back.
 * Workspace_Loaded runs the one-time load; OnLoaded and OnUnloaded create and release the event
 * subscriptions and the toaster window.
 */
using NLog;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Controls.Adorners;
using JaldeMex.Omega.Common.Controls.Toaster;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.Events;
using JaldeMex.Omega.Services.ProjectManagement;
using JaldeMex.Omega.UI.Design.Catalog;
using JaldeMex.Omega.UI.Design.Controls;
using JaldeMex.Omega.UI.Design.Controls.LinkAutoConnect;
using JaldeMex.Omega.UI.Design.Domains;
using JaldeMex.Omega.UI.Design.OmegaProduct;
using JaldeMex.Omega.UI.Design.Scene;
using JaldeMex.Omega.UI.Design.Scene.Catalog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Linq;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CatalogViewModel = JaldeMex.Omega.Common.Controls.Catalog.CatalogViewModel;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using ToasterWindow = JaldeMex.Omega.Common.Controls.Toaster.ToasterWindow;

namespace JaldeMex.Omega.UI.Design
{
    /// <summary>
    ///     Interaction logic for DesignView.xaml
    /// </summary>
    public partial class DesignView : UserControl, IDragDropAdornerSupport
    {
        #region Fields

        /// <summary>
        /// Canvas width at zoom 1 when the selected floor has no plan; ApplyZoom multiplies it by
        /// the zoom, so zoom 0.5 gives 960 and, with the height below, a 960×720 canvas.
        /// </summary>
        public const int DefaultCanvasWidth = 1920;

        public const int DefaultCanvasHeight = 1440;

        public const int minZoneSurface = 1000;

        private readonly ProjectMetadata projectMetadata;
        private readonly Project project;
        private readonly ProjectTypeEnum projectType;

        /// <summary>
        /// Each Ctrl+wheel notch multiplies or divides the zoom by this factor: 1.0 becomes 1.26,
        /// then 1.5876, and three notches in give about 2.0 because 1.26³ ≈ 2.0004.
        /// </summary>
        private const double multiplicativeZoomIncrement = 1.26;
        private bool isZoneSelected;
        /// <summary>
        /// Set when the rectangle-zone tool starts.
        /// </summary>
        private bool modeRectangle;
        private Point startPoint;
        private Point endPoint;
        /// <summary>
        /// While a link line is being drawn (non-null), a press on the plan does not start panning
        /// and a channel click does not open its parameters.
        /// </summary>
        private Line newLine;
        /// <summary>
        /// Preview rectangle added to DesignCanvas while a zone is drawn; AbortRectangle removes it
        /// from the canvas and sets it back to null.
        /// </summary>
        private Rectangle selectedRectangle;
        private Polygon selectedPolygon;
        private List<Point> newPolygonPoints;
        /// <summary>
        /// Dragging state for the plan: lastDragPoint further down is non-null only while a pan is
        /// in progress, from the press on the bare plan until the mouse is released.
        /// </summary>
        private bool polygonFinished;
        private AdornerLayer adornerLayer;
        private DragDropAdorner adorner;
        private bool canMoveMapHorizontallyWhileDragging;
        private readonly DesignViewModel designViewModel;
        private ToasterWindow toasterWindow;
        /// <summary>
        /// Workspace-relative mouse position at the last pan step; null when no pan is in progress.
        /// </summary>
        private Point? lastDragPoint;

        /// <summary>
        /// Channel control involved in the current connection.
        /// </summary>
        private ProductChannelControl selectedConnector;

        /// <summary>
        /// Event-aggregator subscriptions taken in OnLoaded and released in OnUnloaded.
        /// </summary>
        private Subscription<UpdateThirdPartyCatalogEventMessage> updateThirdPartyCatalogToken;
        private Subscription<UpdateSelectedItemEventMessage> updateSelectedItemToken;

        private ModalDialogWindow _sceneHelpWindow;
        private ModalDialogWindow _catalogHelpWindow;
        private Point? straightLinePolygonPreviousPoint;
        /// <summary>
        /// Read by OnZoomChanged to choose its anchor: the mouse position when true, the viewport
        /// centre when false.
        /// </summary>
        private bool isZoomChangeCausedByMousewheel;
        /// <summary>
        /// While true, Ctrl+V does not start another paste.
        /// </summary>
        private bool pasteInProgress;
        private TranslateTransform previewRectangleTranslateTransform;
        private TranslateTransform previewPolygonTranslateTransform;
        private TranslateTransform previewRectangleMultiProductTranslateTransform;
        private TranslateTransform productImageTranslateTransform;
        private bool productImageFilled;
        private bool previewRectangleImageFilled;
        private bool previewPolygonImageFilled;
        private bool previewRectangleMultiProductFilled;
        private double previewRectangleMultiProductWidth;
        private double previewRectangleMultiProductHeight;
        private double previewRectangleWidth;
        private double previewRectangleHeight;
        private PointCollection previewPolygonPoints;
        private Point? mouseDownPosition;
        private double[] maxXmaxYmultiMove;
        private bool multiDragStarted;
        private bool singleDragStarted;
        /// <summary>
        /// When non-null during a floor switch, the parameters panel is not cleared, as it is while
        /// a multi-floor link is being created.
        /// </summary>
        private ChannelViewModel firstMember;
        private ChannelViewModel secondMember;
        private Shape hitConnector;
        private LinkViewModel nodeBeingDraggedVM;
        private UserControl nodeBeingDraggedControl;
        private Point nodeBeingDraggedOriginalPosition;
        private FloorViewModel firstFloor;
        private Point rootPointFirstFloor;
        private Point rootPointSecondFloor;
        private bool mouseDown;
        private double mouseDownPosX;
        private double mouseDownPosY;

        /// <summary>
        /// Plan width used for zoom sizing: Plan.Width when IsOldZoomVersion() is true, otherwise
        /// Plan.PixelWidth. It dereferences SelectedFloor and Plan directly, so ApplyZoom and
        /// ApplyDisplay check Plan for null before reading it.
        /// </summary>
        public double FloorPlanWidth
        {
            get
            {
                FloorViewModel currentFloorViewModel = designViewModel.SelectedFloor;
                if (IsOldZoomVersion())
                {
                    return currentFloorViewModel.Plan.Width;
                }
                return currentFloorViewModel.Plan.PixelWidth;
            }
        }

        /// <summary>
        /// Height counterpart of FloorPlanWidth, with the same choice between Height and
        /// PixelHeight and the same need for a selected floor with a plan.
        /// </summary>
        public double FloorPlanHeight
        {
            get
            {
                FloorViewModel currentFloorViewModel = designViewModel.SelectedFloor;
                if (IsOldZoomVersion())
                {
                    return currentFloorViewModel.Plan.Height;
                }
                return currentFloorViewModel.Plan.PixelHeight;
            }
        }

        /// <summary>
        /// Static getter and setter in the attached-property pattern over DesignOptionsProperty;
        /// the DesignOptions instance property below wraps them with a private setter, so only this
        /// view replaces the options object.
        /// </summary>
        public static DesignOptions GetDesignOptions(DependencyObject obj)
        {
            return (DesignOptions)obj.GetValue(DesignOptionsProperty);
        }

        public static void SetDesignOptions(DependencyObject obj, DesignOptions value)
        {
            obj.SetValue(DesignOptionsProperty, value);
        }

        public DesignOptions DesignOptions
        {
            get { return GetDesignOptions(this); }
            private set { SetDesignOptions(this, value); }
        }

        /// <summary>
        ///     Function setting the canvas mouse functions for design
        ///     Zoom set to 1, and the selection mode by default
        /// </summary>
        /// <param name="omegaProject"></param>
        public DesignView(OmegaProject omegaProject)
        {
            projectMetadata = omegaProject.ProjectMetadata;
            project = omegaProject.Project;
            projectType = omegaProject.Project.ProjectType;

            // DesignOptions is created before InitializeComponent and before its events are
            // subscribed, so the zoom and names handlers attach to the object the view keeps
            // using.
            DesignOptions = new DesignOptions();
            // A static flag shared by every channel control, reset so a new view starts outside
            // scene mode.
            ProductChannelControl.SceneMode = false;

            // Creates the named XAML elements (DesignCanvas, Workspace, Backdrop, buttons); every
            // AddHandler and subscription below needs them to exist already.
            InitializeComponent();
            DesignOptions.ZoomChanged += OnZoomChanged;
            DesignOptions.ShowNamesChanged += OnShowNamesChanged;
            // Subscribed before DataContext is assigned, so OnDataContextChanged also runs for
            // this first assignment and hooks the parameters-panel event of the new view model.
            DataContextChanged += OnDataContextChanged;

            // Set design view model as default data context
            designViewModel = new DesignViewModel(omegaProject)
            {
                IsFloorLoading = true,
                View = this
            };
            // IsFloorLoading stays true until Workspace_Loaded clears it, which keeps
            // Workspace_Resize from calling ApplyDisplay during the first load.
            DataContext = designViewModel;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            DesignCanvas.Drop += Canvas_Drop;
            // Registers the drag-continuation handler that DragHandlerProvider supplies for this
            // IDragDropAdornerSupport; the finalizer calls ClearHandlers on the same provider.
            this.AddHandler(QueryContinueDragEvent, DragHandlerProvider.GetHandlerForSupport(this));
            DesignCanvas.AddHandler(ZoneInteractiveControl.ZoneClickedEvent, new RoutedEventHandler(HandleZoneClicked));
            // Child controls raise routed events that bubble up to DesignCanvas, so a single
            // handler per event here serves every channel, product, link and zone on the plan.
            DesignCanvas.AddHandler(ProductChannelControl.DragStartedEvent, new RoutedEventHandler(HandleChannelDragStarted));
            DesignCanvas.AddHandler(ProductChannelControl.DragDeltaEvent, new RoutedEventHandler(HandleChannelDragDelta));
            DesignCanvas.AddHandler(ProductChannelControl.DragCompletedEvent, new RoutedEventHandler(HandleChannelDragCompleted));
            // A channel is a Thumb, which marks its mouse-up handled; its click comes as MouseClick.
            DesignCanvas.AddHandler(ProductChannelControl.MouseClickEvent, new RoutedEventHandler(HandleChannelClickToSeeParams));

            DesignCanvas.AddHandler(LinkCanvas.LinkInvalidationSuggestedEvent, new RoutedEventHandler(HandleLinkInvalidationSuggested));

            DesignCanvas.AddHandler(ProductInteractiveControl.ProductMouseDownEvent, new RoutedEventHandler(HandleProductMouseDown));
            DesignCanvas.AddHandler(ProductInteractiveControl.ProductMouseMoveEvent, new RoutedEventHandler(HandleProductMouseMove));
            DesignCanvas.AddHandler(ProductInteractiveControl.ProductMouseUpEvent, new RoutedEventHandler(HandleProductMouseUp));

            DesignCanvas.AddHandler(LinkControl.LinkClickedEvent, new RoutedEventHandler(HandleLineClicked));
            DesignCanvas.AddHandler(LinkNodeControl.LinkClickedEvent, new RoutedEventHandler(HandleNodeClicked));
            
            DesignCanvas.AddHandler(MultifloorLinkNodeControl.LinkClickedEvent, new RoutedEventHandler(HandleNodeClicked));

            DesignCanvas.AddHandler(ZoneRectControl.ZoneResizedEvent, new RoutedEventHandler(HandleZoneRectResized));
            DesignCanvas.AddHandler(ZonePolyControl.ZoneResizedEvent, new RoutedEventHandler(HandleZonePolyResized));
            DesignCanvas.AddHandler(ZoneInteractiveControl.ZoneMovedEvent, new RoutedEventHandler(HandleZoneMoved));
            DesignCanvas.AddHandler(ZoneInteractiveControl.ZoneMoveEvent, new RoutedEventHandler(HandleZoneMove));

            DesignCanvas.AddHandler(SelectionResizeControl.SelectionResizeEvent, new RoutedEventHandler(HandleSelectionResize));
            DesignCanvas.AddHandler(SelectionResizeControl.SelectionMovedEvent, new RoutedEventHandler(HandleSelectionMoved));

            // Multi-floor channels raise their own drag events but share the three drag handlers
            // used for ordinary channels.
            DesignCanvas.AddHandler(MultifloorChannelControl.MultifloorDragStartedEvent, new RoutedEventHandler(HandleChannelDragStarted));
            DesignCanvas.AddHandler(MultifloorChannelControl.MultifloorDragDeltaEvent, new RoutedEventHandler(HandleChannelDragDelta));
            DesignCanvas.AddHandler(MultifloorChannelControl.MultifloorDragCompletedEvent, new RoutedEventHandler(HandleChannelDragCompleted));


            // Preview (tunnelling) wheel event: when Ctrl is held, marking it handled stops the
            // bubbling wheel event, so the ScrollViewer does not scroll as well as zoom.
            Workspace.PreviewMouseWheel += Workspace_OnPreviewMouseWheel;
            // The preview event reaches Workspace even when a child later handles the press; the
            // handler itself keeps only presses on the bare plan.
            Workspace.PreviewMouseLeftButtonDown += Workspace_OnMouseLeftButtonDown;
            Workspace.Loaded += Workspace_Loaded;
            Workspace.SizeChanged += Workspace_Resize;
            BuildingComboBox.SelectionChanged += BuildingComboBox_OnSelectionChanged;
            // Any change to the floor list, removals included, updates project.Floors.
            designViewModel.Floors.CollectionChanged += Floors_CollectionChanged;

            // Needed for Keyboard.Focus(this) in OnLoaded and on each plan press to succeed, so
            // the key shortcuts arrive.
            Focusable = true;
            designViewModel.NotifyToast += designyVM_NotifyToast;
            Design.KeyDown += Workspace_OnKeyDown;

            // The scene catalog is hooked only if its DataContext already exists at construction;
            // OnUnloaded makes the same check before unhooking.
            if (designSceneCatalog.ParentElement.SceneCatControl.DataContext != null)
                ((CatalogViewModel) designSceneCatalog.ParentElement.SceneCatControl.DataContext).PropertyChanged += SceneCatalog_PropertyChanged;

            // On ajoute le control de Product Catalog
            ProductCatalog.Children.Add(new CatalogView(omegaProject.Installation));

            // Pushes the initial names option to the view model; later changes come through
            // OnShowNamesChanged.
            designViewModel.ShowNames(DesignOptions.ShowNames);

            SearchBox.OnSearch += SearchBox_OnSearch;
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Runs at garbage collection, not at Unloaded, so the provider's handlers are cleared at
        /// an unpredictable time.
        /// </summary>
        ~DesignView()
        {
            DragHandlerProvider.ClearHandlers();
        }

        /// <summary>
        /// Calls the view model directly, without the try/catch of the private
        /// LoadFloorProductsAndLinks, so a failure reaches the caller.
        /// </summary>
        public void Refresh()
        {
            designViewModel.LoadFloorProductsAndLinks();
        }

        private void SearchBox_OnSearch(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // The cast assumes the search box raises SearchEventArgs; any other argument type
            // throws InvalidCastException.
            designViewModel.SearchProducts(((SearchEventArgs)e).Keyword);
        }

        /// <summary>
        /// Expands the loads section of each CatalogView in the catalog panel; the constructor adds
        /// one such view, and other children are skipped.
        /// </summary>
        private void ExpandCatalogView()
        {
            foreach (UIElement uiElement in ProductCatalog.Children)
            {
                var catalogView = uiElement as CatalogView;
                if (catalogView != null)
                {
                    catalogView.LoadsExpander.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Restores the side panel saved in the project; values other than Catalog and Scenes leave
        /// the panels unchanged.
        /// </summary>
        private void ApplySidePanelState(SidePanelEnum openSidePanel)
        {
            switch (openSidePanel)
            {
                case SidePanelEnum.Catalog:
                    designViewModel.SetCatalogPanelOpen();
                    CatalogMenuButton.IsChecked = true;
                    ExpandCatalogView();
                    break;
                case SidePanelEnum.Scenes:
                    designViewModel.SetScenePanelOpen();
                    ScenesMenuButton.IsChecked = true;
                    break;
            }
        }

        private bool workspaceLoaded;

        private void Workspace_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree; this flag limits
            // the loading to the first time.
            if (workspaceLoaded) return;
            logger.Info("DesignView.Workspace_Loaded()");
            using (new WaitCursor())
            {
                LoadFloorProductsAndLinks();
                ApplySidePanelState(project.CurrentOpenSidePanel);
                ApplyDisplay();
                ApplyWorkspaceOffset();
                // Cleared only after display and offsets are applied, so resize events during the
                // load do not run ApplyDisplay again.
                designViewModel.IsFloorLoading = false;
                // Hooked only after the stored offsets are restored, so the scrolling done by
                // ApplyDisplay's zoom change is not written into the floor first.
                Workspace.ScrollChanged += SetFloorOffset;

                designViewModel.SelectFilterFromBlob();
                workspaceLoaded = true;
            }
        }

        /// <summary>
        /// Wraps the view-model load: on failure it clears Mouse.OverrideCursor so the normal
        /// cursor returns, logs the project name, and swallows the exception.
        /// </summary>
        private void LoadFloorProductsAndLinks()
        {
            try
            {
                designViewModel.LoadFloorProductsAndLinks();
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                logger.Error(ex, "Impossible to load products and links of {0}", projectMetadata?.Name);
            }
        }

        /// <summary>
        /// Same guard as LoadFloorProductsAndLinks, used from OnUnloaded so a failed unload does
        /// not throw out of the event.
        /// </summary>
        private void UnloadFloorProductsAndLinks()
        {
            try
            {
                designViewModel.UnloadFloorProductsAndLinks();
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                logger.Error(ex, "Impossible to unload products and links of {0}", projectMetadata?.Name);
            }
        }

        /// <summary>
        /// Records each scroll into the selected floor so ApplyWorkspaceOffset can bring the floor
        /// back to the same place; ignored before Workspace is loaded or when no floor is selected.
        /// </summary>
        private void SetFloorOffset(object sender, ScrollChangedEventArgs e)
        {
            if (Workspace.IsLoaded)
            {
                if (designViewModel.SelectedFloor != null)
                {
                    designViewModel.SelectedFloor.VerticalOffset = Workspace.VerticalOffset;
                    designViewModel.SelectedFloor.HorizontalOffset = Workspace.HorizontalOffset;
                }
            }
        }

        private void Floors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Opens and expands the catalog whenever at least one floor exists, including after a
            // floor is removed.
            if (designViewModel.Floors.Any())
            {
                CatalogMenuButton.IsChecked = true;
                ExpandCatalogView();
            }
            project.Floors = designViewModel.Floors.Count;
        }

        private void designyVM_NotifyToast(object sender, NotificationToasterEventArgs e)
        {
            // Relies on toasterWindow, which exists only between OnLoaded and OnUnloaded.
            toasterWindow.NewToast(e.Criticity, e.Message, e.Title);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldViewModel = e.OldValue as DesignViewModel;
            if (oldViewModel != null)
            {
                // The old view model is unhooked and the parameters panel emptied before the new
                // one is hooked, so a panel event is handled once, by this view.
                oldViewModel.OnEmptyAndCloseParametersPanel -= FloorViewModel_OnEmptyAndCloseParametersPanel;
            }
            FloorViewModel_OnEmptyAndCloseParametersPanel();

            var viewModel = e.NewValue as DesignViewModel;
            if (viewModel != null)
            {
                viewModel.OnEmptyAndCloseParametersPanel += FloorViewModel_OnEmptyAndCloseParametersPanel;

                if (viewModel.SelectedFloor != null)
                {
                    // Assigning the floor's zoom goes through OnZoomChanged, which sizes the
                    // canvas and scrolls; without a floor, ApplyZoom sizes the canvas to the
                    // default size times the current zoom.
                    DesignOptions.Zoom = viewModel.SelectedFloor.Zoom;
                }
                else
                {
                    ApplyZoom();
                }
                ApplyWorkspaceOffset();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            updateThirdPartyCatalogToken = EventAggregator.Instance.Subscribe<UpdateThirdPartyCatalogEventMessage>(designViewModel.UpdateThirdPartyDeviceCatalog);
            updateSelectedItemToken = EventAggregator.Instance.Subscribe<UpdateSelectedItemEventMessage>(UpdateSelectedItem);


            // Adorner layer above ContainerGrid, taken once the visual tree exists, which is why
            // this happens here and not in the constructor.
            adornerLayer = AdornerLayer.GetAdornerLayer(ContainerGrid);

            // A new project opens with one floor already created.
            if (projectMetadata.IsNewProject && designViewModel.Floors.Count == 0)
            {
                designViewModel.AddNewFloor.Execute(null);
            }

            toasterWindow = new ToasterWindow();
            toasterWindow.Show();

            // Gives this view keyboard focus so the plan shortcuts work without a first click.
            Keyboard.Focus(this);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            EventAggregator.Instance.UnSubscribe(updateThirdPartyCatalogToken);
            EventAggregator.Instance.UnSubscribe(updateSelectedItemToken);

            if (designSceneCatalog.ParentElement.SceneCatControl.DataContext != null)
                ((CatalogViewModel) designSceneCatalog.ParentElement.SceneCatControl.DataContext).PropertyChanged -= SceneCatalog_PropertyChanged;
 
            designViewModel.OnEmptyAndCloseParametersPanel -= FloorViewModel_OnEmptyAndCloseParametersPanel; 
            designViewModel.NotifySceneParamChanged -= DesignViewModel_NotifySceneParamChanged;

            // A solution still being placed is confirmed, not discarded, when the view unloads.
            if (DesignOptions.SolutionMode)
                ValidateSelectionResize();

            // The toaster window is closed and its reference cleared; designyVM_NotifyToast needs
            // it and must not run after this.
            toasterWindow.Close();
            toasterWindow = null;

            UnloadFloorProductsAndLinks();
        }

        #region Zoom, offsets and workspace input

        /// <summary>
        /// Sizes the plan and the canvas to the current zoom. Zones, products and links scale
        /// themselves from the inherited DesignOptions.
        /// </summary>
        private void ApplyZoom()
        {
            // With no plan the canvas is the default size times the zoom, e.g. zoom 1.5 gives
            // 2880×2160. With a plan, the backdrop is the plan size times the zoom and the canvas
            // reaches to the backdrop's right and bottom edges: a 1000-wide plan at zoom 0.5 with
            // Canvas.Left 20 gives a 500-wide backdrop and a 520-wide canvas.
            double zoom = DesignOptions.Zoom;
            if (designViewModel?.SelectedFloor?.Plan == null)
            {
                DesignCanvas.Width = DefaultCanvasWidth * zoom;
                DesignCanvas.Height = DefaultCanvasHeight * zoom;
                return;
            }

            Backdrop.Width = FloorPlanWidth * zoom;
            Backdrop.Height = FloorPlanHeight * zoom;
            DesignCanvas.Width = Canvas.GetLeft(Backdrop) + Backdrop.Width;
            DesignCanvas.Height = Canvas.GetTop(Backdrop) + Backdrop.Height;

            // A filled preview polygon is rescaled to the new zoom as well.
            if (previewPolygonImageFilled && previewPolygonPoints != null)
            {
                ApplyZoomToPreviewPolygon();
            }
        }

        /// <summary>
        /// Computes the zoom at which the whole plan fits the workspace (MinimumZoom) and shows the
        /// selected floor at its stored zoom, never below that minimum.
        /// </summary>
        private void ApplyDisplay()
        {
            FloorViewModel floor = designViewModel.SelectedFloor;
            if (floor?.Plan == null || FloorPlanWidth <= 0 || FloorPlanHeight <= 0)
            {
                ApplyZoom();
                return;
            }

            // Before the ScrollViewer has measured, ViewportWidth and ViewportHeight are 0, so the
            // control's actual size is used instead.
            double viewportWidth = Workspace.ViewportWidth > 0 ? Workspace.ViewportWidth : Workspace.ActualWidth;
            double viewportHeight = Workspace.ViewportHeight > 0 ? Workspace.ViewportHeight : Workspace.ActualHeight;
            if (viewportWidth > 0 && viewportHeight > 0)
            {
                // The smaller ratio makes both dimensions fit: a 1200×900 viewport and a 2400×1200
                // plan give min(0.5, 0.75) = 0.5.
                designViewModel.MinimumZoom = Math.Min(viewportWidth / FloorPlanWidth, viewportHeight / FloorPlanHeight);
            }

            double zoom = floor.Zoom;
            // A stored zoom that is missing, non-positive or below the fit zoom is replaced by the
            // fit zoom, or by 1 when no fit zoom was computed.
            if (zoom <= 0 || zoom < designViewModel.MinimumZoom)
            {
                zoom = designViewModel.MinimumZoom > 0 ? designViewModel.MinimumZoom : 1;
            }

            if (DesignOptions.Zoom != zoom)
            {
                // OnZoomChanged applies it and stores it into the floor.
                DesignOptions.Zoom = zoom;
            }
            else
            {
                // Assigning an equal zoom gives no change, so the sizing is applied directly.
                ApplyZoom();
            }
        }

        /// <summary>
        /// Scrolls the workspace back to the offsets stored for the selected floor.
        /// </summary>
        private void ApplyWorkspaceOffset()
        {
            FloorViewModel floor = designViewModel?.SelectedFloor;
            if (floor == null)
            {
                return;
            }

            // Runs layout first so the ScrollViewer's extent matches the new canvas size;
            // otherwise the offsets could be clamped to the old, smaller extent.
            Workspace.UpdateLayout();
            Workspace.ScrollToHorizontalOffset(floor.HorizontalOffset);
            Workspace.ScrollToVerticalOffset(floor.VerticalOffset);
        }

        /// <summary>
        /// Scrolls so that the centre of the plan is in the centre of the workspace.
        /// </summary>
        private void CenterViewToImageCenter()
        {
            Workspace.UpdateLayout();
            // Canvas.GetLeft returns NaN when Left is unset, and an unsized Backdrop has a NaN
            // Width; either case gives NaN and the method leaves the scroll position alone.
            double centerX = Canvas.GetLeft(Backdrop) + Backdrop.Width / 2;
            double centerY = Canvas.GetTop(Backdrop) + Backdrop.Height / 2;
            if (double.IsNaN(centerX) || double.IsNaN(centerY))
            {
                return;
            }

            Workspace.ScrollToHorizontalOffset(centerX - Workspace.ViewportWidth / 2);
            Workspace.ScrollToVerticalOffset(centerY - Workspace.ViewportHeight / 2);
            Workspace.UpdateLayout();
        }

        /// <summary>
        /// Applies a new zoom. The plan point under the mouse (wheel zoom) or in the middle of the
        /// workspace stays where it is; the zoom is stored into the selected floor.
        /// </summary>
        private void OnZoomChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A missing or non-positive old zoom counts as 1, so the division below never divides
            // by zero.
            double oldZoom = e.OldValue is double o && o > 0 ? o : 1;
            double newZoom = (double)e.NewValue;

            Point anchor = isZoomChangeCausedByMousewheel
                ? Mouse.GetPosition(Workspace)
                : new Point(Workspace.ViewportWidth / 2, Workspace.ViewportHeight / 2);
            // Converts the anchor to plan coordinates at the old zoom. With offset 100, anchor X
            // 400 and zoom 1, plan X is 500; at new zoom 2 the offset becomes 500×2−400 = 600, so
            // plan X 500 stays under the anchor.
            double planX = (Workspace.HorizontalOffset + anchor.X) / oldZoom;
            double planY = (Workspace.VerticalOffset + anchor.Y) / oldZoom;

            ApplyZoom();
            // Layout must run after resizing so the ScrollViewer accepts the larger offsets.
            Workspace.UpdateLayout();
            Workspace.ScrollToHorizontalOffset(planX * newZoom - anchor.X);
            Workspace.ScrollToVerticalOffset(planY * newZoom - anchor.Y);
            // Wheel zooms set this flag just before assigning the zoom; clearing it here means a
            // later zoom from elsewhere anchors at the viewport centre.
            isZoomChangeCausedByMousewheel = false;

            if (designViewModel?.SelectedFloor != null)
            {
                // The new zoom is saved into the floor, so ApplyDisplay shows this zoom the next
                // time the floor is selected.
                designViewModel.SelectedFloor.Zoom = newZoom;
            }
        }

        /// <summary>
        /// Ctrl + wheel zooms in or out by multiplicativeZoomIncrement, never below the zoom at which
        /// the plan fits; the wheel alone scrolls.
        /// </summary>
        private void Workspace_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0 || designViewModel.SelectedFloor == null)
            {
                return;
            }

            double zoom = e.Delta > 0
                ? DesignOptions.Zoom * multiplicativeZoomIncrement
                : DesignOptions.Zoom / multiplicativeZoomIncrement;
            // Only a lower bound is applied: from zoom 0.6 with a fit zoom of 0.5, zooming out
            // gives 0.476, which is raised to 0.5.
            if (designViewModel.MinimumZoom > 0 && zoom < designViewModel.MinimumZoom)
            {
                zoom = designViewModel.MinimumZoom;
            }

            isZoomChangeCausedByMousewheel = true;
            DesignOptions.Zoom = zoom;
            // Cleared again here in case assigning an unchanged zoom raised no change and
            // OnZoomChanged did not clear it.
            isZoomChangeCausedByMousewheel = false;
            e.Handled = true;
        }

        /// <summary>
        /// Keyboard shortcuts of the plan: Escape stops the current tool, Ctrl+C/Ctrl+V copy and
        /// paste, Ctrl+A selects everything, Delete removes the selection. In solution mode Enter
        /// confirms the inserted solution and Delete discards it.
        /// </summary>
        private void Workspace_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Typing in a text field (search, parameters) is not a plan shortcut.
            if (e.OriginalSource is TextBox || designViewModel.SelectedFloor == null)
            {
                return;
            }

            bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            if (DesignOptions.SolutionMode)
            {
                // In solution mode only Enter and Delete act; every other key is ignored until the
                // solution is confirmed or discarded.
                if (e.Key == Key.Enter) { ValidateSelectionResize(); e.Handled = true; }
                else if (e.Key == Key.Delete) { CancelSelectionResize(); e.Handled = true; }
                return;
            }

            switch (e.Key)
            {
                case Key.Escape:
                    AbortEverything();
                    e.Handled = true;
                    break;
                case Key.C when ctrl && !DesignOptions.SceneMode:
                    CopyObjects();
                    e.Handled = true;
                    break;
                case Key.V when ctrl && !DesignOptions.SceneMode:
                    if (!pasteInProgress)
                    {
                        PasteObjects();
                    }
                    e.Handled = true;
                    break;
                case Key.A when ctrl && !DesignOptions.SceneMode:
                    SelectEverythingOnCanvas();
                    e.Handled = true;
                    break;
                // Delete is off while a drawing tool is active; ToList hands DeleteItems a
                // snapshot instead of the live selection, and the empty update afterwards clears
                // the parameters panel.
                case Key.Delete when !DesignOptions.SceneMode && !DesignOptions.CanDraw:
                    if (designViewModel.SelectedFloor.SelectedItems.Any())
                    {
                        designViewModel.DeleteItems(designViewModel.SelectedFloor.SelectedItems.ToList(), true);
                        UpdateSelectedItem(null, null, null);
                    }
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// A press on the bare plan (no tool active) clears the selection and starts panning the
        /// workspace with the mouse. Detached while a paste waits for its click.
        /// </summary>
        private void Workspace_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Focus is taken even when the press is then ignored, so shortcuts keep working after
            // any click on the plan.
            Keyboard.Focus(this);
            if (DesignOptions.CanDraw || DesignOptions.SolutionMode || SelectionButton.IsChecked == true || newLine != null)
            {
                return;
            }

            // Presses on products, zones or links come from their own elements and are left to
            // their handlers.
            if (e.OriginalSource != Backdrop && e.OriginalSource != DesignCanvas)
            {
                return;
            }

            if (!DesignOptions.SceneMode)
            {
                UpdateSelectedItem(null, null, null);
            }

            lastDragPoint = e.GetPosition(Workspace);
            // Mouse capture keeps move and up events coming while the pointer is outside the
            // workspace; the two handlers are attached per press and detached on release, so they
            // never stack.
            Workspace.CaptureMouse();
            Workspace.MouseMove += Workspace_PanMouseMove;
            Workspace.PreviewMouseLeftButtonUp += Workspace_PanMouseUp;
        }

        private void Workspace_PanMouseMove(object sender, MouseEventArgs e)
        {
            if (lastDragPoint == null)
            {
                return;
            }

            Point position = e.GetPosition(Workspace);
            // The content follows the pointer: moving the mouse 30 units right lowers the
            // horizontal offset by 30.
            Workspace.ScrollToHorizontalOffset(Workspace.HorizontalOffset - (position.X - lastDragPoint.Value.X));
            Workspace.ScrollToVerticalOffset(Workspace.VerticalOffset - (position.Y - lastDragPoint.Value.Y));
            lastDragPoint = position;
        }

        private void Workspace_PanMouseUp(object sender, MouseButtonEventArgs e)
        {
            Workspace.MouseMove -= Workspace_PanMouseMove;
            Workspace.PreviewMouseLeftButtonUp -= Workspace_PanMouseUp;
            Workspace.ReleaseMouseCapture();
            lastDragPoint = null;
        }

        /// <summary>
        /// A resized workspace changes the zoom at which the plan fits.
        /// </summary>
        private void Workspace_Resize(object sender, SizeChangedEventArgs e)
        {
            // Ignored until the first load has finished and while a floor is loading, since
            // ApplyDisplay needs the plan and the final viewport size.
            if (workspaceLoaded && !designViewModel.IsFloorLoading)
            {
                ApplyDisplay();
            }
        }

        /// <summary>
        /// Another floor chosen: pending tools are stopped, the selection is cleared and the floor
        /// is shown at its own zoom and offsets. Scrolling during the switch is not stored.
        /// </summary>
        private void BuildingComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!workspaceLoaded || designViewModel.SelectedFloor == null)
            {
                return;
            }

            // Detached so the scrolling caused by the switch is not written into the newly
            // selected floor; the finally block reattaches it even if the display step throws.
            Workspace.ScrollChanged -= SetFloorOffset;
            try
            {
                // A multi-floor link in progress switches floors itself and keeps its line.
                if (!ProductChannelControl.MultifloorLinkCreationMode && firstMember == null)
                {
                    FloorViewModel_OnEmptyAndCloseParametersPanel();
                }
                ApplyDisplay();
                ApplyWorkspaceOffset();
            }
            finally
            {
                Workspace.ScrollChanged += SetFloorOffset;
            }
        }

        #endregion

        #region Scene mode

        /// <summary>
        /// The parameters of the selected scene changed: the parameters panel shows the scene.
        /// </summary>
        private void DesignViewModel_NotifySceneParamChanged(object sender, EventArgs e)
        {
            // Outside scene mode the parameters panel is left as it is.
            if (!DesignOptions.SceneMode)
            {
                return;
            }

            ParametersContent.Content = designViewModel.SelectedScene;
            // The parameters button is checked only when a scene is selected.
            ParametersMenuButton.IsChecked = designViewModel.SelectedScene != null;
        }

        /// <summary>
        /// A scene or central command picked in the scene catalog becomes the selected scene; the
        /// channels on every floor show whether they belong to it.
        /// </summary>
        private void SceneCatalog_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every other catalog property change is ignored.
            if (e.PropertyName != nameof(SceneCatalogViewModel.SelectedCatalogItem))
            {
                return;
            }

            designViewModel.SelectSceneFromCatalog();
            DesignViewModel_NotifySceneParamChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// In scene mode a channel click adds the channel to the selected scene or removes it.
        /// </summary>
        private void HandleChannelClickedSceneMode(object sender, RoutedEventArgs e)
        {
            if (!DesignOptions.SceneMode)
            {
                return;
            }

            // The clicked channel is taken from the DataContext of the element that raised the
            // event; other elements, or a click with no selected scene, do nothing.
            var channel = (e.OriginalSource as FrameworkElement)?.DataContext as ChannelViewModel;
            if (channel == null || designViewModel.SelectedScene == null)
            {
                return;
            }

            SceneHelper.CheckAndAddOrRemoveChannelToScene(channel, designViewModel.SelectedScene, designViewModel.Scenes,
                designViewModel.SelectedFloor, true);
            DesignViewModel_NotifySceneParamChanged(this, EventArgs.Empty);
            // Marked handled so the click goes no further up the tree.
            e.Handled = true;
        }

        /// <summary>
        /// Outside scene, drawing and link modes a channel click selects its product and opens
        /// the parameters of that channel.
        /// </summary>
        private void HandleChannelClickToSeeParams(object sender, RoutedEventArgs e)
        {
            if (DesignOptions.SceneMode || DesignOptions.CanDraw || DesignOptions.SolutionMode
                || ProductChannelControl.MultifloorLinkCreationMode || newLine != null)
            {
                return;
            }

            var channel = (e.OriginalSource as FrameworkElement)?.DataContext as ChannelViewModel;
            // Multi-floor channels and channels without a parent device open no parameters.
            if (channel?.ParentDevice == null || channel is MultifloorChannelViewModel)
            {
                return;
            }

            UpdateSelectedItem(channel.ParentDevice, null, channel);
        }

        #endregion

        #endregion

        #region Public functions

        /// <param name="reportFolder"></param>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="Exception"></exception>
        public void PerformScreenshots(string reportFolder)
        {
            // Each floor is selected in turn, so when this returns the last floor is the selected
            // one; physical addresses are shown for the captures and hidden afterwards.
            ScreenshotAllFloors(reportFolder);

            HidePhysicalAddresses();
        }

        /// <summary>
        /// Hide all phisycal addresses. Used in report
        /// </summary>
        private void HidePhysicalAddresses()
        {
            // Selects every floor in turn and hides addresses for products on the floor, in its
            // zones and in their subzones; deeper levels are not visited.
            foreach (FloorViewModel f in designViewModel.Floors)
            {
                designViewModel.SelectedFloor = f;

                ShowProducts(f.Products, false);
                foreach (ZoneViewModel z in f.Zones)
                {
                    ShowProducts(z.Products, false);
                    foreach (ZoneViewModel sz in z.SubZones)
                    {
                        ShowProducts(sz.Products, false);
                    }
                }
            }
        }

        #endregion
 
        #region ScreenShot
       
        /// <summary>
        ///     Getting screenshot of plan
        /// </summary>
        /// <param name="reportFolder"></param>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="System.InvalidOperationException"></exception>
        /// <exception cref="Exception"></exception>
        public void ScreenshotAllFloors(string reportFolder)
        {
            foreach (FloorViewModel f in designViewModel.Floors)
            {
                // Selecting the floor first makes the zoom, centring and capture below apply to
                // that floor.
                designViewModel.SelectedFloor = f;

                // make sure the picture is not too small
                double magnification = 2;
                double prevZoomValue = 0;

                // Magnify the size of the picture:
                if (DesignOptions.Zoom != designViewModel.MinimumZoom * magnification &&
                    designViewModel.MinimumZoom != 0)
                {
                    prevZoomValue = DesignOptions.Zoom;
                    DesignOptions.Zoom = designViewModel.MinimumZoom * magnification;
                }

                CenterViewToImageCenter();

                //Set PhysicalAddress mode - ok
                ShowProducts(f.Products, true);
                foreach (ZoneViewModel z in f.Zones)
                {
                    ShowProducts(z.Products, true);
                    foreach (ZoneViewModel sz in z.SubZones)
                    {
                        ShowProducts(sz.Products, true);
                    }
                }

                // Lets pending bindings, layout and rendering run, so the capture shows the new
                // zoom, scroll position and addresses.
                Application.Current.DoEvents();

                GetThumbnailForCurrentFloor(reportFolder);
                
                if (prevZoomValue != 0)
                {
                    // Set back the initial value:
                    DesignOptions.Zoom = prevZoomValue;
                }
            }
        }

        /// <summary>
        /// Show physical address/address reference on the plan
        /// </summary>
        /// <param name="prods"></param>
        /// <param name="show"></param>
        private void ShowProducts(ObservableCollection<ProductViewModel> prods, bool show)
        {
            // Only products with a Device are updated; the address is refreshed from the device
            // before being shown or hidden.
            foreach (var prod in prods.Where(c => c.Device != null))
            {
                prod.UpdatePhysicalAddress(prod.Device);

                //Set PhysicalAddress mode - txt ok
                prod.ShowPhysicalAddress = show;
            }
        }

        private void GetThumbnailForCurrentFloor(string reportFolder)
        {
            // A capture that reports false is logged and written to the console with the floor
            // name; no exception is raised.
            if (GetThumbnailForReport(reportFolder) == false)
            {
                logger.Error("This thumbnail did not work: " + designViewModel.SelectedFloor.Name);
                Console.WriteLine("This thumbnail did not work: " + designViewModel.SelectedFloor.Name);
            }
        }
        #endregion

        #region Drawing Rectangle (Zone)

        /// <summary>
        /// Leaving the canvas while drawing drops the rectangle in progress.
        /// </summary>
        private void Canvas_MouseLeave(object sender, MouseEventArgs e)
        {
            AbortRectangle();
        }

        private void AbortRectangle()
        {
            if (selectedRectangle != null)
            {
                DesignCanvas.Children.Remove(selectedRectangle);
                selectedRectangle = null;
            }
        }

        /// <summary>
        /// Removes the preview polygon from the canvas and clears the reference; calling it with no
        /// polygon does nothing.
        /// </summary>
        private void AbortPolygon()
        {
            if (selectedPolygon != null)
            {
                DesignCanvas.Children.Remove(selectedPolygon);
                selectedPolygon = null;
            }
        }

        /// <summary>
        ///     Action on toggle button Zone Rect mode
        ///     Clear current selection, change the click-mode to Drawing Rectangles
        ///     arg0 = sender, arg1 = RoutedEventArgs
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartDrawRectangle(object sender, RoutedEventArgs e)
        {
            // Does nothing without a selected floor or in scene mode. The polygon tool is
            // unchecked and its handlers removed first, so only one zone tool reacts to the mouse.
            if (designViewModel.SelectedFloor != null && DesignOptions.SceneMode == false)
            {
                SelectionButton.IsChecked = false;
                ZonePCreationButton.IsChecked = false;
                // CanDraw also turns off panning, channel parameter clicks and the Delete shortcut
                // until StopDrawRectangle clears it.
                DesignOptions.CanDraw = true;
                modeRectangle = true;
                DesignCanvas.Cursor = Cursors.Cross;
                EnableDisableMenuToolbar(false);

                //Uninstall polygon functions
                DesignCanvas.MouseLeftButtonDown -= CanvasPolygon_MouseDown;
                DesignCanvas.MouseMove -= CanvasPolygon_MouseMove;

                //Install Rectangle functions
                DesignCanvas.MouseLeftButtonDown += CanvasRectangle_MouseDown;
                DesignCanvas.MouseMove += CanvasRectangle_MouseMove;
                DesignCanvas.MouseUp += Canvas_MouseUp;
                DesignCanvas.MouseLeave += Canvas_MouseLeave;
            }
        }

        /// <summary>
        ///     Action on toggle button Zone Rect mode
        ///     Leave the Drawing Rectangles click-mode and clear current selection
        ///     arg0 = sender, arg1 = RoutedEventArgs
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StopDrawRectangle(object sender, RoutedEventArgs e)
        {
            // Clearing CanDraw turns panning and the Delete shortcut back on; the current
            // selection is cleared as well.
            this.DesignOptions.CanDraw = false;
            DesignCanvas.Cursor = null;
            if (designViewModel.SelectedFloor != null)
            {
                designViewModel.SelectedFloor.UnselectItems();
            }
            EnableDisableMenuToolbar(true);

            // Both zone tool buttons are enabled again, whichever tool was running.
            ZoneRCreationButton.IsEnabled = true;
            ZonePCreationButton.IsEnabled = true;

            DesignCanvas.MouseUp -= Canvas_MouseUp;
            DesignCanvas.MouseLeftButtonDown -= CanvasRectangle_MouseDown;
            DesignCanvas.MouseMove -= CanvasRectangle_MouseMove;
            DesignCanvas.MouseUp -= Canvas_MouseUp;
            DesignCanvas.MouseLeave -= Canvas_MouseLeave;
        }
        #endregion
    }
}
