using System.Windows;

namespace JaldeMex.Omega
{
	/// <summary>
	/// The program's start: opens the main window.
	/// </summary>
	public partial class App : Application
	{
	}
}
