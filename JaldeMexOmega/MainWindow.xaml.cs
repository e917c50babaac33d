using System.Windows;

namespace JaldeMex.Omega
{
	/// <summary>
	/// Main window: holds the screen of each part as a tab.
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();
		}
	}
}
