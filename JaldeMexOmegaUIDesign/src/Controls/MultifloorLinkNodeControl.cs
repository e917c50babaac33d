using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using JaldeMex.Omega.UI.Design.OmegaProduct;

namespace JaldeMex.Omega.UI.Design.Controls
{
	/// <summary>
	/// The card of a multi-floor link on one floor, showing the link's two-letter label (the same
	/// on every floor it joins). A press raises LinkClicked; the view then drags the card.
	/// </summary>
	public class MultifloorLinkNodeControl : UserControl
	{
		public static readonly RoutedEvent LinkClickedEvent = EventManager.RegisterRoutedEvent("MultifloorLinkNodeClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MultifloorLinkNodeControl));

		public MultifloorLinkNodeControl()
		{
			var label = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(4, 1, 4, 1) };
			label.SetBinding(TextBlock.TextProperty, "MultifloorLinkNodeId");
			Content = new Border { Child = label, Background = Brushes.White, BorderBrush = Brushes.DimGray, BorderThickness = new Thickness(2), CornerRadius = new CornerRadius(3) };
			Cursor = Cursors.SizeAll;
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			RaiseEvent(new LinkClickedEventArgs(DataContext as LinkViewModel, null, this, LinkClickedEvent));
		}
	}
}
