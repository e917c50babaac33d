using System.Windows;

namespace JaldeMex.BrandIdentity.Controls.Extensions
{
	/// <summary>
	/// Attached properties giving a control an icon from the brand's icon font (its name and size),
	/// for templates that show it next to the control's content.
	/// </summary>
	public static class ControlExtensions
	{
		public static readonly DependencyProperty FontIconProperty = DependencyProperty.RegisterAttached("FontIcon", typeof(string), typeof(ControlExtensions), new PropertyMetadata(null));

		public static readonly DependencyProperty FontIconSizeProperty = DependencyProperty.RegisterAttached("FontIconSize", typeof(double), typeof(ControlExtensions), new PropertyMetadata(16.0));

		public static string GetFontIcon(DependencyObject element) => (string)element.GetValue(FontIconProperty);

		public static void SetFontIcon(DependencyObject element, string value) => element.SetValue(FontIconProperty, value);

		public static double GetFontIconSize(DependencyObject element) => (double)element.GetValue(FontIconSizeProperty);

		public static void SetFontIconSize(DependencyObject element, double value) => element.SetValue(FontIconSizeProperty, value);
	}
}
