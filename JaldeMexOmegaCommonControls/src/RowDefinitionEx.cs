/*
 * Grid row definition with a bindable IsVisible flag: hiding remembers the current Height and
 * collapses the row to zero pixels, and showing puts the remembered height back. IsVisible
 * defaults to true, and the callback runs only when the value really changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace JaldeMex.Omega.Common.Controls
{
    public class RowDefinitionEx : RowDefinition
    {
        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        private GridLength _height;

        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool),
            typeof(RowDefinitionEx), new PropertyMetadata(true, Changed));

        /// <summary>
        /// IsVisible property changed callback method
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        public static void Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RowDefinitionEx)?.Toggle((bool)e.NewValue);
        }

        /// <summary>
        /// Show or hide the row
        /// </summary>
        /// <param name="isVisible"></param>
        public void Toggle(bool isVisible)
        {
            if (isVisible)
            {
                Height = _height;
            }
            else
            {
                // The height is saved before collapsing: a 2* row stores 2*, becomes 0 px, and
                // returns to 2* when shown. Because the callback runs only on a change of
                // IsVisible, a second hide cannot overwrite the saved height with 0.
                _height = Height;
                Height = new GridLength(0, GridUnitType.Pixel);
            }
        }
    }
}
