/*
 * Provides the same drop target behaviour for the source side. The inner drop is forwarded through
 * this control's own Drop event, and ItemsSource is a plain bindable value. Binding a
 * DragDropAdornerSupport enables dropping and attaches that support's QueryContinueDrag handler in
 * place of any previous one.
 */
using JaldeMex.Omega.Common.Controls.Themes;
using System;
using System.Windows;
using System.Windows.Controls;

using JaldeMex.Omega.Common.Toolkit;

namespace JaldeMex.Omega.UI.Dali.Controls
{
    /// <summary>
    /// Interaction logic for DaliDeviceDropZoneSource.xaml
    /// </summary>
    public partial class DaliDeviceDropZoneSource : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(object), typeof(DaliDeviceDropZoneSource), new PropertyMetadata(null, OnItemsSourceChanged));

        public event EventHandler<DragEventArgs> Drop;

        public DaliDeviceDropZoneSource()
        {
            ThemesHelper.InitializeDesignTimeResources(this);

            this.InitializeComponent();
        }

        private void SemiAutomaticDropZone_Drop(object sender, DragEventArgs e)
        {
            // Reading the event into a local first means a concurrent unsubscribe cannot null it
            // between the check and the invocation.
            EventHandler<DragEventArgs> ht = this.Drop;
            if (ht != null)
            {
                ht(this, e);
            }
        }

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        private static void OnItemsSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DaliDeviceDropZoneSource dropZone = sender as DaliDeviceDropZoneSource;
            if (dropZone == null) return;
            // Reassigning the value the property already holds raises no new WPF change
            // notification, so this does not recurse.
            dropZone.ItemsSource = e.NewValue;
        }

        public static readonly DependencyProperty DragDropAdornerSupportProperty = DependencyProperty.Register("DragDropAdornerSupport", typeof(IDragDropAdornerSupport), typeof(DaliDeviceDropZoneSource), new PropertyMetadata(null, OnDragDropAdornerSupportChanged));

        public IDragDropAdornerSupport DragDropAdornerSupport
        {
            get { return (IDragDropAdornerSupport)GetValue(DragDropAdornerSupportProperty); }
            set { SetValue(DragDropAdornerSupportProperty, value); }
        }

        private static void OnDragDropAdornerSupportChanged(DependencyObject sender,
                            DependencyPropertyChangedEventArgs e)
        {
            var dropZone = sender as DaliDeviceDropZoneSource;
            if (dropZone == null) return;
            // A null support turns AllowDrop off, so clearing the binding also stops the control
            // from accepting drops.
            dropZone.AllowDrop = (e.NewValue != null);
            // The old handler is detached before the new one is attached, so the control does not
            // keep a handler for a replaced support. Detaching relies on GetHandlerForSupport
            // returning an equal delegate for the same object.
            var old = e.OldValue as IDragDropAdornerSupport;
            if (old != null) // remove old handler
            {
                dropZone.RemoveHandler(
                    QueryContinueDragEvent,
                    DragHandlerProvider.GetHandlerForSupport(old)
                    );
            }
            var v = e.NewValue as IDragDropAdornerSupport;
            if (v != null) // add new handler
            {
                dropZone.AddHandler(
                    QueryContinueDragEvent,
                    DragHandlerProvider.GetHandlerForSupport(v));
            }
        }
    }
}
