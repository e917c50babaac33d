using System.Windows.Controls;

namespace JaldeMex.Omega.UI.Design
{
	/// <summary>
	/// Help of the design screen.
	/// </summary>
	public partial class DesignHelp : UserControl
	{
		public DesignHelp()
		{
			InitializeComponent();
		}
	}
}
