using System.Windows;

namespace JaldeMex.Omega.UI.Design.Controls
{
	/// <summary>
	/// Inherited switches of the product controls: IsSelectable (a press selects and drags the
	/// product) and IsLinkable (its channels can be linked).
	/// </summary>
	public static class ProductControl
	{
		public static readonly DependencyProperty IsSelectableProperty = DependencyProperty.RegisterAttached("IsSelectable", typeof(bool), typeof(ProductControl),
			new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));

		public static readonly DependencyProperty IsLinkableProperty = DependencyProperty.RegisterAttached("IsLinkable", typeof(bool), typeof(ProductControl),
			new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));

		public static bool GetIsSelectable(DependencyObject d) { return (bool)d.GetValue(IsSelectableProperty); }

		public static void SetIsSelectable(DependencyObject d, bool value) { d.SetValue(IsSelectableProperty, value); }

		public static bool GetIsLinkable(DependencyObject d) { return (bool)d.GetValue(IsLinkableProperty); }

		public static void SetIsLinkable(DependencyObject d, bool value) { d.SetValue(IsLinkableProperty, value); }
	}
}
