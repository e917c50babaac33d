/*
 * Hosts the DALI configuration screen, builds its view model from the installation passed in, and
 * manages one drag-and-drop adorner drawn over ContainerGrid. The adorner layer is looked up only
 * in the Loaded handler, so AddAdorner and SetAdorner need the control to have loaded first.
 * Drag-over moves the current adorner to the mouse position. A drop, or the mouse entering with
 * the left button up, removes it. When the dispatcher starts shutting down,
 * DaliKnxHelper.DisposeAll is called.
 */
using JaldeMex.Omega.Common.Controls.Themes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using JaldeMex.Omega.Common.Controls.Adorners;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.UI.Dali.Knx;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Dali.Controls
{
    /// <summary>
    /// Interaction logic for DaliConfigurationView.xaml
    /// </summary>
    public partial class DaliConfigurationView : UserControl, IDragDropAdornerSupport
    {
        private readonly DaliConfigurationViewModel daliViewModel;

        private DragDropAdorner adorner;
        private AdornerLayer adornerLayer;

        public DaliConfigurationView(Installation installation)
        {
            ThemesHelper.InitializeDesignTimeResources(this);

            // DataContext is set before InitializeComponent, so the XAML bindings find the view
            // model already in place when they are created.
            this.daliViewModel = new DaliConfigurationViewModel(installation);
            DataContext = daliViewModel;
            this.InitializeComponent();

            Drop += DaliConfigurationView_Drop;
            MouseEnter += this.DaliConfigurationView_MouseEnter;

            Loaded += DaliConfigurationView_Loaded;
            this.Dispatcher.ShutdownStarted += this.Dispatcher_ShutdownStarted;
        }

        public void Refresh()
        {
            this.daliViewModel.Refresh();
        }

        public void AddAdorner(Adorner newAdorner)
        {
            // Only DragDropAdorner is accepted because the field is typed to it and the drag-over
            // handler calls its UpdatePosition; any other adorner type raises
            // NotSupportedException.
            var newDragDropAdorner = newAdorner as DragDropAdorner;
            if (newDragDropAdorner == null)
            {
                throw new System.NotSupportedException("Adorners that are not of type DragDropAdorner are not supported.");
            }
            this.adorner = newDragDropAdorner;
            this.adornerLayer.Add(this.adorner);
        }

        public void SetAdorner(DragDropAdorner newAdorner)
        {
            this.adorner = newAdorner;
            this.adornerLayer.Add(this.adorner);
        }

        public void RemoveAdorner()
        {
            // With no adorner the layer is not touched, so this also works before Loaded has set
            // adornerLayer.
            if (this.adorner != null)
            {
                this.adornerLayer.Remove(this.adorner);
            }
            this.adorner = null;
        }

        public UIElement GetUIElement()
        {
            return this;
        }

        private void Dispatcher_ShutdownStarted(object sender, System.EventArgs e)
        {
            DaliKnxHelper.DisposeAll();
        }

        private void DaliConfigurationView_Loaded(object sender, RoutedEventArgs e)
        {
            adornerLayer = AdornerLayer.GetAdornerLayer(ContainerGrid);
        }

        private void DaliConfigurationView_MouseEnter(object sender, MouseEventArgs e)
        {
            // A mouse entering with the left button up means no drag is in progress, so an adorner
            // left over from an earlier drag is cleared.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                if (this.adorner != null)
                {
                    this.RemoveAdorner();
                }
            }
        }

        private void DaliConfigurationView_Drop(object sender, DragEventArgs e)
        {
            this.RemoveAdorner();
        }

        private void DaliConfigurationView_DragOver(object sender, DragEventArgs e)
        {
            if (this.adorner != null)
            {
                // The position is taken relative to ContainerGrid, the same element the adorner
                // layer was fetched for, so adorner coordinates match the layer.
                var mousePosition = e.GetPosition(ContainerGrid);
                this.adorner.UpdatePosition(mousePosition);
                this.adornerLayer.Update(this.adorner.AdornedElement);
            }
        }
    }
}
