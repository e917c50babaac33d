/*
 * Shows one product view model as a grid. Each data context change rebuilds the grid's children: a
 * channel control for the first channel, a channel description control when the ShowDatapoints
 * setting is on, and an icon control. The control redraws its selection border when the product's
 * IsSelected changes or when the attached IsSelectable property changes. ProductNameAdapter
 * measures the product's displayed name to place the name label, and this runs on name changes,
 * context changes and resizes. Loaded and Unloaded attach and detach the product's PropertyChanged
 * handler, and Loaded also pushes the control's actual size into the view model.
 */
using JaldeMex.Omega.Common.Toolkit;
using AppSettings = JaldeMex.Omega.AppPreferences.AppSettings;
using JaldeMex.Omega.AppPreferences.AppSettings;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using JaldeMex.Omega.UI.Design.OmegaProduct;

namespace JaldeMex.Omega.UI.Design.Controls
{
  /// <summary>
  /// implements interaction logic for ProductLoadControl.xaml
  /// </summary>
  public partial class ProductLoadControl : UserControl
  {
    private readonly ProductNameAdapter productNameAdapter;

    private ProductViewModel Product => this.DataContext as ProductViewModel;

    public ProductLoadControl()
    {
      InitializeComponent();
      this.DataContextChanged += OnDataContextChanged;
      // The notifier watches the attached IsSelectable value on this control, which raises no
      // ordinary change event here.
      new PropertyChangeNotifier(this, ProductControl.IsSelectableProperty).ValueChanged += (s, e) => UpdateBorder();
      this.Unloaded += ProductLoadControl_Unloaded;
      this.Loaded += ProductLoadControl_Loaded;
      this.SizeChanged += ProductLoadControl_SizeChanged;
      // The adapter is created after InitializeComponent, because it copies font settings from the
      // NameDisplay element.
      productNameAdapter = new ProductNameAdapter(NameDisplay);
    }

    private void ProductLoadControl_Loaded(object sender, RoutedEventArgs e)
    {
      // Product is dereferenced without a null check, so a ProductViewModel data context is
      // expected by load time.
      this.Product.DisplayWidth = this.ActualWidth;
      this.Product.DisplayHeight = this.ActualHeight;
      // Removing the handler before adding it keeps it attached exactly once, even when
      // OnDataContextChanged has already attached it.
      this.Product.PropertyChanged -= OnContextPropertyChanged;
      this.Product.PropertyChanged += OnContextPropertyChanged;
      UpdateBorder();
    }

    private void ProductLoadControl_Unloaded(object sender, RoutedEventArgs e)
    {
      if (Product != null)
      {
        Product.PropertyChanged -= OnContextPropertyChanged;
      }
    }

    /// <summary>
    /// A ProductViewModel context needs at least one channel, because Product.Channels[0] is read
    /// for it.
    /// </summary>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (e.OldValue is ProductViewModel oldVM)
      {
        oldVM.PropertyChanged -= OnContextPropertyChanged;
      }
      // The border is redrawn before the null check, so clearing the context also clears the
      // border.
      UpdateBorder();
      // The controls of the previous product are replaced, not stacked under the new ones.
      PART_Grid.Children.Clear();
      if (Product == null)
      {
        return;
      }

      var channel = Product.Channels[0];
      var channelControl = new ProductChannelControl { DataContext = channel };
      // The channel control goes in row 1 with ZIndex 1, which draws it above other children in
      // the same cell.
      channelControl.SetValue(Grid.RowProperty, 1);
      channelControl.SetValue(Panel.ZIndexProperty, 1);
      PART_Grid.Children.Add(channelControl);

      if (AppSettings.KonamiCode.Instance.ShowDatapoints)
      {
        // ChannelsDescription is indexed the same way, so it also needs at least one entry when
        // ShowDatapoints is on.
        var channelDescription = Product.ChannelsDescription[0];
        var channelDescriptionControl = new ProductChannelDescriptionControl { DataContext = channelDescription };
        channelDescriptionControl.SetValue(Grid.ColumnProperty, 1);
        channelDescriptionControl.SetValue(Grid.RowProperty, 1);
        PART_Grid.Children.Add(channelDescriptionControl);
      }

      // The icon control sets no row or column, so it sits in row 0, column 0 below the channel
      // control's ZIndex.
      var iconControl = new ProductIconControl { DataContext = this.Product.IconRepresentation };
      PART_Grid.Children.Add(iconControl);

      if (e.NewValue is ProductViewModel newVM)
      {
        newVM.PropertyChanged += OnContextPropertyChanged;
        // The name is placed using the control's current ActualWidth; later SizeChanged events
        // recompute it with the new width.
        productNameAdapter.UpdateNameDisplay(newVM, ActualWidth);
      }
    }

    private void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        // An empty property name means all properties changed, so the border is redrawn in that
        // case too.
        case "":
        case "IsSelected":
          UpdateBorder();
          break;
        case "DisplayedName":
          productNameAdapter.UpdateNameDisplay((ProductViewModel)DataContext, ActualWidth);
          break;
        default:
          break;
      }
    }

    private void ProductLoadControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // The new width comes from the event args, because ActualWidth may not be updated yet while
      // this handler runs.
      productNameAdapter.UpdateNameDisplay((ProductViewModel)DataContext, e.NewSize.Width);
    }

    private Brush skyBlue;
    private Brush SkyBlue => (skyBlue ?? (skyBlue = (Brush) this.FindResource("SEColor_SkyBlue")));

    private Brush darkGrey;
    private Brush DarkGrey => (darkGrey ?? (darkGrey = (Brush)this.FindResource("SEColor_DarkGrey")));

    private void UpdateBorder()
    {
      // The selected border appears only when the product is selected and the control is
      // selectable.
      if (Product != null && Product.IsSelected && ProductControl.GetIsSelectable(this))
      {
        BorderDevice.BorderBrush = SkyBlue;
        BorderDevice.BorderThickness = new Thickness(3);
        // A negative margin equal to the thickness grows the border outward. For example, a
        // thickness of 3 with a margin of -3 leaves the content in place.
        BorderDevice.Margin = new Thickness(-3);
      }
      else
      {
        BorderDevice.BorderBrush = null;
        BorderDevice.BorderThickness = new Thickness(0);
        BorderDevice.Margin = new Thickness(0);
      }
    }

    private void BorderDevice_MouseEnter(object sender, MouseEventArgs e)
    {
      // Hover always shows the grey border, even over a selected product; MouseLeave restores the
      // correct border through UpdateBorder.
      BorderDevice.BorderBrush = DarkGrey;
      BorderDevice.BorderThickness = new Thickness(1);
      BorderDevice.Margin = new Thickness(-1);
    }

    private void BorderDevice_MouseLeave(object sender, MouseEventArgs e)
    {
      UpdateBorder();
    }
  }

  /// <summary>
  /// Keeps an unattached TextBlock with the same font settings as the name label and uses it only
  /// to measure text. From that measurement it sets the label's margins.
  /// </summary>
  internal class ProductNameAdapter
  {
    private readonly TextBlock templateNameDisplay;
    private readonly TextBlock nameDisplay;

    public ProductNameAdapter(TextBlock nameDisplay)
    {
      this.nameDisplay = nameDisplay;
      this.templateNameDisplay = new TextBlock
      {
        FontSize = nameDisplay.FontSize,
        FontWeight = nameDisplay.FontWeight,
        FontFamily = nameDisplay.FontFamily,
        FontStyle = nameDisplay.FontStyle,
        Padding = nameDisplay.Padding,
        Style = nameDisplay.Style,
      };
      System.Windows.Documents.Typography.SetCapitals(this.templateNameDisplay, nameDisplay.Typography.Capitals);
    }

    public void UpdateNameDisplay(ProductViewModel vm, double controlWidth)
    {
      // When the name is hidden, the margins are left as they were.
      if (vm.IsNameVisible)
      {
        templateNameDisplay.Text = vm.DisplayedName;
        // Measuring with unlimited space gives the natural single-line size of the name.
        templateNameDisplay.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        templateNameDisplay.Arrange(new Rect(templateNameDisplay.DesiredSize));
        // The top margin lifts the label by the text's height. The right margin is controlWidth
        // minus the text width; for example, a width of 100 and text 140 wide give a right margin
        // of -40.
        nameDisplay.Margin = new Thickness(0, -templateNameDisplay.ActualHeight, -templateNameDisplay.ActualWidth + controlWidth, 0);
      }
    }
  }
}
