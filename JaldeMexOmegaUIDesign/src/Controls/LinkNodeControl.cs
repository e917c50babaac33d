using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using JaldeMex.Omega.UI.Design.OmegaProduct;

namespace JaldeMex.Omega.UI.Design.Controls
{
	/// <summary>
	/// The node of a link, where its lines meet. A press raises LinkClicked; the view then drags
	/// the node with the mouse.
	/// </summary>
	public class LinkNodeControl : UserControl
	{
		public static readonly RoutedEvent LinkClickedEvent = EventManager.RegisterRoutedEvent("LinkNodeClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LinkNodeControl));

		public LinkNodeControl()
		{
			Content = new Ellipse { Width = 14, Height = 14, Fill = Brushes.White, Stroke = Brushes.DimGray, StrokeThickness = 2 };
			Cursor = Cursors.SizeAll;
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			RaiseEvent(new LinkClickedEventArgs(DataContext as LinkViewModel, null, this, LinkClickedEvent));
		}
	}
}
