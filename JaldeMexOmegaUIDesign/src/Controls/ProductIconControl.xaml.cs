/*
 * Shows a product's icon and draws a border around it: thin dark grey on hover, thick sky blue
 * when the icon is selected. Whenever the data context changes, the control moves its
 * PropertyChanged subscription from the old icon representation to the new one, so that changes to
 * IsSelected redraw the border. It drops the subscription when the control is unloaded. A
 * left-button press selects this icon and clears the selection of every channel of the parent
 * product, unless the control is marked linkable.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using JaldeMex.Omega.UI.Design.OmegaProduct;

namespace JaldeMex.Omega.UI.Design.Controls
{
  /// <summary>
  /// implements interaction logic for ProductIconControl.xaml
  /// </summary>
  public partial class ProductIconControl : ProductInteractiveControl
  {
    public ProductIconControl()
    {
      InitializeComponent();
      // The subscription follows the data context rather than being made once, because the same
      // control can be given another icon representation later.
      this.DataContextChanged += ProductIconControl_DataContextChanged;
      this.Unloaded += ProductIconControl_Unloaded;
    }

    private void ProductIconControl_Unloaded(object sender, RoutedEventArgs e)
    {
      if (Icon != null)
      {
        Icon.PropertyChanged -= Icon_PropertyChanged;
      }
    }

    private void ProductIconControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // The old value is read from the event args, because DataContext already holds the new value
      // at this point.
      var oldIcon = e.OldValue as ProductIconRepresentation;
      if (oldIcon != null)
      {
        oldIcon.PropertyChanged -= Icon_PropertyChanged;
      }
      if (Icon != null)
      {
        Icon.PropertyChanged += Icon_PropertyChanged;
      }
    }

    private void Icon_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "IsSelected")
      {
        UpdateBorder();
      }
    }

    /// <summary>
    /// The data context is cast directly, so this throws if it is not a ProductIconRepresentation;
    /// only the click handler uses it.
    /// </summary>
    private ProductViewModel Product => ((ProductIconRepresentation)this.DataContext).Parentdevice;

    private ProductIconRepresentation Icon => this.DataContext as ProductIconRepresentation;

    private Brush darkGrey;

    /// <summary>
    /// The resource is looked up on first use and cached in darkGrey; SkyBlue below works the same
    /// way.
    /// </summary>
    private Brush DarkGrey => (darkGrey ?? (darkGrey = this.FindResource("SEColor_DarkGrey") as Brush));

    private Brush skyBlue;

    private Brush SkyBlue => (skyBlue ?? (skyBlue = this.FindResource("SEColor_SkyBlue") as Brush));

    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      // In linking mode a press changes no selection. Base is not called and the event is not
      // marked handled, so the press still reaches other handlers.
      if (!ProductControl.GetIsLinkable(this))
      {
        // ToList takes a snapshot of the channels before IsSelected is cleared on each one.
        Product.Channels.ToList().ForEach(c => c.IsSelected = false);
        Icon.IsSelected = true;
        UpdateBorder();
      }
    }

    private void PART_ProductBorder_MouseEnter(object sender, MouseEventArgs e)
    {
      // Hovering adds the thin grey border only to an unselected icon; a selected icon keeps its
      // current border.
      if (Icon != null && !Icon.IsSelected && !ProductControl.GetIsLinkable(this))
      {
        PART_ProductBorder.BorderBrush = DarkGrey;
        PART_ProductBorder.BorderThickness = new Thickness(1);
      }
    }

    private void PART_ProductBorder_MouseLeave(object sender, MouseEventArgs e)
    {
      UpdateBorder();
    }

    private void UpdateBorder()
    {
      // The sky-blue border needs both a selected icon and IsSelectable false on this control; in
      // every other case the border is removed with zero thickness.
      var hasSelection = Icon != null && Icon.IsSelected && !ProductControl.GetIsSelectable(this);
      PART_ProductBorder.BorderBrush = Icon != null && hasSelection ? SkyBlue : null;
      PART_ProductBorder.BorderThickness = Icon != null && hasSelection ? new Thickness(3) : new Thickness(0);
    }
  }
}
