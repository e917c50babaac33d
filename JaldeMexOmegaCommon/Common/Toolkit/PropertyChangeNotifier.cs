/*
 * Watches one property of another object for changes. The constructor binds the notifier's own
 * Value one way to that property, WPF then calls OnValueChanged whenever the bound value changes,
 * and that handler raises ValueChanged with the source as sender. Dispose clears the binding,
 * after which Value no longer follows the source and no more events are raised.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace JaldeMex.Omega.Common.Toolkit
{
	/// <summary>
	/// Raises <see cref="ValueChanged"/> whenever a dependency property of an object changes, by
	/// binding its own <see cref="ValueProperty"/> to that property. The source is held weakly.
	/// </summary>
	public sealed class PropertyChangeNotifier : DependencyObject, IDisposable
	{
		/// <summary>
		/// The default is null, so the value the binding brings in at construction already counts
		/// as a change, although no handler can be subscribed to ValueChanged yet.
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
			"Value", typeof(object), typeof(PropertyChangeNotifier),
			new FrameworkPropertyMetadata(null, OnValueChanged));

		private readonly WeakReference propertySource;

		public PropertyChangeNotifier(DependencyObject propertySource, DependencyProperty property)
			: this(propertySource, new PropertyPath(property))
		{
		}

		public PropertyChangeNotifier(DependencyObject propertySource, PropertyPath property)
		{
			if (propertySource == null)
			{
				throw new ArgumentNullException(nameof(propertySource));
			}
			if (property == null)
			{
				throw new ArgumentNullException(nameof(property));
			}
			this.propertySource = new WeakReference(propertySource);
			var binding = new Binding
			{
				Path = property,
				Mode = BindingMode.OneWay,
				Source = propertySource
			};
			BindingOperations.SetBinding(this, ValueProperty, binding);
		}

		public event EventHandler ValueChanged;

		public DependencyObject PropertySource => propertySource.Target as DependencyObject;

		public object Value
		{
			get => GetValue(ValueProperty);
			set => SetValue(ValueProperty, value);
		}

		public void Dispose()
		{
			BindingOperations.ClearBinding(this, ValueProperty);
		}

		private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var notifier = (PropertyChangeNotifier)d;
			// The sender is the source read back from the weak reference, so it is null once that
			// object has been collected.
			notifier.ValueChanged?.Invoke(notifier.PropertySource, EventArgs.Empty);
		}
	}
}
