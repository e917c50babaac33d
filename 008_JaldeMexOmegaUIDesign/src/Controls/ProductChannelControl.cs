using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace JaldeMex.Omega.UI.Design.Controls
{
	/// <summary>
	/// One channel of a product: dragging it raises DragStarted/DragDelta/DragCompleted (a link
	/// is drawn), a click raises MouseClick (scene mode, multi-floor link creation).
	/// </summary>
	public class ProductChannelControl : Thumb
	{
		/// <summary>
		/// Shared by every channel control: the view is in scene mode.
		/// </summary>
		public static bool SceneMode { get; set; }

		/// <summary>
		/// Shared: a click picks the channel for a multi-floor link.
		/// </summary>
		public static bool MultifloorLinkCreationMode { get; set; }

		// Own routed events with plain RoutedEventHandler handlers; Thumb's drag events take their
		// own argument types, so these hide them.
		public static new readonly RoutedEvent DragStartedEvent = EventManager.RegisterRoutedEvent("ChannelDragStarted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProductChannelControl));

		public static new readonly RoutedEvent DragDeltaEvent = EventManager.RegisterRoutedEvent("ChannelDragDelta", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProductChannelControl));

		public static new readonly RoutedEvent DragCompletedEvent = EventManager.RegisterRoutedEvent("ChannelDragCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProductChannelControl));

		public static readonly RoutedEvent MouseClickEvent = EventManager.RegisterRoutedEvent("MouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProductChannelControl));

		public ProductChannelControl()
		{
			Width = 12;
			Height = 12;
			Background = Brushes.LightGray;
			// The view hit-tests a Rectangle whose data context is the channel.
			var rectangle = new FrameworkElementFactory(typeof(System.Windows.Shapes.Rectangle));
			rectangle.SetBinding(System.Windows.Shapes.Shape.FillProperty, new System.Windows.Data.Binding("Background") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
			rectangle.SetValue(System.Windows.Shapes.Shape.StrokeProperty, Brushes.Gray);
			Template = new ControlTemplate(typeof(ProductChannelControl)) { VisualTree = rectangle };
			DragStarted += (s, e) => { if (!SceneMode && !MultifloorLinkCreationMode) RaiseEvent(new RoutedEventArgs(DragStartedEvent, this)); };
			DragDelta += (s, e) => { if (!SceneMode && !MultifloorLinkCreationMode) RaiseEvent(new RoutedEventArgs(DragDeltaEvent, this)); };
			DragCompleted += (s, e) =>
			{
				if (SceneMode || MultifloorLinkCreationMode || (e.HorizontalChange == 0 && e.VerticalChange == 0))
				{
					RaiseEvent(new RoutedEventArgs(MouseClickEvent, this));
				}
				else
				{
					RaiseEvent(new RoutedEventArgs(DragCompletedEvent, this));
				}
			};
		}
	}
}
