/*
 * Hosts the controller screen. After design-time theme setup and loading its markup, the view
 * passes the given installation and project type to a new ControllerViewModel. It sets that view
 * model as DataContext, so XAML bindings resolve against it.
 */
using System.Windows;
using System.Windows.Controls;
using JaldeMex.Omega.Common.Controls.Themes;
using JaldeMex.Omega.Services.ProjectManagement;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Panels.Controllers
{
	/// <summary>
	/// Interaction logic for ControllerView.xaml
	/// </summary>
	public partial class ControllerView : UserControl
	{
		public ControllerView(Installation installation, ProjectTypeEnum projectType)
		{
			ThemesHelper.InitializeDesignTimeResources(this);
			InitializeComponent();
			DataContext = new ControllerViewModel(installation, projectType);
		}
	}
}
