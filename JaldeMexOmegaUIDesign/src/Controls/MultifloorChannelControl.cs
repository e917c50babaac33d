using System.Windows;

namespace JaldeMex.Omega.UI.Design.Controls
{
	/// <summary>
	/// The ghost channel in the corner of the plan: dropping a link on it starts a multi-floor link.
	/// It is a channel control (the view hit-tests its rectangle and reads its centre), whose own
	/// drag raises the MultifloorDrag events, handled like a channel's.
	/// </summary>
	public class MultifloorChannelControl : ProductChannelControl
	{
		public static readonly RoutedEvent MultifloorDragStartedEvent = EventManager.RegisterRoutedEvent("MultifloorDragStarted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MultifloorChannelControl));

		public static readonly RoutedEvent MultifloorDragDeltaEvent = EventManager.RegisterRoutedEvent("MultifloorDragDelta", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MultifloorChannelControl));

		public static readonly RoutedEvent MultifloorDragCompletedEvent = EventManager.RegisterRoutedEvent("MultifloorDragCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MultifloorChannelControl));

		public MultifloorChannelControl()
		{
			Width = 24;
			Height = 24;
			Background = System.Windows.Media.Brushes.LightSteelBlue;
		}

		protected override RoutedEvent StartedEvent => MultifloorDragStartedEvent;

		protected override RoutedEvent DeltaEvent => MultifloorDragDeltaEvent;

		protected override RoutedEvent CompletedEvent => MultifloorDragCompletedEvent;
	}
}
