/*
 * Shows a device product as its name above a bordered grid, and rebuilds that grid each time the
 * data context changes. The first grid row holds the icon, and each row below it holds channel
 * controls. The product's IsSelected changes, together with the inherited IsSelectable switch,
 * decide the border. Once loaded, the control writes its rendered size back to the product.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JaldeMex.Omega.UI.Design.OmegaProduct;

namespace JaldeMex.Omega.UI.Design.Controls
{
	/// <summary>
	/// A device product on the plan: its name above, its icon on the first row and its channels
	/// in the grid ProductViewModel computes (NumberOfRows, NumberOfColumns) below; a selected
	/// product gets a blue border.
	/// </summary>
	public class ProductDeviceControl : UserControl
	{
		private readonly Border border = new Border();
		private readonly Grid grid = new Grid();
		private readonly TextBlock nameDisplay = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };
		private ProductViewModel product;

		public ProductDeviceControl()
		{
			var panel = new StackPanel();
			nameDisplay.SetBinding(TextBlock.TextProperty, "DisplayedName");
			panel.Children.Add(nameDisplay);
			border.Child = grid;
			panel.Children.Add(border);
			Content = panel;
			DataContextChanged += OnDataContextChanged;
			Loaded += (s, e) =>
			{
				// Copies the laid-out size to the product, so the product carries the width and
				// height the device takes on the plan.
				if (product != null)
				{
					product.DisplayWidth = ActualWidth;
					product.DisplayHeight = ActualHeight;
				}
			};
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Unsubscribe from the previous product first, or that product would keep calling this
			// control and updating its border.
			if (product != null)
			{
				product.PropertyChanged -= OnProductPropertyChanged;
			}
			product = e.NewValue as ProductViewModel;
			grid.Children.Clear();
			grid.RowDefinitions.Clear();
			grid.ColumnDefinitions.Clear();
			if (product == null)
			{
				return;
			}
			product.PropertyChanged += OnProductPropertyChanged;
			for (int r = 0; r < product.NumberOfRows; r++)
			{
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			}
			for (int c = 0; c < product.NumberOfColumns; c++)
			{
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			}
			var icon = new ProductIconControl { DataContext = product.IconRepresentation };
			Grid.SetColumnSpan(icon, System.Math.Max(1, product.NumberOfColumns));
			grid.Children.Add(icon);
			// Channels fill the rows under the icon one row at a time. With 2 columns, channel 4
			// goes to row 1 + 4/2 = 3, column 4 % 2 = 0. Max(1, …) keeps a zero column count from
			// dividing by zero and stacks the channels in one column.
			int columns = System.Math.Max(1, product.NumberOfColumns);
			for (int i = 0; i < product.Channels.Count; i++)
			{
				var channelControl = new ProductChannelControl { DataContext = product.Channels[i] };
				Grid.SetRow(channelControl, 1 + i / columns);
				Grid.SetColumn(channelControl, i % columns);
				grid.Children.Add(channelControl);
			}
			UpdateBorder();
		}

		private void OnProductPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// An empty property name means every property changed, so the border is refreshed in
			// that case too.
			if (e.PropertyName == "IsSelected" || e.PropertyName == string.Empty)
			{
				UpdateBorder();
			}
		}

		private void UpdateBorder()
		{
			bool selected = product != null && product.IsSelected && ProductControl.GetIsSelectable(this);
			border.BorderBrush = selected ? (Brush)(TryFindResource("SEColor_SkyBlue") ?? Brushes.DeepSkyBlue) : null;
			border.BorderThickness = new Thickness(selected ? 3 : 0);
			// A negative margin equal to the thickness draws the border outward, so selecting the
			// product does not shift its grid.
			border.Margin = new Thickness(selected ? -3 : 0);
		}
	}
}
