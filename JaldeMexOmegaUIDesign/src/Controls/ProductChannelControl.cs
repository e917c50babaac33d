using System.Runtime.CompilerServices;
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

		// The events a drag raises; the multi-floor channel raises its own.
		protected virtual RoutedEvent StartedEvent => DragStartedEvent;

		protected virtual RoutedEvent DeltaEvent => DragDeltaEvent;

		protected virtual RoutedEvent CompletedEvent => DragCompletedEvent;

		public static readonly RoutedEvent MouseClickEvent = EventManager.RegisterRoutedEvent("MouseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProductChannelControl));

		// The control that shows each channel, for the link lines drawn to it.
		private static readonly ConditionalWeakTable<OmegaProduct.ChannelViewModel, ProductChannelControl> Shown = new ConditionalWeakTable<OmegaProduct.ChannelViewModel, ProductChannelControl>();

		// Outermost canvas above the control (the plan) and the control's centre in it when last seen.
		private Canvas plan;
		private Point? lastCenter;

		// A move was seen since the press: the release ends a drag, not a click.
		private bool dragging;

		/// <summary>
		/// The control that shows the channel on a loaded plan, or null.
		/// </summary>
		public static ProductChannelControl GetControl(OmegaProduct.ChannelViewModel channel)
		{
			if (channel != null && Shown.TryGetValue(channel, out var control) && control.IsLoaded)
			{
				return control;
			}
			return null;
		}

		public ProductChannelControl()
		{
			Loaded += (s, e) =>
			{
				if (DataContext is OmegaProduct.ChannelViewModel channel)
				{
					Shown.AddOrUpdate(channel, this);
				}
				plan = null;
				for (DependencyObject parent = VisualTreeHelper.GetParent(this); parent != null; parent = VisualTreeHelper.GetParent(parent))
				{
					if (parent is Canvas canvas)
					{
						plan = canvas;
					}
				}
				lastCenter = null;
			};
			Unloaded += (s, e) => { plan = null; };
			// When the control's place on the plan changes (a product or zone moved, a zoom), the
			// lines of its links are redrawn.
			LayoutUpdated += (s, e) =>
			{
				if (plan == null || !plan.IsAncestorOf(this) || !(DataContext is OmegaProduct.ChannelViewModel channel))
				{
					return;
				}
				var center = TransformToAncestor(plan).Transform(new Point(ActualWidth / 2, ActualHeight / 2));
				if (lastCenter != center)
				{
					lastCenter = center;
					RaiseEvent(new LinkInvalidationSuggestedEventArgs(channel, this, LinkCanvas.LinkInvalidationSuggestedEvent));
				}
			};

			Width = 12;
			Height = 12;
			Background = Brushes.LightGray;
			// The view hit-tests a Rectangle whose data context is the channel.
			var rectangle = new FrameworkElementFactory(typeof(System.Windows.Shapes.Rectangle));
			rectangle.SetBinding(System.Windows.Shapes.Shape.FillProperty, new System.Windows.Data.Binding("Background") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
			rectangle.SetValue(System.Windows.Shapes.Shape.StrokeProperty, Brushes.Gray);
			Template = new ControlTemplate(typeof(ProductChannelControl)) { VisualTree = rectangle };
			// The drag (and its rubber line) starts with the first move, so a press released
			// without one is a click only.
			DragStarted += (s, e) => dragging = false;
			DragDelta += (s, e) =>
			{
				if (!SceneMode && !MultifloorLinkCreationMode)
				{
					if (!dragging)
					{
						dragging = true;
						RaiseEvent(new RoutedEventArgs(StartedEvent, this));
					}
					RaiseEvent(new RoutedEventArgs(DeltaEvent, this));
				}
			};
			DragCompleted += (s, e) =>
			{
				if (SceneMode || MultifloorLinkCreationMode || !dragging)
				{
					RaiseEvent(new RoutedEventArgs(MouseClickEvent, this));
				}
				else
				{
					RaiseEvent(new RoutedEventArgs(CompletedEvent, this));
				}
			};
		}
	}
}
