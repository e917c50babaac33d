using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using JaldeMex.Omega.UI.Design.OmegaProduct;

namespace JaldeMex.Omega.UI.Design.Controls
{
	/// <summary>
	/// A link on the plan: its node (a link node card, or the lettered card of a multi-floor link)
	/// at the link's X, Y and a line from the node to each member channel shown on this floor.
	/// The control sits at (0,0) of the link canvas. A click on a line raises LinkClicked with the
	/// member at the line's end.
	/// </summary>
	public class LinkControl : UserControl
	{
		public static readonly RoutedEvent LinkClickedEvent = EventManager.RegisterRoutedEvent("LinkLineClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LinkControl));

		private readonly Canvas root = new Canvas();
		private readonly Canvas lines = new Canvas();
		private readonly LinkNodeControl node = new LinkNodeControl();
		private readonly MultifloorLinkNodeControl multifloorNode = new MultifloorLinkNodeControl();

		public LinkControl()
		{
			Content = root;
			// The nodes stay in the tree while lines are redrawn, so a node keeps the mouse
			// capture while the view drags it.
			root.Children.Add(lines);
			root.Children.Add(node);
			root.Children.Add(multifloorNode);
			DataContextChanged += (s, e) =>
			{
				if (e.OldValue is LinkViewModel oldLink) oldLink.PropertyChanged -= OnLinkPropertyChanged;
				if (e.NewValue is LinkViewModel newLink) newLink.PropertyChanged += OnLinkPropertyChanged;
				Redraw();
			};
			Loaded += (s, e) => Redraw();
		}

		private LinkViewModel Link => DataContext as LinkViewModel;

		private void OnLinkPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "":
				case "CanShow":
				case "IsSelected":
				case "MultifloorLinkNodeId":
					Redraw();
					break;
			}
		}

		/// <summary>
		/// Draws the node and the lines from the current positions of the link and its channels.
		/// </summary>
		public void Redraw()
		{
			lines.Children.Clear();
			var link = Link;
			if (link == null || !IsLoaded)
			{
				node.Visibility = Visibility.Collapsed;
				multifloorNode.Visibility = Visibility.Collapsed;
				return;
			}
			Visibility = link.CanShow ? Visibility.Visible : Visibility.Collapsed;
			var zoom = DesignView.GetDesignOptions(this)?.Zoom ?? 1.0;
			var nodeCenter = new Point(link.X * zoom, link.Y * zoom);
			var stroke = link.IsSelected ? (Brush)(TryFindResource("SEColor_SkyBlue") ?? Brushes.DeepSkyBlue) : Brushes.DimGray;
			foreach (var member in link.Members)
			{
				var channelControl = ProductChannelControl.GetControl(member);
				// Members on another floor have no control on this plan.
				if (channelControl == null || channelControl.FindCommonVisualAncestor(this) == null)
				{
					continue;
				}
				var end = channelControl.TransformToVisual(lines).Transform(new Point(channelControl.ActualWidth / 2, channelControl.ActualHeight / 2));
				var line = new Line { X1 = nodeCenter.X, Y1 = nodeCenter.Y, X2 = end.X, Y2 = end.Y, Stroke = stroke, StrokeThickness = link.IsSelected ? 3 : 2 };
				var channel = member;
				line.MouseLeftButtonDown += (s, e) =>
				{
					RaiseEvent(new LinkClickedEventArgs(link, channel, this, LinkClickedEvent));
					e.Handled = true;
				};
				lines.Children.Add(line);
			}
			bool multifloor = !string.IsNullOrEmpty(link.MultifloorLinkNodeId);
			node.Visibility = multifloor ? Visibility.Collapsed : Visibility.Visible;
			multifloorNode.Visibility = multifloor ? Visibility.Visible : Visibility.Collapsed;
			FrameworkElement nodeControl = multifloor ? multifloorNode : node;
			nodeControl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			Canvas.SetLeft(nodeControl, nodeCenter.X - nodeControl.DesiredSize.Width / 2);
			Canvas.SetTop(nodeControl, nodeCenter.Y - nodeControl.DesiredSize.Height / 2);
		}
	}
}
