using System.Windows;
using System.Windows.Controls;

namespace JaldeMex.Omega.UI.Design.Controls
{
	/// <summary>
	/// Beside a channel on the plan: the name and preset of its function (a
	/// ChannelDescriptionViewModel).
	/// </summary>
	public class ProductChannelDescriptionControl : UserControl
	{
		public ProductChannelDescriptionControl()
		{
			var name = new TextBlock { FontSize = 9 };
			name.SetBinding(TextBlock.TextProperty, "Name");
			var preset = new TextBlock { FontSize = 9 };
			preset.SetBinding(TextBlock.TextProperty, "Preset");
			var panel = new StackPanel { Margin = new Thickness(2, 0, 0, 0) };
			panel.Children.Add(name);
			panel.Children.Add(preset);
			Content = panel;
		}
	}
}
