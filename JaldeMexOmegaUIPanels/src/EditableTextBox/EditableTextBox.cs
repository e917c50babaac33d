/*
 * A text box that reads as plain text until clicked. A mouse press makes it editable and shows its
 * border and background. Losing focus, or releasing Return, makes it read-only again and hides
 * them by setting brush opacity to zero.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace JaldeMex.Omega.UI.Panels.EditableTextBox
{
	public class EditableTextBox : TextBox
	{
		public EditableTextBox()
		{
			BorderBrush = new SolidColorBrush(Colors.Black);
			SetReadonlyStyle();
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			IsReadOnly = false;
			SetEditingStyle();
			base.OnMouseDown(e);
		}

		protected override void OnLostFocus(RoutedEventArgs e)
		{
			IsReadOnly = true;
			SetReadonlyStyle();
			base.OnLostFocus(e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				IsReadOnly = true;
				SetReadonlyStyle();
				base.OnKeyUp(e);
			}
		}

		public void SetReadonlyStyle()
		{
			BorderBrush.Opacity = 0;
			// Frozen (sealed) brushes cannot be changed, so their opacity is left as it is.
			if ((Background != null) && Background.IsSealed == false)
			{
				Background.Opacity = 0;
			}
		}

		public void SetEditingStyle()
		{
			BorderBrush.Opacity = 1;
			if ((Background != null) && Background.IsSealed == false)
			{
				Background.Opacity = 1;
			}
		}
	}
}
