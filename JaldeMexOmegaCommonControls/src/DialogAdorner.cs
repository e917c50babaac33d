/*
 * Adorner that paints a translucent black layer over its element's full rendered size; the modal
 * dialog adds one to the owner window's content while it is open.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace JaldeMex.Omega.Common.Controls
{
    public class DialogAdorner : Adorner
    {
        private readonly FrameworkElement adornedElement;

        public DialogAdorner(FrameworkElement adornedElement) : base(adornedElement)
        {
            this.adornedElement = adornedElement;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Alpha 100 of 255 gives roughly 39% opacity, and the zero-width pen draws no border.
            drawingContext.DrawRectangle(
                new SolidColorBrush(Color.FromArgb(100, 0, 0, 0)),
                new Pen(Brushes.Black, 0),
                new Rect(0, 0, adornedElement.ActualWidth, adornedElement.ActualHeight));
        }
    }
}
