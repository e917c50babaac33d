/*
 * Provides a drop target control that re-raises its inner drop as its own Drop event. It exposes
 * ItemsSource and DragDropAdornerSupport as bindable dependency properties. Assigning
 * DragDropAdornerSupport turns AllowDrop on or off and moves the QueryContinueDrag handler from
 * the old support object to the new one.
 */
using JaldeMex.Omega.Common.Controls.Themes;
using System;
using System.Windows;
using System.Windows.Controls;

namespace JaldeMex.Omega.UI.Dali.Controls
{
    /// <summary>
    /// Interaction logic for DaliDeviceDropZone.xaml
    /// </summary>
    public partial class DaliDeviceDropZone : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(object), typeof(DaliDeviceDropZone), new PropertyMetadata(null, OnItemsSourceChanged));

        public event EventHandler<DragEventArgs> Drop;

        public DaliDeviceDropZone()
        {
            ThemesHelper.InitializeDesignTimeResources(this);

            InitializeComponent();
        }

        private void SemiAutomaticDropZone_Drop(object sender, DragEventArgs e)
        {
            // Copying the delegate to a local means a handler removed on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            EventHandler<DragEventArgs> ht = Drop;
            if (ht != null)
            {
                // Listeners receive this control as the sender rather than the original sender of
                // the inner drop.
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
            var dropZone = sender as DaliDeviceDropZone;
            if (dropZone == null)
            {
                return;
            }

            // This writes back the value that was just stored; WPF raises no change for an
            // unchanged value, so the callback is not entered again.
            dropZone.ItemsSource = e.NewValue;
        }

        public static readonly DependencyProperty DragDropAdornerSupportProperty = DependencyProperty.Register("DragDropAdornerSupport", typeof(Common.Toolkit.IDragDropAdornerSupport), typeof(DaliDeviceDropZone), new PropertyMetadata(null, OnDragDropAdornerSupportChanged));

        public Common.Toolkit.IDragDropAdornerSupport DragDropAdornerSupport
        {
            get { return (Common.Toolkit.IDragDropAdornerSupport)GetValue(DragDropAdornerSupportProperty); }
            set { SetValue(DragDropAdornerSupportProperty, value); }
        }

        private static void OnDragDropAdornerSupportChanged(DependencyObject sender,
                            DependencyPropertyChangedEventArgs e)
        {
            var dropZone = sender as DaliDeviceDropZone;
            if (dropZone == null)
            {
                return;
            }
            // Drops are accepted only while a support object is bound; setting null disables them.
            dropZone.AllowDrop = (e.NewValue != null);
            if (e.OldValue is Common.Toolkit.IDragDropAdornerSupport old) // remove old handler
            {
                // Removal takes effect only if GetHandlerForSupport returns an equal delegate for
                // the same support object as when the handler was added.
                dropZone.RemoveHandler(
                    QueryContinueDragEvent,
                    Common.Toolkit.DragHandlerProvider.GetHandlerForSupport(old)
                    );
            }

            if (e.NewValue is Common.Toolkit.IDragDropAdornerSupport v) // add new handler
            {
                dropZone.AddHandler(
                    QueryContinueDragEvent,
                    Common.Toolkit.DragHandlerProvider.GetHandlerForSupport(v));
            }
        }
    }
}
