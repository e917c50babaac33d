/*
 * Copies the selected zones, subzones and products of the current floor and pastes them at a
 * clicked point on the floor plan. CopyObjects records what to paste (zones in
 * SelectedZonesForCopy, products and their links in the view model) and sets exactly one of four
 * preview flags, with its size in floor units. PasteObjects clears the selection, sizes the
 * matching preview shape by the current zoom and attaches the move and click handlers.
 * HandleCopyMouseMove drags the preview, and HandleCopyMouseDown checks the fit against the
 * backdrop, pastes zones, devices and links offset by the pointer, then calls EndPaste. EndPaste
 * detaches the paste handlers, re-attaches the workspace click handler and clears pasteInProgress,
 * so every path that enters paste mode must pass through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using JaldeMex.Omega.Common.Controls.Toaster;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.UI.Design.Domains;
using JaldeMex.Omega.UI.Design.Controls;
using JaldeMex.Omega.UI.Design.OmegaProduct;
using JaldeMex.Omega.UI.Design.Resources;
using System.Windows.Controls.Primitives;
using JaldeMex.Omega.AppPreferences;
using NLog;

namespace JaldeMex.Omega.UI.Design
{
    /// <summary>
    /// Interaction logic for DesignView.xaml
    /// </summary>
    public partial class DesignView : IDragDropAdornerSupport
    {
        /// <summary>
        /// Leaves every drawing, link, selection and paste mode at once and resets the selection
        /// box. The copy lists are kept, so a later paste still works.
        /// </summary>
        private void AbortEverything()
        {
            // Cleared first, so the rest of the reset runs with paste mode already off even when
            // EndPaste below is not reached.
            pasteInProgress = false; 
            StopDrawPolygon(null, null);
            StopDrawRectangle(null, null);
            ZoneRCreationButton.IsChecked = false;
            ZonePCreationButton.IsChecked = false;
            AbortLinkCreation();
            SelectionButton.IsChecked = false;
            SelectionBox.Width = 0;
            SelectionBox.Height = 0;
            straightLinePolygonPreviousPoint = null;
            SelectionBox.Visibility = Visibility.Hidden;

            // A zone counts as selected when it is selected itself or when any of its subzones is.
            // With no floor there is nothing to check.
            if (designViewModel.SelectedFloor != null)
                isZoneSelected = (designViewModel.SelectedFloor.Zones.FirstOrDefault(z => z.IsSelected) ??
                                 designViewModel.SelectedFloor.Zones.FirstOrDefault(z => z.SubZones.FirstOrDefault(sz => sz.IsSelected) != null)) != null ;
            else isZoneSelected = false;
            
            // Only when a zone was selected is UpdateSelectedItem called with nulls, so the
            // selected-item view is reset.
            if (isZoneSelected)
                UpdateSelectedItem(null, null, null);

            // EndPaste adds Workspace_OnMouseLeftButtonDown again, so it is removed first to keep
            // one subscription. This runs whenever copied content exists, even if no paste was
            // active.
            if ((SelectedZonesForCopy != null && SelectedZonesForCopy.Any())
                || (designViewModel.SelectedItemsForCopy != null && designViewModel.SelectedItemsForCopy.Any()))
            {
                Workspace.PreviewMouseLeftButtonDown -= Workspace_OnMouseLeftButtonDown;
                EndPaste();
            }
        }

        /// <summary>
        /// Undoes link-creation mode by detaching the canvas handlers it uses and removing the
        /// temporary line from the canvas.
        /// </summary>
        private void AbortLinkCreation()
        {
            DesignOptions.ShowCompatibility = false;
            DesignCanvas.Cursor = Cursors.Arrow;
            ProductChannelControl.MultifloorLinkCreationMode = false;
            DesignCanvas.MouseMove -= Canvas_MouseMove;
            DesignCanvas.MouseLeftButtonDown -= Canvas_MouseLeftButtonDown;
            // A new delegate built on the same method and target compares equal, so this removes
            // the handler that was added earlier.
            DesignCanvas.RemoveHandler(ProductChannelControl.MouseClickEvent, new RoutedEventHandler(HandleChannelClicked));
            DesignCanvas.Children.Remove(newLine);
            newLine = null;
        }

        /// <summary>
        /// Top-level zones, and subzones whose parent is not selected, captured by the last copy.
        /// Null until the first copy.
        /// </summary>
        private List<ZoneViewModel> SelectedZonesForCopy { get; set; }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            CopyObjects();
        }

        /// <summary>
        /// Records the current selection for a later paste and picks which preview shape will stand
        /// for it.
        /// </summary>
        private void CopyObjects()
        {
            // A copy request while a paste is pending ends that paste. The copy lists stay as they
            // were.
            if (pasteInProgress)
            {
                EndPaste();
                return;
            }

            // All four preview flags are cleared so that only the one chosen below is active when
            // paste starts.
            productImageFilled = false;
            previewRectangleImageFilled = false;
            previewPolygonImageFilled = false;
            previewRectangleMultiProductFilled = false;
            designViewModel.SelectedLinksForCopy = null;
            
            // With no floor it returns after the flags and links are cleared but before the item
            // lists are, so earlier copied items are kept.
            if (designViewModel.SelectedFloor == null)
            {
                return;
            }

            designViewModel.SelectedItemsForCopy.Clear();
            SelectedZonesForCopy = new List<ZoneViewModel>();
            // Items whose parent zone is also selected are not counted. Example: a zone and its
            // two products selected gives 1, so the single-zone preview is used.
            int itemCount = designViewModel.SelectedFloor.SelectedItems.Count(i => !IsParentSelected(i));

            if (itemCount > 1)
            {
                // Every selected item is passed here, children included. Their extents lie inside
                // their parent's, so the box is unchanged.
                ProvideMultiProductsPreviewRectangle(designViewModel.SelectedFloor.SelectedItems);
            }
            else if (itemCount == 1)
            {
                // First item without a selected parent. With a count of 1 it is the only such
                // item.
                var selItem = designViewModel.SelectedFloor.SelectedItems.First(i => !IsParentSelected(i));

                if (IsZone(selItem) || IsSubzone(selItem))
                {
                    var zone = selItem as ZoneViewModel;
                    if (zone != null)
                    {
                        if (zone.ShapeType == ZoneShapeType.Rectangle)
                            ProvidePreviewRectangle(zone.Width, zone.Height);
                        else
                            ProvidePreviewPolygon(zone.Points);
                    }
                }
                else
                {
                    // A lone channel returns after the lists were cleared, so nothing is left to
                    // paste.
                    if (selItem is ChannelViewModel)
                        return;
                    var product = selItem as ProductViewModel;
                    GetProductCopiedIcon(product);
                    productImageFilled = true;
                }
            }

            // Second pass builds the copy lists from all selected items, independent of the
            // preview chosen above.
            foreach (var selItem in designViewModel.SelectedFloor.SelectedItems)
            {
                if (selItem is ZoneViewModel)
                {
                    bool hasParent = false;
                    // A subzone whose parent zone is also selected is skipped, because the
                    // parent's loop over SubZones below already collects its products.
                    if (IsSubzone(selItem))
                    {
                        foreach (var zoneSel in designViewModel.SelectedFloor.SelectedItems)
                        {
                            if (zoneSel is ZoneViewModel && !IsSubzone(zoneSel))
                            {
                                foreach (ZoneViewModel subZone in ((ZoneViewModel)zoneSel).SubZones)
                                {
                                    // Compared by reference. The inner break only leaves the
                                    // subzone loop, and the outer loop keeps scanning.
                                    if ((object)subZone == (object)selItem)
                                    {
                                        hasParent = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (hasParent)
                    {
                        continue;
                    }
                    var selZone = selItem as ZoneViewModel;
                    // A zone's own products and those of its subzones are queued as products. The
                    // subzones themselves are pasted through the zone's SubZones at click time.
                    foreach (var product in selZone.Products)
                    {
                        AddProductItemForCopy(product);
                    }
                    if (selZone.SubZones != null && selZone.SubZones.Any())
                    {
                        foreach (var subZone in selZone.SubZones)
                        {
                            foreach (var product in subZone.Products)
                            {
                                AddProductItemForCopy(product);
                            }
                        }
                    }

                    SelectedZonesForCopy.Add(selZone);
                }

                else if (selItem is ProductViewModel)
                {
                    // A product also reached through a selected zone is not added twice, because
                    // AddProductItemForCopy checks for it first.
                    AddProductItemForCopy(selItem);
                }
            }

        }

        /// <summary>
        /// Adds an item to the copy list at most once and asks the view model to collect the links
        /// of a product that has a device.
        /// </summary>
        private void AddProductItemForCopy(SelectableItem item)
        {
            ProductViewModel product = item as ProductViewModel;
            if (!designViewModel.SelectedItemsForCopy.Contains(item))
            {
                designViewModel.SelectedItemsForCopy.Add(item);
            }

            // This runs even when the item was already in the list, so GetLinksWhenCopying can be
            // called more than once for one product.
            if (product != null && product.Device != null)
            {
                designViewModel.GetLinksWhenCopying(product);
            }
        }

        /// <summary>
        /// A top-level zone has no ParentZone. Null or non-zone items give false here and in
        /// IsSubzone.
        /// </summary>
        private static bool IsZone(SelectableItem item)
        {
            ZoneViewModel zone = item as ZoneViewModel;
            return zone != null && zone.ParentZone == null;
        }

        private static bool IsSubzone(SelectableItem item)
        {
            ZoneViewModel zone = item as ZoneViewModel;
            return zone != null && zone.ParentZone != null;
        }

        /// <summary>
        /// True when a subzone's parent zone, or a product's parent zone or subzone, is also in the
        /// selection. Matching is by Id. Top-level zones, unparented products and other items give
        /// false.
        /// </summary>
        private bool IsParentSelected(SelectableItem item)
        {
            if (IsSubzone(item))
            {
                var subzone = item as ZoneViewModel;
                if (subzone != null)
                {
                    return designViewModel.SelectedFloor.SelectedItems.FirstOrDefault(i => i is ZoneViewModel
                      && (((ZoneViewModel)i).Id == subzone.ParentZone.Id)) != null;
                }
            }

            else
            {
                var product = item as ProductViewModel;
                if (product != null)
                {
                    if (product.Parent == null)
                    {
                        return false;
                    }
                    return designViewModel.SelectedFloor.SelectedItems.FirstOrDefault(i => (IsZone(i) || IsSubzone(i))
                    && (((ZoneViewModel)i).Id == product.Parent.Id)) != null;
                }
            }
            return false;

        }

        /// <summary>
        /// Sizes and fills the single-product preview image from the product's icon.
        /// </summary>
        private void GetProductCopiedIcon(ProductViewModel product)
        {
            ProductImage.Width = product.IconRepresentation.Width;
            ProductImage.Height = product.IconRepresentation.Height;
            ProductImage.Source = product.IconRepresentation.IconSource;
        }

        /// <summary>
        /// Stores the zone size in floor units. PasteObjects multiplies it by the zoom in effect at
        /// paste time.
        /// </summary>
        private void ProvidePreviewRectangle(double width, double height)
        {
            previewRectangleWidth = width;
            previewRectangleHeight = height;
            previewRectangleImageFilled = true;
        }

        /// <summary>
        /// Defines the bigger rectangle containing all selected items in order to copy-paste
        /// </summary>
        /// <param name="items">The items selected to be copied</param>
        private void ProvideMultiProductsPreviewRectangle(IEnumerable<SelectableItem> items)
        {
            // Bounds start at extremes so the first item's extents replace them.
            double previewRectangleMinX = 10000;
            double previewRectangleMinY = 10000;
            double previewRectangleMaxX = -10000;
            double previewRectangleMaxY = -10000;

            foreach (var item in items)
            {
                var product = item as ProductViewModel;
                // For products
                if (product != null)
                {
                    // DisplayWidth is divided by the zoom to give floor units and halved because
                    // X, Y is the centre. Example: DisplayWidth 40 at zoom 2 gives 10, so a
                    // product at X 100 spans 90 to 110.
                    double productWidth = product.DisplayWidth / DesignOptions.Zoom / 2;
                    double productHeight = product.DisplayHeight / DesignOptions.Zoom / 2;

                    if (product.X - productWidth < previewRectangleMinX)
                        previewRectangleMinX = product.X - productWidth;

                    if (product.Y - productHeight < previewRectangleMinY)
                        previewRectangleMinY = product.Y - productHeight;

                    if (product.X + productWidth > previewRectangleMaxX)
                        previewRectangleMaxX = product.X + productWidth;

                    if (product.Y + productHeight > previewRectangleMaxY)
                        previewRectangleMaxY = product.Y + productHeight;
                }
                else
                {
                    // For zones
                    var zone = item as ZoneViewModel;
                    // Zones use the bounds of their point list, so polygon zones are measured by
                    // their real outline.
                    if (zone != null)
                    {
                        if (DesignZoneHelper.GetMinX(zone.Points) < previewRectangleMinX)
                            previewRectangleMinX = DesignZoneHelper.GetMinX(zone.Points);

                        if (DesignZoneHelper.GetMinY(zone.Points) < previewRectangleMinY)
                            previewRectangleMinY = DesignZoneHelper.GetMinY(zone.Points);

                        if (DesignZoneHelper.GetMaxX(zone.Points) > previewRectangleMaxX)
                            previewRectangleMaxX = DesignZoneHelper.GetMaxX(zone.Points);

                        if (DesignZoneHelper.GetMaxY(zone.Points) > previewRectangleMaxY)
                            previewRectangleMaxY = DesignZoneHelper.GetMaxY(zone.Points);
                    }
                }
            }


            // Size in floor units, scaled by zoom in PasteObjects. The position is not kept,
            // because the preview is placed at the pointer.
            previewRectangleMultiProductWidth = previewRectangleMaxX - previewRectangleMinX;
            previewRectangleMultiProductHeight = previewRectangleMaxY - previewRectangleMinY;
            previewRectangleMultiProductFilled = true;
        }

        /// <summary>
        /// Same bounding box as above, but zones are measured by X, Y, Width and Height rather than
        /// their points. It also keeps the box's maximum corner in maxXmaxYmultiMove.
        /// </summary>
        protected void ProvideMultiObjectsPreviewRectangle(IList<SelectableItem> sels)
        {
            double previewRectangleMinX = 10000;
            double previewRectangleMinY = 10000;
            double previewRectangleMaxX = -10000;
            double previewRectangleMaxY = -10000;

            foreach (var item in sels)
            {
                // For products
                if (item is ProductViewModel)
                {
                    double productWidth = item.DisplayWidth / DesignOptions.Zoom / 2;
                    double productHeight = item.DisplayHeight / DesignOptions.Zoom / 2;

                    if (item.X - productWidth < previewRectangleMinX)
                        previewRectangleMinX = item.X - productWidth;

                    if (item.Y - productHeight < previewRectangleMinY)
                        previewRectangleMinY = item.Y - productHeight;

                    if (item.X + productWidth > previewRectangleMaxX)
                        previewRectangleMaxX = item.X + productWidth;

                    if (item.Y + productHeight > previewRectangleMaxY)
                        previewRectangleMaxY = item.Y + productHeight;
                }
                // A separate if rather than else. An item is either a product or a zone, so at
                // most one branch applies.
                if (item is ZoneViewModel)
                {
                    var zone = item as ZoneViewModel;
                    if (zone.X < previewRectangleMinX)
                        previewRectangleMinX = zone.X;

                    if (zone.Y < previewRectangleMinY)
                        previewRectangleMinY = zone.Y;

                    if ((zone.X + zone.Width) > previewRectangleMaxX)
                        previewRectangleMaxX = zone.X + zone.Width;

                    if ((zone.Y + zone.Height) > previewRectangleMaxY)
                        previewRectangleMaxY = (zone.Y + zone.Height);
                }
            }


            previewRectangleMultiProductWidth = previewRectangleMaxX - previewRectangleMinX;
            previewRectangleMultiProductHeight = previewRectangleMaxY - previewRectangleMinY;
            previewRectangleMultiProductFilled = true;
            // Stores the far corner, not the size, in floor units.
            maxXmaxYmultiMove = new double[] { previewRectangleMaxX, previewRectangleMaxY };
        }

        /// <summary>
        /// Copies the zone's points into a new collection, so later zoom scaling of the preview
        /// never changes the zone.
        /// </summary>
        private void ProvidePreviewPolygon(IEnumerable<Point> pointsFromOriginalPolygon)
        {
            previewPolygonPoints = new PointCollection();
            foreach (var point in pointsFromOriginalPolygon)
            {
                Point newPoint = new Point(point.X, point.Y);
                previewPolygonPoints.Add(newPoint);
            }
            previewPolygonImageFilled = true;
        }

        /// <summary>
        /// A second paste click is ignored while one is pending. A copy click instead ends the
        /// pending paste.
        /// </summary>
        private void PasteButton_Click(object sender, RoutedEventArgs e)
        {
            if (!pasteInProgress)
            {
                PasteObjects();
            }
        }

        /// <summary>
        /// Enters paste mode: clears the selection, prepares the preview shape and hands mouse
        /// input to the paste handlers.
        /// </summary>
        private void PasteObjects()
        {
            pasteInProgress = true;

            // Nothing was copied, so the mode is left at once. The workspace handler is removed
            // first because EndPaste adds it back.
            if (designViewModel.SelectedItemsForCopy.Count == 0 && (SelectedZonesForCopy == null || SelectedZonesForCopy.Count == 0))
            {
                Workspace.PreviewMouseLeftButtonDown -= Workspace_OnMouseLeftButtonDown;
                EndPaste();
                return;
            }

            // Selection is cleared so that, after the click, SelectedItems holds only what was
            // pasted.
            foreach (var item in designViewModel.SelectedFloor.SelectedItems)
            {
                item.IsSelected = false;
            }

            designViewModel.SelectedFloor.UnSelectAllLink();

            designViewModel.SelectedFloor.SelectedItems.Clear();

            // Prepare shapes that will represent the objects to be copied

            if (PreviewPolygon != null)
            {
                if (previewPolygonImageFilled == true)
                {
                    // The polygon's points keep their absolute floor coordinates, scaled to screen
                    // units. The move handler offsets them to the pointer.
                    ApplyZoomToPreviewPolygon();
                    // Each paste gets new transforms, so offsets left from an earlier paste do not
                    // carry over.
                    previewPolygonTranslateTransform = new TranslateTransform();
                    PreviewPolygon.RenderTransform = previewPolygonTranslateTransform;
                }
            }

            if (PreviewRectangle != null)
            {
                if (previewRectangleImageFilled == true)
                {
                    // Stored floor-unit sizes become screen units here. A zoom change after
                    // copying is therefore reflected in the preview.
                    PreviewRectangle.Width = previewRectangleWidth * DesignOptions.Zoom;
                    PreviewRectangle.Height = previewRectangleHeight * DesignOptions.Zoom;
                    previewRectangleTranslateTransform = new TranslateTransform();
                    PreviewRectangle.RenderTransform = previewRectangleTranslateTransform;
                }
            }

            if (ProductImage != null)
            {
                if (productImageFilled)
                {
                    productImageTranslateTransform = new TranslateTransform();
                    ProductImage.RenderTransform = productImageTranslateTransform;
                }
            }

            if (PreviewRectangleMultiProduct != null)
            {
                if (previewRectangleMultiProductFilled)
                {
                    PreviewRectangleMultiProduct.Width = previewRectangleMultiProductWidth * DesignOptions.Zoom;
                    PreviewRectangleMultiProduct.Height = previewRectangleMultiProductHeight * DesignOptions.Zoom;
                    PreviewRectangleMultiProduct.Visibility = Visibility.Visible;
                    previewRectangleMultiProductTranslateTransform = new TranslateTransform();
                    PreviewRectangleMultiProduct.RenderTransform = previewRectangleMultiProductTranslateTransform;
                }
            }

            // The normal workspace click is detached while pasting, so a click goes only to
            // HandleCopyMouseDown.
            Workspace.PreviewMouseLeftButtonDown -= Workspace_OnMouseLeftButtonDown;
            DesignCanvas.MouseMove += HandleCopyMouseMove;
            DesignCanvas.MouseLeftButtonDown += HandleCopyMouseDown;
        }


        /// <summary>
        /// Builds a new point list with every coordinate multiplied by the zoom and puts it on the
        /// preview polygon.
        /// </summary>
        private void ApplyZoomToPreviewPolygon()
        {
            PointCollection pointsMultipliedByZoom = new PointCollection();
            foreach (var point in previewPolygonPoints)
            {
                Point newPointForCopiedZone = new Point(point.X * DesignOptions.Zoom, point.Y * DesignOptions.Zoom);
                pointsMultipliedByZoom.Add(newPointForCopiedZone);
            }

            PreviewPolygon.Points = pointsMultipliedByZoom;
        }

        /// <summary>
        /// Moves the active preview with the pointer. Scrolling uses the position in ContainerGrid,
        /// while the preview uses the position in DesignCanvas.
        /// </summary>
        private void HandleCopyMouseMove(object sender, MouseEventArgs e)
        {
            var pos = e.GetPosition(ContainerGrid);
            AutoScroll(pos.X, pos.Y);
            if (previewRectangleTranslateTransform != null)
            {
                if (previewRectangleImageFilled == true)
                {
                    if (PreviewRectangle.Visibility == Visibility.Collapsed)
                    {
                        PreviewRectangle.Visibility = Visibility.Visible;
                    }

                    Point p2 = e.GetPosition(DesignCanvas);
                    // The rectangle's top-left corner follows the pointer.
                    previewRectangleTranslateTransform.X = p2.X;
                    previewRectangleTranslateTransform.Y = p2.Y;
                }
            }

            if (previewPolygonTranslateTransform != null)
            {
                if (previewPolygonImageFilled == true)
                {
                    if (PreviewPolygon.Visibility == Visibility.Collapsed)
                    {
                        PreviewPolygon.Visibility = Visibility.Visible;
                    }

                    Point mouseCoordinates = e.GetPosition(DesignCanvas);

                    // Subtracting the zoomed points' minimum puts the polygon's bounding corner
                    // under the pointer. Example: minimum X 200 and pointer X 350 give a shift of
                    // 150.
                    previewPolygonTranslateTransform.X = mouseCoordinates.X - DesignZoneHelper.GetMinX(PreviewPolygon.Points);
                    previewPolygonTranslateTransform.Y = mouseCoordinates.Y - DesignZoneHelper.GetMinY(PreviewPolygon.Points);
                }
            }

            if (productImageTranslateTransform != null)
            {
                if (productImageFilled == true)
                {
                    if (ProductImage.Visibility == Visibility.Collapsed)
                    {
                        ProductImage.Visibility = Visibility.Visible;
                    }

                    Point p3 = e.GetPosition(DesignCanvas);
                    // The icon is centred on the pointer.
                    productImageTranslateTransform.X = p3.X - ProductImage.Width / 2;
                    productImageTranslateTransform.Y = p3.Y - ProductImage.Height / 2;
                }
            }

            if (previewRectangleMultiProductTranslateTransform != null)
            {
                if (previewRectangleMultiProductFilled == true)
                {
                    if (PreviewRectangleMultiProduct.Visibility == Visibility.Collapsed)
                    {
                        PreviewRectangleMultiProduct.Visibility = Visibility.Visible;
                    }

                    Point mouseCoordinates = e.GetPosition(DesignCanvas);
                    previewRectangleMultiProductTranslateTransform.X = mouseCoordinates.X;
                    previewRectangleMultiProductTranslateTransform.Y = mouseCoordinates.Y;
                }
            }
        }

        /// <summary>
        /// Checks that the copied content fits on the floor plan at the click, then pastes zones,
        /// subzones, devices and links offset from the pointer.
        /// </summary>
        private void HandleCopyMouseDown(object sender, MouseEventArgs e)
        {
            // width and height of preview rectangle for pasted items
            double pastedItemsMinX = 100000;
            // Start values above any expected coordinate, lowered below to the copied content's
            // top-left in floor units.
            double pastedItemsMinY = 100000;
            // These locals share the field names. The backdrop size is the fallback when no
            // preview flag is set. The checks below overwrite it, and the last flag set wins.
            double previewRectangleWidth = Backdrop.ActualWidth;
            double previewRectangleHeight = Backdrop.ActualHeight;
            if (PreviewPolygon != null && previewPolygonImageFilled == true)
            {
                // Zoomed polygon points give a span in screen units, the same units as the
                // backdrop.
                previewRectangleWidth = DesignZoneHelper.GetMaxX(PreviewPolygon.Points) - DesignZoneHelper.GetMinX(PreviewPolygon.Points);
                previewRectangleHeight = DesignZoneHelper.GetMaxY(PreviewPolygon.Points) - DesignZoneHelper.GetMinY(PreviewPolygon.Points);
            }

            if (PreviewRectangle != null && previewRectangleImageFilled == true)
            {
                previewRectangleWidth = PreviewRectangle.Width;
                previewRectangleHeight = PreviewRectangle.Height;
            }

            if (ProductImage != null && productImageFilled == true)
            {
                // icon has a margin of tolerance
                previewRectangleWidth = ProductImage.Width / 2;
                // The move handler centres the icon on the pointer, so only half its size extends
                // right of and below the click.
                previewRectangleHeight = ProductImage.Height / 2;
            }

            if (PreviewRectangleMultiProduct != null && previewRectangleMultiProductFilled == true)
            {
                previewRectangleWidth = PreviewRectangleMultiProduct.Width;
                previewRectangleHeight = PreviewRectangleMultiProduct.Height;
            }

            // Content larger than the whole backdrop can never fit, so the paste is ended.
            if (previewRectangleWidth > Backdrop.ActualWidth || previewRectangleHeight > Backdrop.ActualHeight)
            {
                toasterWindow.NewToast(Criticity.Error, Resources_Design.txtCopiedItemsBiggerThanFloorPlan, Resources_Design.titleCannotPasteCopiedItems);
                EndPaste();
                return;
            }

            // The click is measured from the backdrop's canvas position. Example: left 20, width
            // 1000, click X 900 and preview width 150 give 880 + 150 = 1030, over 1000. Paste mode
            // stays active so the user can click elsewhere.
            if (((e.GetPosition(DesignCanvas).Y - Canvas.GetTop(Backdrop)) + previewRectangleHeight > Backdrop.ActualHeight)
                || ((e.GetPosition(DesignCanvas).X - Canvas.GetLeft(Backdrop)) + previewRectangleWidth > Backdrop.ActualWidth))
            {
                toasterWindow.NewToast(Criticity.Error, Resources_Design.txtCopiedItemsOutOfFloorPlan, Resources_Design.titleCannotPasteCopiedItems);
                return;
            }

            // Set only after both checks pass. EndPaste clears it on every path that follows.
            Mouse.OverrideCursor = Cursors.Wait;

            // New lists for each paste, filled by CopyDevices or the link step.
            designViewModel.CopiedLoads = new List<Tuple<ProductViewModel, int>>();
            designViewModel.CopiedBuses = new List<Tuple<ProductViewModel, int>>();

            foreach (var item in designViewModel.SelectedItemsForCopy)
            {
                // Left and top edges of each copied product in floor units, measured as in
                // ProvideMultiProductsPreviewRectangle.
                double itemWidth = item.DisplayWidth / DesignOptions.Zoom / 2;
                double itemHeight = item.DisplayHeight / DesignOptions.Zoom / 2;

                if (item.X - itemWidth < pastedItemsMinX)
                    pastedItemsMinX = item.X - itemWidth;

                if (item.Y - itemHeight < pastedItemsMinY)
                    pastedItemsMinY = item.Y - itemHeight;
            }

            var pointerCoordinates = e.GetPosition(DesignCanvas);
            double mousePosX = pointerCoordinates.X;
            double mousePosY = pointerCoordinates.Y;

            if (SelectedZonesForCopy != null && SelectedZonesForCopy.Any())
            {
                foreach (var zoneForCopy in SelectedZonesForCopy)
                {
                    // Polygon zones use their point bounds and rectangle zones their X and Y.
                    // Together with the products this gives one common origin for the whole group.
                    if (zoneForCopy.ShapeType == ZoneShapeType.Polygon)
                    {
                        if (DesignZoneHelper.GetMinX(zoneForCopy.Points) < pastedItemsMinX)
                            pastedItemsMinX = DesignZoneHelper.GetMinX(zoneForCopy.Points);

                        if (DesignZoneHelper.GetMinY(zoneForCopy.Points) < pastedItemsMinY)
                            pastedItemsMinY = DesignZoneHelper.GetMinY(zoneForCopy.Points);
                    }
                    else
                    {
                        if (zoneForCopy.X < pastedItemsMinX)
                            pastedItemsMinX = zoneForCopy.X;

                        if (zoneForCopy.Y < pastedItemsMinY)
                            pastedItemsMinY = zoneForCopy.Y;
                    }


                }


                // Reset for each top-level zone by the assignment below. Subzone results are
                // folded in with &=, so one failed subzone fails its zone.
                bool noErrorWhenPastingZone = true;

                foreach (var zoneForCopy in SelectedZonesForCopy)
                {
                    if (zoneForCopy.ShapeType == ZoneShapeType.Polygon)
                    {
                        noErrorWhenPastingZone = PastePolygonZone(zoneForCopy, mousePosX, mousePosY, pastedItemsMinX, pastedItemsMinY);
                    }
                    else
                    {
                        noErrorWhenPastingZone = PasteRectangleZone(zoneForCopy, mousePosX, mousePosY, pastedItemsMinX, pastedItemsMinY);
                    }

                    // Subzones get the same pointer and origin as their parent, so they keep their
                    // place inside it. They are skipped if the parent failed.
                    if (zoneForCopy.SubZones != null && zoneForCopy.SubZones.Any() && noErrorWhenPastingZone)
                    {
                        foreach (var subZone in zoneForCopy.SubZones)
                        {
                            if (subZone.ShapeType == ZoneShapeType.Rectangle)
                            {
                                noErrorWhenPastingZone &= PasteRectangleZone(subZone, mousePosX, mousePosY, pastedItemsMinX, pastedItemsMinY);
                            }
                            else
                            {
                                noErrorWhenPastingZone &= PastePolygonZone(subZone, mousePosX, mousePosY, pastedItemsMinX, pastedItemsMinY);
                            }
                        }
                    }

                    // A failed zone ends the paste (cursor and paste mode reset) before any
                    // devices or links are pasted.
                    if (!noErrorWhenPastingZone)
                    {
                        // Zones already pasted earlier in this loop are not removed here.
                        EndPaste();
                        return;
                    }
                }
            }

            // Gets the raw pointer position and the zoom, and converts to floor units itself.
            designViewModel.CopyDevices(mousePosX, mousePosY, pastedItemsMinX, pastedItemsMinY, DesignOptions.Zoom);
            
            // Only a single pasted item is passed to UpdateSelectedItem.
            if (designViewModel.SelectedFloor.SelectedItems.Count == 1)
            {
                UpdateSelectedItem(designViewModel.SelectedFloor.SelectedItems.First(), null, null);
            }

            // The shift, in floor units, that moves the copied content's origin to the pointer.
            // Example: pointer X 300 at zoom 2 with origin 50 gives 100.
            double differenceMouseX = (pointerCoordinates.X / DesignOptions.Zoom) - pastedItemsMinX;
            double differenceMouseY = (pointerCoordinates.Y / DesignOptions.Zoom) - pastedItemsMinY;

            designViewModel.CreateLinksOnCopiedObjects(differenceMouseX, differenceMouseY);

            EndPaste();
        }

        /// <summary>
        /// Leaves paste mode. Every paste path ends here, whether the paste succeeds, fails, is
        /// empty or is aborted.
        /// </summary>
        private void EndPaste()
        {
            DesignCanvas.MouseMove -= HandleCopyMouseMove;
            DesignCanvas.MouseLeftButtonDown -= HandleCopyMouseDown;
            // Re-attaches the handler that PasteObjects detached. Callers outside a paste remove
            // it first so it is not attached twice.
            Workspace.PreviewMouseLeftButtonDown += Workspace_OnMouseLeftButtonDown;
            PreviewRectangle.Visibility = Visibility.Hidden;
            PreviewPolygon.Visibility = Visibility.Hidden;
            ProductImage.Visibility = Visibility.Hidden;
            PreviewRectangleMultiProduct.Visibility = Visibility.Hidden;
            SelectionButton.IsChecked = false;
            pasteInProgress = false;
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// New top-left is the pointer in floor units plus the zone's offset from the group origin.
        /// Example: zoom 2, pointer 300, zone X 80, origin 50 gives 150 + 80 - 50 = 180.
        /// </summary>
        private bool PasteRectangleZone(ZoneViewModel zoneForCopy, double mouseX, double mouseY, double minX, double minY)
        {
            double pastedZoneX = (mouseX / DesignOptions.Zoom) + zoneForCopy.X - minX;
            double pastedZoneY = (mouseY / DesignOptions.Zoom) + zoneForCopy.Y - minY;

            // Four corners, starting top-left and going right, down, then left, keeping the copied
            // width and height.
            IList<Point> newRectanglePoints = new List<Point>
            {
                new Point(pastedZoneX, pastedZoneY),
                new Point(pastedZoneX + zoneForCopy.Width, pastedZoneY),
                new Point(pastedZoneX + zoneForCopy.Width,
                    pastedZoneY + zoneForCopy.Height),
                new Point(pastedZoneX, pastedZoneY + zoneForCopy.Height)
            };

            return PasteZone(zoneForCopy, pastedZoneX, pastedZoneY, newRectanglePoints);
        }

        /// <summary>
        /// Each point gets the same shift as in PasteRectangleZone. The position is passed as 0, 0
        /// because the shifted points already carry it.
        /// </summary>
        private bool PastePolygonZone(ZoneViewModel zoneForCopy, double mouseX, double mouseY, double minX, double minY)
        {
            PointCollection newPolygonPoints = new PointCollection();
            foreach (var point in zoneForCopy.Points)
            {
                double pastedPointX = (mouseX / DesignOptions.Zoom) + point.X - minX;
                double pastedPointY = (mouseY / DesignOptions.Zoom) + point.Y - minY;
                Point newPoint = new Point(pastedPointX, pastedPointY);
                newPolygonPoints.Add(newPoint);
            }

            return PasteZone(zoneForCopy, 0, 0, newPolygonPoints);
        }
    }
}
