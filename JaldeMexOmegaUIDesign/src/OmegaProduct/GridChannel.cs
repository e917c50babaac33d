using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace JaldeMex.Omega.UI.Design.OmegaProduct
{
    /// <summary>
    /// Inherits from Grid and add the possibility to add from XAML a number of rows and columns
    /// </summary>
    public class GridChannel : Grid
    {
        /// <summary>
        /// Defines the property NumberOfRows
        /// NumberOfRows indicates the number of row the grid should add at its initialization
        /// </summary>
        public static readonly DependencyProperty NumberOfRowsProperty = DependencyProperty.Register("NumberOfRows", typeof(int), typeof(GridChannel), new PropertyMetadata(0, NumberOfRowsPropertyChanged));

        /// <summary>
        /// Gets or sets NumberOfRows
        /// </summary>
        public int NumberOfRows
        {
            get { return (int)GetValue(NumberOfRowsProperty); }
            set { SetValue(NumberOfRowsProperty, value); }
        }

        /// <summary>
        /// Defines the property NumberOfColumns
        /// NumberOfColumns indicates the number of columns the grid should add at its initialization
        /// </summary>
        public static readonly DependencyProperty NumberOfColumnsProperty = DependencyProperty.Register("NumberOfColumns", typeof(int), typeof(GridChannel), new PropertyMetadata(0, NumberOfColumnsPropertyChanged));

        /// <summary>
        /// Gets or sets numberOfColumns
        /// </summary>
        public int NumberOfColumns
        {
            get { return (int)GetValue(NumberOfColumnsProperty); }
            set { SetValue(NumberOfColumnsProperty, value); }
        }

        /// <summary>
        /// GridLengthConverter
        /// </summary>
        private readonly GridLengthConverter glc = TypeDescriptor.GetConverter(typeof(GridLength)) as GridLengthConverter;

        /// <summary>
        /// The method called when the property NumberOfColumns is changed
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">Event parameter. Also contain the new value</param>
        private static void NumberOfColumnsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // This handler requires a GridChannel because it reads that instance's converter. The
            // row handler only needs a Grid.
            if (!(sender is GridChannel grid))
            {
                return;
            }
            int newValue = (int)e.NewValue;
            // All existing column definitions are discarded on every change, including ones
            // declared elsewhere. A value of zero or less leaves the grid with no columns.
            grid.ColumnDefinitions.Clear();
            for (var i = 0; i < newValue; ++i)
            {
                ColumnDefinition column = new ColumnDefinition
                {
                    Width = (GridLength)grid.glc.ConvertFromString("Auto")
                };

                grid.ColumnDefinitions.Add(column);
            }
        }

        /// <summary>
        /// The method called when the NumberOfRows property has changed
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">Event parameter. Also contain the new value</param>
        private static void NumberOfRowsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is Grid grid))
            {
                return;
            }
            int newValue = (int)e.NewValue;
            // Rows are cleared the same way. A default RowDefinition is star-sized, so the rows
            // share the available height, unlike the Auto columns.
            grid.RowDefinitions.Clear();
            for (var i = 0; i < newValue; ++i)
            {
                grid.RowDefinitions.Add(new RowDefinition());
            }
        }
    }
}
