/*
 * Keeps one child control for each view model in Items and places each control centred on the
 * model's X and Y, scaled by the design zoom. Subclasses supply ProvideControlForItem, and the
 * canvas tracks which control belongs to which model in a dictionary. Replacing Items rebuilds
 * every control; change notifications from the collection add or remove only the affected
 * controls. Controls join Children only once the canvas is loaded. After that, changes to X or Y,
 * changes to the zoom and changes to a child's desired size all reposition the control.
 */
using System.Windows;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Markup;
using JaldeMex.Omega.UI.Design;
using JaldeMex.Omega.UI.Design.Controls;

namespace JaldeMex.Omega.UI.Design.Controls
{
  [ContentProperty("Items")]
  public abstract class SelectableCanvas<TViewModel, TControl> : Canvas
    where TViewModel : SelectableItem
    where TControl : FrameworkElement
  {
    /// <summary>
    /// Each view model maps to exactly one control. Because Dictionary.Add throws on a duplicate
    /// key, the same item appearing twice in Items throws.
    /// </summary>
    private readonly Dictionary<TViewModel, TControl> itemsToChildren = new Dictionary<TViewModel, TControl>();
    private DesignOptions _designOptions;

    protected SelectableCanvas()
    {
      this.Loaded += OnLoaded;
      this.Unloaded += OnUnloaded;
    }

    protected abstract TControl ProvideControlForItem(TViewModel item);

    public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items",
      typeof(IEnumerable), typeof(SelectableCanvas<TViewModel, TControl>),
      new PropertyMetadata(null, OnItemsChanged));

    public IEnumerable Items
    {
      get => (IEnumerable)GetValue(ItemsProperty);
      set => SetValue(ItemsProperty, value);
    }

    private static void OnItemsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      // A wait cursor is shown while all children are rebuilt, and the previous cursor is put back
      // afterwards.
      var oldCursor = Mouse.OverrideCursor;
      Mouse.OverrideCursor = Cursors.Wait;
      var thisCanvas = sender as SelectableCanvas<TViewModel, TControl>;
      if (thisCanvas != null)
      {
        if (e.OldValue is INotifyCollectionChanged oldResult)
        {
          // This static callback moves the collection subscription to the new collection, so that
          // later changes are applied to this instance.
          oldResult.CollectionChanged -= thisCanvas.OnItemsChanged;
        }

        if (e.NewValue is INotifyCollectionChanged newResult)
        {
          newResult.CollectionChanged += thisCanvas.OnItemsChanged;
        }

        thisCanvas.ResetChildren();
      }
      Mouse.OverrideCursor = oldCursor;
    }

    private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // A Move only changes order, which does not affect canvas positions, so it falls through
      // with no change.
      switch (e.Action)
      {
        case NotifyCollectionChangedAction.Add:
          {
            AddChildrenForItems(e.NewItems);
            break;
          }

        case NotifyCollectionChangedAction.Remove:
          {
            RemoveChildrenForItems(e.OldItems);
            break;
          }

        case NotifyCollectionChangedAction.Replace:
          {
            RemoveChildrenForItems(e.OldItems);
            AddChildrenForItems(e.NewItems);
            break;
          }

        case NotifyCollectionChangedAction.Reset:
          {
            ResetChildren();
            break;
          }
      }
    }

    protected override void OnChildDesiredSizeChanged(UIElement child)
    {
      if (child is TControl control && control.DataContext is TViewModel vm)
      {
        // Positions use DesiredSize here. For example, with X=50, zoom 2 and a width of 40, Left
        // is 100-20=80.
        SetLeft(control, vm.X * DesignView.GetDesignOptions(this).Zoom - (control.DesiredSize.Width / 2));
        SetTop(control, vm.Y * DesignView.GetDesignOptions(this).Zoom - (control.DesiredSize.Height / 2));
        OnPositionUpdated(vm, control);
      }
    }

    private void AddChildrenForItems(IList addedItems)
    {
      foreach (var addedItem in addedItems)
      {
        AddItem(addedItem);
      }
    }

    private void RemoveChildrenForItems(IList removedItems)
    {
      foreach (var removedItem in removedItems)
      {
        RemoveItem(removedItem);
      }
    }

    private void ResetChildren()
    {
      // The keys are copied first, because RemoveItem changes the dictionary during the loop.
      foreach (var item in new List<TViewModel>(itemsToChildren.Keys))
      {
        RemoveItem(item);
      }

      if (Items != null)
      {
        foreach (var item in Items)
        {
          AddItem(item);
        }
      }
    }

    private void AddItem(object addedItem)
    {
      // Items that are not TViewModel are ignored, both here and in RemoveItem.
      if (addedItem is TViewModel vm)
      {
        var control = ProvideControlForItem(vm);
        itemsToChildren.Add(vm, control);
        vm.PropertyChanged += OnItemPropertyChanged;
        UpdatePositionRelativeToCanvas(vm);
      }
    }

    private void RemoveItem(object removedItem)
    {
      if (removedItem is TViewModel vm)
      {
        // The indexer throws if the item was never added.
        var control = itemsToChildren[vm];
        DisposeControl(control);
        Children.Remove(control);
        vm.PropertyChanged -= OnItemPropertyChanged;
        itemsToChildren.Remove(vm);
      }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      // The options are kept in a field so that Unloaded can detach from the same object.
      _designOptions = DesignView.GetDesignOptions(this);
      if (_designOptions != null)
      {
        _designOptions.ZoomChanged += OnZoomChanged;
        foreach (var vm in itemsToChildren.Keys)
        {
          UpdatePositionRelativeToCanvas(vm);
        }
      }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      if (_designOptions != null)
      {
        _designOptions.ZoomChanged -= OnZoomChanged;
      }
    }

    private void OnZoomChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      foreach (var vm in itemsToChildren.Keys)
      {
        UpdatePositionRelativeToCanvas(vm);
      }
    }

    private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // An empty property name means all properties changed, so the control is repositioned.
      if ((e.PropertyName == "X") || (e.PropertyName == "Y") || (e.PropertyName == string.Empty))
      {
        UpdatePositionRelativeToCanvas((TViewModel)sender);
      }
    }

    private void UpdatePositionRelativeToCanvas(TViewModel item)
    {
      var control = itemsToChildren[item];

      // Before the canvas loads, nothing is added or placed; OnLoaded later repeats this for every
      // item.
      if (this.IsLoaded)
      {
        if (!this.Children.Contains(control))
        {
          this.Children.Add(control);
          // UpdateLayout runs a layout pass so that ActualWidth and ActualHeight can be read
          // below.
          control.UpdateLayout();
        }
        // If the size is still 0×0, the first placement has no centring offset. Once layout has
        // run, the placement is repeated with the real size; for example, X=10, zoom 1 and a width
        // of 20 go from 10 to 0.
        bool resetCoords = (control.ActualWidth.Equals(0.0) && control.ActualHeight.Equals(0.0));
        SetLeft(control, item.X * DesignView.GetDesignOptions(this).Zoom - (control.ActualWidth / 2));
        SetTop(control, item.Y * DesignView.GetDesignOptions(this).Zoom - (control.ActualHeight / 2));
        control.UpdateLayout();
        if (resetCoords)
        {
          SetLeft(control, item.X * DesignView.GetDesignOptions(this).Zoom - (control.ActualWidth / 2));
          SetTop(control, item.Y * DesignView.GetDesignOptions(this).Zoom - (control.ActualHeight / 2));
        }
        OnPositionUpdated(item, control);
      }
    }

    /// <summary>
    /// This hook runs before a control is removed from Children.
    /// </summary>
    protected virtual void DisposeControl(TControl control)
    {
    }

    /// <summary>
    /// This hook runs after each placement, with the control already at its new Left and Top.
    /// </summary>
    protected virtual void OnPositionUpdated(TViewModel item, TControl control)
    {
    }
  }

  /// <summary>
  /// Routed event arguments that carry an X and Y value along with the event and its source.
  /// </summary>
  public class SelectionMovedEventArgs : RoutedEventArgs
  {
    public double X { get; set; }

    public double Y { get; set; }

    internal SelectionMovedEventArgs(double x, double y, object source, RoutedEvent routedEvent) :
      base(routedEvent, source)
    {
      X = x;
      Y = y;
    }
  }
}
