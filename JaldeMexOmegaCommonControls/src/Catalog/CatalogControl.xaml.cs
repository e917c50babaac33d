/*
 * Turns a left-button press and move over the product list into a drag of the entry under the
 * pointer. The press handler must run first to set dragStart; the move handler measures from it,
 * then builds the data, shows the ghost, blocks in DoDragDrop and removes the ghost.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using JaldeMex.Omega.Common.Controls.Adorners;
using JaldeMex.Omega.Common.Toolkit;

namespace JaldeMex.Omega.Common.Controls.Catalog
{
    /// <summary>
    /// Lists the <c>Products</c> of its DataContext (a catalogue of
    /// <see cref="CatalogProductViewModel"/>) and lets them be dragged out: the drag carries the
    /// product under "Product" and "catalog" under "source", and the nearest enclosing
    /// <see cref="IDragDropAdornerSupport"/> shows its ghost.
    /// </summary>
    public partial class CatalogControl : UserControl
    {
        private Point dragStart;

        public CatalogControl()
        {
            InitializeComponent();
        }

        private void ProductsList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Taken relative to the window, as the move handler's position is, so the two can be
            // subtracted.
            dragStart = e.GetPosition(null);
        }

        private void ProductsList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            var delta = dragStart - e.GetPosition(null);
            // The drag is abandoned only while both axes stay under their minimum: if both
            // minimums were 4, a move of (3, 2) is ignored, while (5, 0) starts a drag.
            if (System.Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance
                && System.Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            // The hit element may lie deep inside the item; no drag starts off an item or when the
            // item's data is not a product.
            var container = FindAncestor<ListBoxItem>(e.OriginalSource as DependencyObject);
            if (!(container?.DataContext is CatalogProductViewModel product))
            {
                return;
            }

            var data = new DataObject("Product", product);
            data.SetData("source", "catalog");

            var support = FindAncestor<IDragDropAdornerSupport>(this);
            if (support != null)
            {
                var ghost = BitmapHelpers.CaptureVisual(container, new Rect(0, 0, container.ActualWidth, container.ActualHeight));
                if (ghost != null)
                {
                    ghost.Opacity = 0.8;
                    ghost.Width = container.ActualWidth;
                    ghost.Height = container.ActualHeight;
                    support.RemoveAdorner();
                    support.AddAdorner(new DragDropAdorner(support.GetUIElement(), ghost, true));
                }
            }

            // Blocks until the drop or the cancel.
            DragDrop.DoDragDrop(container, data, DragDropEffects.Copy | DragDropEffects.Move);
            support?.RemoveAdorner();
        }

        private static T FindAncestor<T>(DependencyObject element) where T : class
        {
            while (element != null && !(element is T))
            {
                // Visuals climb the visual tree, other elements the logical tree; the walk checks
                // the element itself first and yields null at the root.
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return element as T;
        }
    }
}
