using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace JaldeMex.Omega.Common.Controls.Adorners
{
    /// <summary>
    /// The ghost image of a dragged item, drawn over the adorned element and moved with the
    /// pointer through <see cref="UpdatePosition"/>.
    /// </summary>
    public class DragDropAdorner : Adorner
    {
        private readonly UIElement ghost;
        private readonly bool centerOnPointer;
        private Point position;

        /// <param name="adornedElement">element in whose coordinates the positions are given</param>
        /// <param name="ghost">what is drawn (usually a captured snapshot)</param>
        /// <param name="centerOnPointer">true: the ghost's centre follows the pointer; false: its
        /// top-left corner does</param>
        public DragDropAdorner(UIElement adornedElement, UIElement ghost, bool centerOnPointer) : base(adornedElement)
        {
            this.ghost = ghost;
            this.centerOnPointer = centerOnPointer;
            IsHitTestVisible = false;
            AddVisualChild(ghost);
        }

        public void UpdatePosition(Point newPosition)
        {
            position = newPosition;
            AdornerLayer.GetAdornerLayer(AdornedElement)?.Update(AdornedElement);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => ghost;

        protected override Size MeasureOverride(Size constraint)
        {
            ghost.Measure(constraint);
            return ghost.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            ghost.Arrange(new Rect(ghost.DesiredSize));
            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var x = position.X;
            var y = position.Y;
            if (centerOnPointer)
            {
                x -= ghost.DesiredSize.Width / 2;
                y -= ghost.DesiredSize.Height / 2;
            }
            var result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(x, y));
            return result;
        }
    }
}
