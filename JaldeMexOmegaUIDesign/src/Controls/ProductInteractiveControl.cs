/*
 * Turns mouse input on the element named "PART_Product" into four bubbling routed events:
 * ProductMouseDown, Leave, Up and Move. OnApplyTemplate must run first, because it finds the
 * element and attaches only the left-button-down handler. A press on a selectable control attaches
 * the leave, up and move handlers, so move and leave events are raised only while a press is in
 * progress. Mouse-up detaches all three handlers. Leaving detaches move and leave but keeps up
 * attached, so a later release still ends the gesture.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace JaldeMex.Omega.UI.Design.Controls
{
  [TemplatePart(Name = "PART_Product", Type = typeof(UIElement))]
  public class ProductInteractiveControl : UserControl
  {
    /// <summary>
    /// All four events name ProductIconControl as their owner type, not this class.
    /// </summary>
    public static readonly RoutedEvent ProductMouseDownEvent = EventManager.RegisterRoutedEvent("ProductMouseDown",
      RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProductIconControl));

    public event RoutedEventHandler ProductMouseDown
    {
      add
      {
        AddHandler(ProductMouseDownEvent, value);
      }

      remove
      {
        RemoveHandler(ProductMouseDownEvent, value);
      }
    }

    public static readonly RoutedEvent ProductMouseLeaveEvent = EventManager.RegisterRoutedEvent("ProductMouseLeave",
      RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProductIconControl));

    public event RoutedEventHandler ProductMouseLeave
    {
      add
      {
        AddHandler(ProductMouseLeaveEvent, value);
      }

      remove
      {
        RemoveHandler(ProductMouseLeaveEvent, value);
      }
    }

    public static readonly RoutedEvent ProductMouseUpEvent = EventManager.RegisterRoutedEvent("ProductMouseUp",
      RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProductIconControl));

    public event RoutedEventHandler ProductMouseUp
    {
      add
      {
        AddHandler(ProductMouseUpEvent, value);
      }

      remove
      {
        RemoveHandler(ProductMouseUpEvent, value);
      }
    }

    public static readonly RoutedEvent ProductMouseMoveEvent = EventManager.RegisterRoutedEvent("ProductMouseMove",
      RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProductIconControl));

    public event RoutedEventHandler ProductMouseMove
    {
      add
      {
        AddHandler(ProductMouseMoveEvent, value);
      }

      remove
      {
        RemoveHandler(ProductMouseMoveEvent, value);
      }
    }

    /// <summary>
    /// This is null until OnApplyTemplate runs, and it stays null if no element named
    /// "PART_Product" exists. In that case none of the handlers below are ever attached.
    /// </summary>
    private UIElement product;

    private void OnProductMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (ProductControl.GetIsSelectable(this))
      {
        // These handlers are attached on each press. Mouse-up is the only place that removes all
        // three.
        product.MouseLeave += OnProductMouseLeave;
        product.MouseUp += OnProductMouseUp;
        product.MouseMove += OnProductMouseMove;
        RaiseEvent(new RoutedEventArgs(ProductMouseDownEvent, this));
        // Marking the press handled stops the original MouseLeftButtonDown from bubbling further;
        // callers see only ProductMouseDown.
        e.Handled = true;
      }
    }

    private void OnProductMouseLeave(object sender, MouseEventArgs e)
    {
      if (ProductControl.GetIsSelectable(this))
      {
        // MouseUp stays attached so that a release after the pointer has left still raises
        // ProductMouseUp.
        product.MouseMove -= OnProductMouseMove;
        product.MouseLeave -= OnProductMouseLeave;
        RaiseEvent(new RoutedEventArgs(ProductMouseLeaveEvent, this));
        e.Handled = true;
      }
    }

    private void OnProductMouseUp(object sender, MouseButtonEventArgs e)
    {
      // Removing a handler that is not attached has no effect, so this is also correct after a
      // leave has already removed move and leave.
      product.MouseMove -= OnProductMouseMove;
      product.MouseLeave -= OnProductMouseLeave;
      product.MouseUp -= OnProductMouseUp;
      // Unlike the other handlers, up raises its event without checking IsSelectable.
      RaiseEvent(new RoutedEventArgs(ProductMouseUpEvent, this));
      e.Handled = true;
    }

    private void OnProductMouseMove(object sender, MouseEventArgs e)
    {
      if (ProductControl.GetIsSelectable(this))
      {
        RaiseEvent(new RoutedEventArgs(ProductMouseMoveEvent, this));
        e.Handled = true;
      }
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      // All handlers are detached from the previous element before the lookup, so an element that
      // has been replaced stops raising events.
      if (product != null)
      {
        product.MouseLeftButtonDown -= OnProductMouseDown;
        product.MouseLeave -= OnProductMouseLeave;
        product.MouseUp -= OnProductMouseUp;
        product.MouseMove -= OnProductMouseMove;
      }
      // FindName searches this control's name scope, so the element can come from the control's
      // own XAML.
      product = this.FindName("PART_Product") as UIElement;
      if (product != null)
      {
        product.MouseLeftButtonDown += OnProductMouseDown;
      }
    }
  }
}
