using JaldeMex.Omega.Common.Controls.Themes;
using JaldeMex.Omega.Common.Controls.Adorners;
using JaldeMex.Omega.Common.Toolkit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JaldeMex.Omega.UI.Dali.Controls {
	/// <summary>
	/// Interaction logic for DaliDeviceView.xaml
	/// </summary>
	public partial class DaliDeviceView : System.Windows.Controls.UserControl {

		public static readonly DependencyProperty DragDropAdornerSupportProperty =
			DependencyProperty.Register(
				nameof(DragDropAdornerSupport),
				typeof(IDragDropAdornerSupport),
				typeof(DaliDeviceView), new PropertyMetadata(default(IDragDropAdornerSupport), OnDragDropAdornerSupportChanged));

		public DaliDeviceView() {
			// This runs before InitializeComponent so the XAML can find these resources while it
			// loads.
			ThemesHelper.InitializeDesignTimeResources(this);
			InitializeComponent();
		}

		/// <summary>
		/// This property manages the way this control class is used in drag-drop operations.
		/// See <seealso cref="IDragDropAdornerSupport"/> for general information.
		/// <para/>
		/// Note that the support object does not know the actual source thumbnails,
		/// so it will delegate the thumbnail creation back to the corresponding source control.
		/// </summary>
		public IDragDropAdornerSupport DragDropAdornerSupport {
			get => (IDragDropAdornerSupport)GetValue(DragDropAdornerSupportProperty);
			set => SetValue(DragDropAdornerSupportProperty, value);
		}

		/// <summary>
		/// Extends the base implementation of the method by
		/// starting a drag operation for the pressed device when drag-drop support is assigned.
		/// </summary>
		/// <param name="e">the saved mouse event information</param>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
			// The pressed element must be a FrameworkElement whose DataContext is a
			// DaliDeviceViewModel; anything else makes these casts throw.
			var src = (FrameworkElement)e.Source;
			DaliDeviceViewModel item = (DaliDeviceViewModel)src.DataContext;
			if (this.DragDropAdornerSupport != null) {
				var data = new DataObject("DaliDevice", item);
				data.SetData("source", e.Source);
				// The thumbnail keeps the element's on-screen size and is drawn at 80% opacity.
				var thumbnail = BitmapHelpers.CaptureVisual(src, new Rect(0, 0, src.ActualWidth, src.ActualHeight));
				thumbnail.Width = src.ActualWidth;
				thumbnail.Height = src.ActualHeight;
				thumbnail.Opacity = 0.8;
				var adorner = new DragDropAdorner(DragDropAdornerSupport.GetUIElement(), thumbnail, true);
				DragDropAdornerSupport.AddAdorner(adorner);
				// This call blocks until the drop ends. Targets get the view model under
				// "DaliDevice" and the pressed element under "source", and only Copy is offered.
				DragDrop.DoDragDrop(this, data, DragDropEffects.Copy);
			}
		}

		/// <summary>
		/// This property's change callback adds or removes the <see cref="QueryContinueDragEvent"/>
		/// handler to the event's routing chain above this control when the value changes.
		/// </summary>
		/// <param name="sender">this control</param>
		/// <param name="e">notified property change information</param>
		private static void OnDragDropAdornerSupportChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
			var ctrl = sender as DaliDeviceView;
			if (ctrl == null) {
				return;
			}
			// Dropping onto this view is enabled exactly while a support object is assigned.
			ctrl.AllowDrop = e.NewValue != null;
			if (e.OldValue is IDragDropAdornerSupport oldVal) {
				// Removal only works if GetHandlerForSupport returns an equal delegate for the
				// same support object as when the handler was added.
				ctrl.RemoveHandler(QueryContinueDragEvent, DragHandlerProvider.GetHandlerForSupport(oldVal));
			}
			if (e.NewValue is IDragDropAdornerSupport newVal) {
				ctrl.AddHandler(QueryContinueDragEvent, DragHandlerProvider.GetHandlerForSupport(newVal));
			}
		}

	}

}
