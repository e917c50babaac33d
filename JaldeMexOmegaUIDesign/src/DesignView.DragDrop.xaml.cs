/*
 * Handles dragging and dropping on the design canvas: placing catalog products and solutions,
 * moving devices singly or as a multi-selection, pasting zones, drawing links between channels and
 * dragging link nodes. Handlers share state through fields such as mouseDownPosition,
 * singleDragStarted, multiDragStarted, firstMember, hitConnector, newLine and the nodeBeingDragged
 * fields, so each mouse-down or drag-start handler must run before its matching move and up
 * handlers. A single device drag goes from HandleProductMouseDown to HandleProductMouseMove, which
 * starts WPF drag-and-drop; DesignView_DragOver then moves the adorner and Canvas_Drop applies the
 * result. Canvas positions are divided by DesignOptions.Zoom to get floor model coordinates.
 */
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Controls.Adorners;
using JaldeMex.Omega.Common.Controls.Catalog;
using JaldeMex.Omega.Common.Controls.Toaster;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.Events;
using JaldeMex.Omega.UI.Design.Controls;
using JaldeMex.Omega.UI.Design.Domains;
using JaldeMex.Omega.UI.Design.OmegaProduct;
using JaldeMex.Omega.UI.Design.Resources;
using JaldeMex.Omega.UI.Design.Solution;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace JaldeMex.Omega.UI.Design
{
    /// <summary>
    /// Interaction logic for DesignView.xaml
    /// </summary>
    public partial class DesignView : UserControl, IDragDropAdornerSupport
    {

        /// <summary>
        /// The translated points are checked against the floor plan for every shape type, but they
        /// are used to build the zone only for polygons; other shapes use zoneLeft and zoneTop. On
        /// failure a warning toast is shown and false is returned. On success the new zone is added
        /// to the current selection without clearing it.
        /// </summary>
        private bool PasteZone(ZoneViewModel zoneForCopy, double zoneLeft, double zoneTop, IList<Point> points)
        {
            //Check if all points inside floor plan
            bool zoneCanCopy= CheckPointsInsideFloorPlan(points);

            // Stays null when the points fall outside the floor plan, so the single null check
            // below covers both that case and AddNewZone returning null.
            ZoneViewModel pastedItem = null;

            
            if (zoneCanCopy) {
                
                if (zoneForCopy.ShapeType == ZoneShapeType.Polygon)
                {
                    // Polygons are pasted from their translated points; other shapes from the
                    // top-left corner and the copied width and height.
                    pastedItem = designViewModel.SelectedFloor.AddNewZone(points.ToList());
                }
                else
                {
                    pastedItem = designViewModel.SelectedFloor.AddNewZone(zoneLeft, zoneTop, zoneForCopy.Width, zoneForCopy.Height);
                }
            }
            if (pastedItem == null)
            {
                toasterWindow.NewToast(Criticity.WARNING, Resources_Design.txtMovementZoneExplanation, Resources_Design.titleCannotPasteCopiedItems);
                return false;
            }


            // Both the item flag and the floor's SelectedItems collection are updated so they stay
            // consistent.
            pastedItem.IsSelected = true;
            designViewModel.SelectedFloor.SelectedItems.Add(pastedItem);
            
            return true;
        }

        /// <summary>
        /// Records the drop point, already divided by zoom, in the view model after each product,
        /// solution or device drop.
        /// </summary>
        private void SetLastDropPosition(double x, double y)
        {
            designViewModel.FloorXPosition = x;
            designViewModel.FloorYPosition = y;
        }


        /// <summary>
        /// Does nothing unless an adorner exists, which is set when a single-device drag starts.
        /// The position is taken relative to ContainerGrid, both for auto-scrolling near the edges
        /// and for placing the adorner.
        /// </summary>
        private void DesignView_DragOver(object sender, DragEventArgs e)
        {
            if (adorner != null)
            {

                Point pos = e.GetPosition(ContainerGrid);
                
                AutoScroll(pos.X, pos.Y);

                // The ghost is hidden within 20 units of the grid's left or top edge; for example,
                // a position of (15, 300) hides it and (25, 300) shows it.
                if(pos.X <= 20 || pos.Y <= 20)
                {
                    adorner.Visibility = Visibility.Hidden;
                }
                else
                {
                    adorner.Visibility = Visibility.Visible;
                }

                adorner.UpdatePosition(pos);
                // Forces the adorner layer to redraw at the new position during the drag.
                adornerLayer.Update(adorner.AdornedElement);
            }
        }
        /// <summary>
        /// Reads two optional entries from the drag data: "Product" for a new item from the catalog
        /// and "Device" for an existing device set by HandleProductMouseMove. Product takes
        /// precedence when both are present. Any exception is logged and reported in a modal dialog
        /// instead of escaping the drop event.
        /// </summary>
        private void Canvas_Drop(object sender, DragEventArgs e)
        {
            try
            {
                string errMsg = string.Empty;
               
                // Divided by zoom so the model gets unscaled coordinates; a drop at (300, 150)
                // with zoom 1.5 becomes (200, 100).
                Point dropPosition = e.GetPosition(DesignCanvas);

                //When Zoom In and Zoom Out in Design, the size changes.
                Point zoomadjustedDropPosition = new Point(dropPosition.X/this.DesignOptions.Zoom, dropPosition.Y/this.DesignOptions.Zoom);

                // Check if this is the DataObject
                if (e.Data is System.Windows.DataObject dataObject)
                {
                    AbortEverything();

                    CatalogProductViewModel product = (CatalogProductViewModel)dataObject.GetData("Product");
                    ProductViewModel device = (ProductViewModel)dataObject.GetData("Device");

                    // The adorner is removed before any validation, so a rejected solution drop
                    // does not leave the ghost image on screen.
                    this.RemoveAdorner();
                    // if the new selected product is not null, then we are going to add a new device into the plan
                    if (product != null)
                    {
                        if (product is SolutionCatalogProductViewModel solution)
                        {
                            // A solution whose ghost rectangle is wider or taller than the
                            // backdrop cannot fit anywhere and is refused at once.
                            if(solution.GhostRectWidth > Backdrop.ActualWidth || solution.GhostRectHeight > Backdrop.ActualHeight)
                            {
                                toasterWindow.NewToast(Criticity.WARNING, Resources_Design.txtSolutionBiggerThanFloorPlan, Resources_Design.titleCannotInsertSolution);
                                return;
                    }

                            // Uses the raw canvas position minus the backdrop's canvas offset. For
                            // example, a drop at Y 500 with backdrop top 100, ghost height 300 and
                            // backdrop height 600 gives 400 + 300 = 700 > 600, so it is refused.
                            // Only the right and bottom edges are tested here.
                            if (e.GetPosition(DesignCanvas).Y - Canvas.GetTop(Backdrop) + solution.GhostRectHeight > Backdrop.ActualHeight ||
                                e.GetPosition(DesignCanvas).X - Canvas.GetLeft(Backdrop) + solution.GhostRectWidth > Backdrop.ActualWidth)
                            {
                                toasterWindow.NewToast(Criticity.WARNING, Resources_Design.txtSolutionOutOfFloorPlan, Resources_Design.titleCannotInsertSolution);
                                return;
                }

                            using (new WaitCursor())
                            {
                                List<SelectableItem> items;
                                // Returns an error message, empty on success, and fills items with
                                // what was created for the solution.
                                errMsg = designViewModel.SelectedFloor.CreateZoneForSolution(product, out items, zoomadjustedDropPosition.X, zoomadjustedDropPosition.Y, designViewModel.IsZoomOut, designViewModel.IsEyeChecked);
                                SetLastDropPosition(zoomadjustedDropPosition.X, zoomadjustedDropPosition.Y);
                                // The resize preview opens only when more than one item was
                                // created; a single item is left as placed.
                                if (items.Count > 1)
                                {
                                    SelectItems(items);
                                }
                            }
                        }
                        else
                        {
                            errMsg = designViewModel.SelectedFloor.AddNewDeviceToMap(
                                                projectType,
                                                product,
                                                zoomadjustedDropPosition.X,
                                                zoomadjustedDropPosition.Y,
                                                designViewModel.IsZoomOut, designViewModel.IsEyeChecked);
                            SetLastDropPosition(zoomadjustedDropPosition.X, zoomadjustedDropPosition.Y);

                        }
                        // Published after every product drop, including one that returned an error
                        // message, so the bill of materials count is refreshed either way.
                        Services.Events.EventAggregator.Instance.Publish<UpdateBomDevicesCountEventMessage>(new
                        UpdateBomDevicesCountEventMessage());
                        // The error is shown only after placement and the count update have run.
                        if (!string.IsNullOrEmpty(errMsg))
                    {
                            ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow,
                        errMsg, true, Resources_Design.errorModalTitle);
                    }
                }
                    // else if the device is not null, then we need to update device new coordinates
                    else if (device != null)
                    {
                        // An existing device dropped back on the canvas is only moved, and the new
                        // position is stored with the same zoom adjustment as new products.
                        designViewModel.SelectedFloor.MoveDevice(device, zoomadjustedDropPosition.X, zoomadjustedDropPosition.Y);
                        SetLastDropPosition(zoomadjustedDropPosition.X, zoomadjustedDropPosition.Y);

                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error when dropping an item on canvas: {0}", ex);
                string msg = Resources_Design.msgErrorCanvasDrop;
                ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, msg, true, Resources_Design.errorModalTitle);
            }
        }

        /// <summary>
        /// Binds a SelectionResizeViewModel sized to the floor plan to the PreviewResize overlay
        /// and shows it. It then disables the toolbar and turns on SolutionMode. While SolutionMode
        /// is on, product clicks, line clicks and node clicks in this class are ignored.
        /// DataContext is set before UpdateRectangle so the rectangle is computed from these items.
        /// </summary>
        public void SelectItems(List<SelectableItem> items)
        {
            SelectionResizeViewModel selectionResize = new SelectionResizeViewModel()
            {
                DesignOptions = this.DesignOptions,
                Items = items,
                BackWidth = FloorPlanWidth,
                BackHeight = FloorPlanHeight
            };

            PreviewResize.DataContext = selectionResize;
            PreviewResize.Visibility = Visibility.Visible;
            selectionResize.UpdateRectangle();
            EnableDisableMenuToolbar(false);
            this.DesignOptions.SolutionMode = true;
        }

        /// <summary>
        /// Ignored in scene or solution mode. Otherwise it records the press point and decides
        /// between a multi-object drag and a single drag. The multi path needs more than one
        /// selected item, a clicked item that is already selected and no Ctrl key held; holding
        /// Ctrl falls back to the single path.
        /// </summary>
        private void HandleProductMouseDown(object sender, RoutedEventArgs e)
        {

            if (DesignOptions.SceneMode)
            {
                return;
            }
            if (DesignOptions.SolutionMode)
            {
                return;
            }
                this.Focus();
            // Pressing on a product turns off the selection tool.
            if ((bool)SelectionButton.IsChecked)
            {
                SelectionButton.IsChecked = false;
            }

            // Kept in canvas (zoomed) coordinates; the move and up handlers compare against it and
            // treat null as "no press pending".
            mouseDownPosition = Mouse.GetPosition(this.DesignCanvas);
            var originalSource = (FrameworkElement)e.OriginalSource;

            SelectableItem productVM;
            // When an icon representation is pressed, the drag applies to its parent device rather
            // than to the icon.
            if ((originalSource.DataContext as ProductIconRepresentation) != null)
            {
                productVM = ((ProductIconRepresentation)originalSource.DataContext).Parentdevice;
            }
            else
            {
                productVM = (SelectableItem)originalSource.DataContext;

            }

            if (designViewModel.SelectedFloor.SelectedItems.Any()
                && designViewModel.SelectedFloor.SelectedItems.Count > 1
                && productVM != null
                && productVM.IsSelected
                && !Keyboard.IsKeyDown(Key.LeftCtrl)
                && !Keyboard.IsKeyDown(Key.RightCtrl)
                )
            {
                multiDragStarted = true;
                singleDragStarted = false;
                // The stored preview size is in model units, so it is scaled by zoom to match the
                // canvas; a new transform is created for each drag.
                ProvideMultiObjectsPreviewRectangle(designViewModel.SelectedFloor.SelectedItems);
                PreviewRectangleMultiProduct.Width = previewRectangleMultiProductWidth * this.DesignOptions.Zoom;
                PreviewRectangleMultiProduct.Height = previewRectangleMultiProductHeight * this.DesignOptions.Zoom;
                previewRectangleMultiProductTranslateTransform = new System.Windows.Media.TranslateTransform();
                PreviewRectangleMultiProduct.RenderTransform = previewRectangleMultiProductTranslateTransform;
                // These handlers are added on every multi-drag press and removed in
                // HandleMultiProductMouseUp, which keeps them attached for a single drag only.
                Workspace.MouseMove += HandleMultiProductMouseMove;
                Workspace.MouseUp += HandleMultiProductMouseUp;
                var xPreviewRectMouseDown = Mouse.GetPosition(DesignCanvas).X;
                var yPreviewRectMouseDown = Mouse.GetPosition(DesignCanvas).Y;
                // The preview starts at the press point until the first move recalculates it.
                previewRectangleMultiProductTranslateTransform.X = xPreviewRectMouseDown;
                previewRectangleMultiProductTranslateTransform.Y = yPreviewRectMouseDown;
            }
            else
            {
                singleDragStarted = true;
            }
        }

        /// <summary>
        /// Places the preview so its right and bottom edges sit at the scaled maxXmaxYmultiMove
        /// corner shifted by the mouse offset. Example: maxX 400, zoom 2, mouse moved from 100 to
        /// 150, width 300 gives X = 800 - 100 + 150 - 300 = 550, so the right edge is at 850.
        /// </summary>
        private void HandleMultiProductMouseMove(object sender, MouseEventArgs e)
        {
            if (designViewModel.SelectedFloor.SelectedItems.Any()
                && designViewModel.SelectedFloor.SelectedItems.Count > 1
                && mouseDownPosition != null)
            {
                Point pos = e.GetPosition(ContainerGrid);

                AutoScroll(pos.X, pos.Y);

                Point initialMousePosition = (Point)mouseDownPosition;
                PreviewRectangleMultiProduct.Visibility = Visibility.Visible;
                var currentMousePosition = e.GetPosition(DesignCanvas);
                previewRectangleMultiProductTranslateTransform.X = (maxXmaxYmultiMove[0] * this.DesignOptions.Zoom) - initialMousePosition.X + currentMousePosition.X - PreviewRectangleMultiProduct.Width;
                previewRectangleMultiProductTranslateTransform.Y = (maxXmaxYmultiMove[1] * this.DesignOptions.Zoom) - initialMousePosition.Y + currentMousePosition.Y - PreviewRectangleMultiProduct.Height;
            }
        }

        /// <summary>
        /// The move is applied only if the button is released over DesignCanvas; the cleanup after
        /// it always runs. The displacement is in model units, so a move from 100 to 250 at zoom
        /// 1.5 becomes 100.
        /// </summary>
        private void HandleMultiProductMouseUp(object sender, MouseEventArgs e)
        {
            // update multi items' new position
            if (mouseDownPosition != null && DesignCanvas.IsMouseOver)
            {
                Point currentPosition = e.GetPosition(DesignCanvas);
                Point initialMousePosition = (Point)mouseDownPosition;
                double displacementX = (currentPosition.X / this.DesignOptions.Zoom) - (initialMousePosition.X / this.DesignOptions.Zoom);
                double displacementY = (currentPosition.Y / this.DesignOptions.Zoom) - (initialMousePosition.Y / this.DesignOptions.Zoom);
                RetrieveProductsCoordinatesOnMultiProductsDrop(displacementX, displacementY);
            }
            multiDragStarted = false;
            previewRectangleMultiProductFilled = false;
            PreviewRectangleMultiProduct.Visibility = Visibility.Hidden;
            Workspace.MouseMove -= HandleMultiProductMouseMove;
            Workspace.MouseUp -= HandleMultiProductMouseUp;
        }

        /// <summary>
        /// Applies one displacement to each selected item by type. Products go through MoveDevice,
        /// and links have their X and Y set directly and then saved to the floor. A zone moves only
        /// if all of its translated points stay inside the floor plan; otherwise it stays where it
        /// was while the rest still move.
        /// </summary>
        private void RetrieveProductsCoordinatesOnMultiProductsDrop(double displacementX, double displacementY)
        {
            foreach (var item in designViewModel.SelectedFloor.SelectedItems)
            {

                if (item is ProductViewModel prodVM)

                {
                    var newDeviceX = displacementX + item.X;
                    var newDeviceY = displacementY + item.Y;
                    designViewModel.SelectedFloor.MoveDevice(prodVM, newDeviceX, newDeviceY);
                }
                if (item is LinkViewModel link)
                {
                    var newDeviceX = displacementX + item.X;
                    var newDeviceY = displacementY + item.Y;
                    link.X = newDeviceX;
                    link.Y = newDeviceY;
                    link.SaveCoordinates(designViewModel.SelectedFloor.Floor);
                }

                if (item is ZoneViewModel zone)
                {
                    var newPoints = new List<Point>();
                    foreach (Point p in zone.Points)
                    {
                        Point newPoint = new Point(p.X + displacementX, p.Y + displacementY);
                        newPoints.Add(newPoint);
                    }
                    if (CheckPointsInsideFloorPlan(newPoints))
                    {
                        designViewModel.SelectedFloor.MoveZoneIfPossible(zone, displacementX, displacementY);

                    }
                }
            }
        }

        /// <summary>
        /// Starts a single-device drag only after a press recorded by HandleProductMouseDown,
        /// outside a multi drag, and once the pointer has moved past the system drag threshold. It
        /// packages the device under the "Device" key read by Canvas_Drop and shows a bitmap of the
        /// element as the drag ghost.
        /// </summary>
        private void HandleProductMouseMove(object sender, RoutedEventArgs e)
        {
            if (mouseDownPosition != null && !multiDragStarted && singleDragStarted)
            {
                if (!IsMovementBigEnough((Point)mouseDownPosition, Mouse.GetPosition(this.DesignCanvas)))
                {
                    return;
                }

                var originalSource = (FrameworkElement)e.OriginalSource;
                ProductViewModel productVM;
                if ((originalSource.DataContext as ProductIconRepresentation) != null)
                {
                    productVM = ((ProductIconRepresentation)originalSource.DataContext).Parentdevice;

                    // For an icon inside a Grid, the whole grid is captured so the drag image
                    // matches what is shown on the canvas.
                    if (((Controls.ProductIconControl)originalSource).Parent is Grid parentGrid)
                    {
                        originalSource = parentGrid;
                    }

                }
                else
                {
                    productVM = (ProductViewModel)originalSource.DataContext;

                }

                // Create a data object and pass it the Product View Model data
                var data = new System.Windows.DataObject("Device", productVM);

                // Provides an image of the element while dragging
                var visual = BitmapHelpers.CaptureVisual(originalSource,
                    new Rect(0, 0, originalSource.ActualWidth, originalSource.ActualHeight));

                // If capture fails no drag starts, and mouseDownPosition is left set, so the next
                // move tries again.
                if (visual == null)
                {
                    return;
                }

                visual.Opacity = 0.8;
                visual.Width = originalSource.ActualWidth;
                visual.Height = originalSource.ActualHeight;

                var dragAdorner = new DragDropAdorner(this, visual, true);
                this.AddAdorner(dragAdorner);

                // Cleared before DoDragDrop so move events raised during the drag do not start a
                // second drag.
                mouseDownPosition = null;

                // DoDragDrop blocks until the drop completes or is cancelled; the drop itself is
                // handled in Canvas_Drop.
                DragDrop.DoDragDrop(originalSource, data, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Outside scene and solution mode, ends any pending single drag and selects the clicked
        /// product when it has a Device or a Load. In those modes only the press position is
        /// cleared.
        /// </summary>
        private void HandleProductMouseUp(object sender, RoutedEventArgs e)
        {
            if (!DesignOptions.SceneMode && !DesignOptions.SolutionMode)
            {
                mouseDownPosition = null;
                singleDragStarted = false;
                var originalSource = (FrameworkElement)e.OriginalSource;

                ProductViewModel clickedProduct;

                if((originalSource.DataContext as ProductIconRepresentation) != null)
                {
                    clickedProduct = ((ProductIconRepresentation)originalSource.DataContext).Parentdevice;
                }
                else
                {
                    clickedProduct = (ProductViewModel)originalSource.DataContext;
                }


                if (clickedProduct.Device != null || clickedProduct.Load != null)
                {
                    UpdateSelectedItem(clickedProduct, null, null);
                    return;
                }
            }
            else
            {
                mouseDownPosition = null;
            }
        }

        /// <summary>
        /// Either axis reaching its threshold is enough; for example, with both thresholds at 4, a
        /// move of (5, 0) counts and (3, 3) does not.
        /// </summary>
        public bool IsMovementBigEnough(Point initialMousePosition, Point currentPosition)
        {
            return (Math.Abs(currentPosition.X - initialMousePosition.X) >= SystemParameters.MinimumHorizontalDragDistance) ||
                    (Math.Abs(currentPosition.Y - initialMousePosition.Y) >= SystemParameters.MinimumVerticalDragDistance);
        }

        /// <summary>
        /// Begins drawing a link from a channel when not in draw or scene mode. A DIN device
        /// channel that is in central command and is not linkable and scene compatible cannot start
        /// a link. It stores the channel as firstMember, the connector's centre as startPoint and a
        /// zero-length temporary line that later handlers stretch and remove.
        /// </summary>
        private void HandleChannelDragStarted(object sender, RoutedEventArgs e)
        {
            if (!this.DesignOptions.CanDraw && !this.DesignOptions.SceneMode)
            {
                selectedConnector = (ProductChannelControl)e.OriginalSource;
                var channel = selectedConnector.DataContext as ChannelViewModel;
                if (channel != null)
                {
                    if (channel.ParentDevice?.Type == ProductType.DIN
                        && channel.IsInCentralCommand && !channel.IsLinkableAndSceneCompatible)
                    {
                        return;
                    }

                    // Cleared so a target hit during an earlier link drag is not reused.
                    hitConnector = null;

                    //Store Opacity of the selected link and set it to 1 while drawing the link 
                    designViewModel.SelectedFloor.UnSelectAllLink();
                    designViewModel.SelectedFloor.DisableLinkMemberCompatibility();

                    DesignCanvas.Cursor = Cursors.Pen;

                    var absChannelPosition = selectedConnector.TransformToAncestor(DesignCanvas)
                        .Transform(new Point(selectedConnector.ActualWidth / 2, selectedConnector.ActualHeight / 2));

                    // A fresh link model with the floor's link opacity becomes the selected link
                    // while drawing.
                    designViewModel.SelectedFloor.SelectedLink = new LinkViewModel()
                    { Opacity = designViewModel.SelectedFloor.SelectedLinkOpacityForFloor };

                    firstMember = channel;

                    startPoint = absChannelPosition;
                    newLine = new Line()
                    {
                        Stroke = Brushes.Black,
                        StrokeThickness = 1.0,
                        X1 = startPoint.X,
                        Y1 = startPoint.Y,
                        X2 = startPoint.X,
                        Y2 = startPoint.Y
                    };
                    DesignCanvas.Children.Add(newLine);
                    // Z-index 0 keeps the temporary line at the bottom layer of the canvas.
                    Panel.SetZIndex(newLine, 0);
                }
            }
        }

        /// <summary>
        /// While a link is being drawn, resets and recomputes compatibility highlights for whatever
        /// is under the mouse. Only channel rectangles, multifloor rectangles and link ellipses
        /// become hitConnector, which HandleChannelDragCompleted uses as the target; images update
        /// highlights but are not valid targets. It then stretches the temporary line to the mouse
        /// and auto-scrolls.
        /// </summary>
        private void HandleChannelDragDelta(object sender, RoutedEventArgs e)
        {
            if (!this.DesignOptions.CanDraw && !this.DesignOptions.SceneMode && firstMember != null)
            {
                designViewModel.SelectedFloor.DisableLinkMemberCompatibility();
                this.DesignOptions.ShowCompatibility = true;

                var anObject = DesignCanvas.InputHitTest(Mouse.GetPosition(DesignCanvas)) as DependencyObject;

                if (anObject is Rectangle)
                {
                    // Multifloor channels are tested first and become a target without any
                    // compatibility check.
                    if ((anObject as Rectangle).DataContext is MultifloorChannelViewModel)
                    {
                        hitConnector = anObject as Rectangle;
                    }
                    else if ((anObject as Rectangle).DataContext is ChannelViewModel)
                    {
                        hitConnector = anObject as Rectangle;
                        var selectedProduct = (hitConnector.DataContext as ChannelViewModel).ParentDevice;

                        LinkHelper.CheckLinkMemberCompatibility(firstMember, selectedProduct, null, designViewModel.SelectedFloor.Links);
                    }
                }
                else if (anObject is Ellipse)
                {
                    if ((anObject as Ellipse).DataContext is LinkViewModel)
                    {
                        hitConnector = anObject as Ellipse;
                        var selectedLink = hitConnector.DataContext as LinkViewModel;
                        LinkHelper.CheckLinkMemberCompatibility(firstMember, null, selectedLink, designViewModel.SelectedFloor.Links);
                    }
                }
                else if (anObject is Image)
                {
                    // Product images only show compatibility; dropping on them ends the drag
                    // without a link.
                    hitConnector = null;

                    if ((anObject as Image).DataContext is ProductIconRepresentation) {
                        var selectedProduct = (anObject as Image).DataContext as ProductIconRepresentation;
                        LinkHelper.CheckLinkMemberCompatibility(firstMember, selectedProduct.Parentdevice, null, designViewModel.SelectedFloor.Links);
                    }

                    if ((anObject as Image).DataContext is ProductViewModel)
                    {
                        var selectedProduct = (anObject as Image).DataContext as ProductViewModel;
                        LinkHelper.CheckLinkMemberCompatibility(firstMember, selectedProduct, null, designViewModel.SelectedFloor.Links);
                    }
                }
                else
                {
                    hitConnector = null;
                }

                if (newLine != null)
                {
                    endPoint = Mouse.GetPosition(DesignCanvas);
                    newLine.X2 = endPoint.X;
                    newLine.Y2 = endPoint.Y;
                    Point pos = Mouse.GetPosition(ContainerGrid);
                    AutoScroll(pos.X, pos.Y);
                }
            }
        }

        /// <summary>
        /// Finishes a link drag. A multifloor rectangle hands over to StartMultifloorLinkCreation
        /// and returns. A channel rectangle becomes the second member. A link ellipse makes
        /// firstMember the second member as well, marks the target as a link and selects that link.
        /// With no valid target the temporary line is removed and nothing is created. Exceptions
        /// clear the drawing state and show a modal error.
        /// </summary>
        private void HandleChannelDragCompleted(object sender, RoutedEventArgs e)
        {
            try
            {

                if (!this.DesignOptions.CanDraw && !this.DesignOptions.SceneMode && firstMember != null)
                {
                    this.DesignOptions.ShowCompatibility = false;

                    DesignCanvas.Cursor = Cursors.Arrow;
                    // finish the transaction
                    ChannelViewModel secondLinkMember = null;

                    var secondMemberIsLink = false;

                    // let' try getting the target if it is a connector
                    if (hitConnector != null)
                    {
                        if (hitConnector is Rectangle)
                        {
                            if (hitConnector.DataContext is MultifloorChannelViewModel)
                            {
                                this.StartMultifloorLinkCreation();
                                return;
                            }
                            else if (hitConnector.DataContext is ChannelViewModel)
                            {
                                secondLinkMember = hitConnector.DataContext as ChannelViewModel;
                            }
                        }
                        if (hitConnector is Ellipse)
                        {
                            secondMemberIsLink = true;
                            secondLinkMember = firstMember;
                            LinkViewModel parentLink = hitConnector.DataContext as LinkViewModel;
                            designViewModel.SelectedFloor.SelectedLink = parentLink;
                        }
                    }

                    // if the second member is null, something goes wrong, eg, the last transaction is not finish
                    if (hitConnector == null || secondLinkMember == null)
                    {
                        DesignCanvas.Children.Remove(newLine);
                        newLine = null;
                        firstMember = null;
                        return;
                    }

                    // compute the position to the dialog that is represented the link (if the second member is link, we do NOT specify dialog position)
                    double left = 0;
                    double top = 0;
                    // Only channel targets get a dialog position: the midpoint of both connector
                    // centres in model units. Start (100, 200), target (300, 400) at zoom 2 gives
                    // (100, 150). Link targets keep (0, 0).
                    if (hitConnector is Rectangle)
                    {
                        var hitConnectorAbsPosition = hitConnector.TransformToAncestor(DesignCanvas).Transform(new Point(hitConnector.ActualWidth / 2, hitConnector.ActualHeight / 2));

                        left = ((startPoint.X + hitConnectorAbsPosition.X) / 2) / this.DesignOptions.Zoom;
                        top = ((startPoint.Y + hitConnectorAbsPosition.Y) / 2) / this.DesignOptions.Zoom;
                    }

                    var linkPos = new Point(left, top);

                    // try to add or update the link with these two members
                    secondMember = secondLinkMember;
                    string errorMsg;
                    // errorMsg and status are reported separately, so one drop can produce two
                    // warning toasts.
                    var status = LinkHelper.AddOrUpdateLink(designViewModel.SelectedFloor.Floor, designViewModel.SelectedFloor,
                                                            firstMember, secondMember, linkPos, secondMemberIsLink, out errorMsg, null);

                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        toasterWindow.NewToast(JaldeMex.Omega.Common.Controls.Toaster.Criticity.WARNING, errorMsg, Resources_Design.titleWarning);
                    }

                    if (status == LinkCreationStatus.NotCompatible)
                    {
                        toasterWindow.NewToast(JaldeMex.Omega.Common.Controls.Toaster.Criticity.WARNING, Resources_Design.txtLinkError, Resources_Design.errorIncompatibleLink);
                    }

                    //// finally remove the line
                    DesignCanvas.Children.Remove(newLine);
                    newLine = null;
                    firstMember = null;
                }
            }
            catch (Exception ex)
            {
                // The temporary line and firstMember are cleared here too, so a failed link does
                // not leave a stray line or block the next drag.
                logger.Error(ex, @"Exception in HandleChannelDragCompleted: {0}", ex);
                DesignCanvas.Children.Remove(newLine);
                newLine = null;
                firstMember = null;
                string msg = Resources_Design.msgErrorCreateLink;
                ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, msg, true, Resources_Design.errorModalTitle);
            }
        }

        /// <summary>
        /// Passes the event arguments to LinkCanvas so it can update links attached to the channel.
        /// </summary>
        private void HandleLinkInvalidationSuggested(object sender, RoutedEventArgs e)
        {
            LinkCanvas.UpdateLinksToChannel((LinkInvalidationSuggestedEventArgs)e);
        }

        /// <summary>
        /// Ignored in solution mode; otherwise selects both the channel and the link carried by the
        /// click.
        /// </summary>
        private void HandleLineClicked(object sender, RoutedEventArgs e)
        {
            if (DesignOptions.SolutionMode)
            {
                return;
            }
            this.Focus();
            var args = (LinkClickedEventArgs)e;
            UpdateSelectedItem(args.Channel, args.Link, null);
        }

        /// <summary>
        /// Outside draw and solution mode, selects the clicked link node at once and marks the
        /// event handled. The drag setup is queued on the dispatcher, so it runs after the current
        /// click has finished. The setup captures the mouse on the node control and attaches the
        /// move and up handlers, and stores the node's starting position in model units.
        /// </summary>
        private void HandleNodeClicked(object sender, RoutedEventArgs e)
        {
            if (!DesignOptions.CanDraw && !DesignOptions.SolutionMode)
            {
                var args = (LinkClickedEventArgs)e;

                UpdateSelectedItem(null, args.Link, null);

                Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    nodeBeingDraggedVM = args.Link;

                    nodeBeingDraggedVM.Opacity = 100;

                    nodeBeingDraggedOriginalPosition = new Point(nodeBeingDraggedVM.X, nodeBeingDraggedVM.Y);

                    nodeBeingDraggedControl = (UserControl)e.OriginalSource;

                    nodeBeingDraggedControl.CaptureMouse();

                    nodeBeingDraggedControl.MouseMove += new MouseEventHandler(HandleNodeMouseMove);

                    nodeBeingDraggedControl.MouseUp += new MouseButtonEventHandler(HandleNodeMouseUp);
                }));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Moves the captured node with the mouse in model units; (240, 90) at zoom 1.2 becomes
        /// (200, 75).
        /// </summary>
        private void HandleNodeMouseMove(object sender, MouseEventArgs e)
        {
            var point = Mouse.GetPosition(this.DesignCanvas);

            nodeBeingDraggedVM.X = point.X / this.DesignOptions.Zoom;
            nodeBeingDraggedVM.Y = point.Y / this.DesignOptions.Zoom;

            e.Handled = true;
        }
    }
}
