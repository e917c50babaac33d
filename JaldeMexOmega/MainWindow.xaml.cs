using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NLog;
using JaldeMex.Omega.AppPreferences.AppSettings;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.AppSettings;
using JaldeMex.Omega.Services.AppSettings.PreferencesView;
using JaldeMex.Omega.Services.ProjectManagement;
using JaldeMex.Omega.Services.ProjectManagement.ProjectInformation;
using JaldeMex.Omega.Services.Standalone;
using JaldeMex.Omega.UI.Commissioning;
using JaldeMex.Omega.UI.Dali.Controls;
using JaldeMex.Omega.UI.Design;
using JaldeMex.Omega.UI.Panels;
using JaldeMex.Omega.UI.Validation;
using Welsaria.Omega.Core.Design;

namespace JaldeMex.Omega
{
	/// <summary>
	/// Main window: holds the screen of each part as a tab, and the project menu (new, open,
	/// information, save, close, duplicate, delete) and the preferences. At start it opens the last
	/// project, or asks for a new one when there is none.
	/// </summary>
	public partial class MainWindow : Window
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		public MainWindow()
		{
			InitializeComponent();
			Loaded += MainWindow_Loaded;
			// Every key typed in the window goes to the admin code.
			PreviewKeyDown += (sender, e) => KonamiCode.Instance.KeyPressed(e.Key.ToString());
			// The Panels, Commissioning and DALI screens are built again each time they are shown, so
			// they see what the Design screen placed meanwhile; the Validation screen too, as it lets
			// go of its tools (saving them to the project) when it is unloaded.
			Screens.SelectionChanged += (sender, e) =>
			{
				if (e.Source == Screens && Screens.SelectedItem is TabItem tab && tab.Tag is Func<object> create)
				{
					Release(tab);
					tab.Content = create();
				}
			};
		}

		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			OmegaProject project = null;
			try
			{
				project = ProjectManagerService.OpenLastProject();
			}
			catch (Exception exception) when (exception is InvalidProjectException || exception is EmptyProjectException)
			{
				// A damaged project: the crash handler names it, tags it corrupted and closes it.
				KnxLiteCrashExceptionHandler.Standalone_HandleException(exception);
			}
			catch (Exception exception)
			{
				logger.Error(exception, "The last project could not be opened");
			}
			if (project == null)
			{
				ShowProjectInformation(null);
			}
			UpdateTitle();
		}

		/// <summary>
		/// With null, the screen creates a project through ProjectManagerService.CreateProject;
		/// otherwise it edits and saves the given one.
		/// </summary>
		private void ShowProjectInformation(OmegaProject project)
		{
			// The screens let go of the open project first: a rename moves its files while the
			// dialog is open, and a new project closes it.
			ShowScreens(null);
			var view = new ProjectInformation(project);
			var dialog = new ModalDialogWindow(this, view, true, project == null ? "New project" : "Project information");
			// Closed the way the dialog's own buttons close it, so its Unloaded finds nothing left to release.
			view.ViewModel.OnCloseEditingView = closeApplicationMenu => dialog.OnRequestClose(view, EventArgs.Empty);
			dialog.ShowDialog();
			if (project != null && InstallationDesigner.GetInstallation() == null)
			{
				// Renaming closed the project to rename its files; it opens again under its new name.
				ProjectMetadata renamed = ProjectManagerService.GetAllProjects(false).FirstOrDefault(m => m.Id == project.ProjectMetadata.Id && m.Name == project.Project.ProjectName);
				ProjectManagerService.CurrentProject = renamed == null ? null : ProjectManagerService.OpenProjectAndInitCatalog(renamed);
			}
			else if (project != null)
			{
				// The project's catalog country may have changed.
				CountryCatalog.Initialize(Country.GetCountryByCode(project.Project.ProjectPreferences.Catalog).ToCode());
			}
			UpdateTitle();
		}

		private void UpdateTitle()
		{
			OmegaProject project = ProjectManagerService.CurrentProject;
			Title = "KNX installation configurator" + (project == null ? string.Empty : " - " + project.Project.ProjectName);
			ShowScreens(project);
		}

		/// <summary>
		/// Builds the parts' screens for the open project, one tab each; none without a project.
		/// </summary>
		private void ShowScreens(OmegaProject project)
		{
			// The screens of the project shown before let go of what they hold.
			foreach (TabItem tab in Screens.Items)
			{
				Release(tab);
			}
			Screens.Items.Clear();
			if (project == null)
			{
				return;
			}
			Screens.Items.Add(new TabItem { Header = "Design", Content = new DesignView(project) });
			// A failed change of the Panels screen's sub-tab is already logged and shown by the screen.
			Screens.Items.Add(new TabItem { Header = "Panels", Tag = (Func<object>)(() => new PanelsConfigurationView(project.Installation, project.Project.ProjectPreferences.Spares, project.Project.ProjectType, null)) });
			Screens.Items.Add(new TabItem { Header = "Commissioning", Tag = (Func<object>)(() => new CommissioningView(new CommissioningViewModel(project.Installation))) });
			Screens.Items.Add(new TabItem { Header = "Validation", Tag = (Func<object>)(() => new ValidationView()) });
			Screens.Items.Add(new TabItem { Header = "DALI", Tag = (Func<object>)(() => new DaliConfigurationView(project.Installation)) });
		}

		private static void Release(TabItem tab)
		{
			(tab.Content as IDisposable)?.Dispose();
			(tab.Content as IReleaseEvents)?.ReleaseEvents();
			tab.Content = null;
		}

		private void NewProject_Click(object sender, RoutedEventArgs e)
		{
			// Creating the new project closes the open one, which is saved first as Open and Close do.
			ProjectManagerService.SaveProject(ProjectManagerService.CurrentProject, true);
			ShowProjectInformation(null);
		}

		private void ProjectInformation_Click(object sender, RoutedEventArgs e)
		{
			if (ProjectManagerService.CurrentProject != null)
			{
				ShowProjectInformation(ProjectManagerService.CurrentProject);
			}
		}

		private void Save_Click(object sender, RoutedEventArgs e)
		{
			ProjectManagerService.SaveProject(ProjectManagerService.CurrentProject, true);
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			ProjectManagerService.SaveProject(ProjectManagerService.CurrentProject, true);
			ProjectManagerService.CloseProject();
			ProjectManagerService.CurrentProject = null;
			UpdateTitle();
		}

		private void OpenMenu_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			ListProjects(OpenMenu, OpenProject);
		}

		private void DuplicateMenu_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			ListProjects(DuplicateMenu, DuplicateProject);
		}

		private void DeleteMenu_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			ListProjects(DeleteMenu, DeleteProject);
		}

		/// <summary>
		/// Lists the projects in the menu, newest first, each chosen with its project.
		/// </summary>
		private static void ListProjects(MenuItem menu, Action<ProjectMetadata> choose)
		{
			menu.Items.Clear();
			foreach (ProjectMetadata metadata in ProjectManagerService.GetAllProjects(false))
			{
				var item = new MenuItem { Header = metadata.Name + "  (" + metadata.DisplayLastWriteDate + ")" };
				item.Click += (s, args) => choose(metadata);
				menu.Items.Add(item);
			}
			if (menu.Items.Count == 0)
			{
				menu.Items.Add(new MenuItem { Header = "(none)", IsEnabled = false });
			}
		}

		private void DuplicateProject(ProjectMetadata metadata)
		{
			// The screens let go of the open project and it is saved, so the copy holds its last state.
			ShowScreens(null);
			ProjectManagerService.SaveProject(ProjectManagerService.CurrentProject, true);
			ProjectManagerService.DuplicateProject(metadata);
			// Duplicating closed the open project's file and read it again: the project opens again,
			// so it and its screens hold what is open.
			if (ProjectManagerService.CurrentProject != null)
			{
				OpenProject(ProjectManagerService.CurrentProject.ProjectMetadata);
			}
			else
			{
				UpdateTitle();
			}
		}

		private void DeleteProject(ProjectMetadata metadata)
		{
			// The open project is let go of before its files are deleted, so nothing writes them again.
			if (ProjectManagerService.CurrentProject?.ProjectMetadata.Id == metadata.Id)
			{
				ShowScreens(null);
				ProjectManagerService.CloseProject();
			}
			ProjectManagerService.DeleteProject(metadata);
			UpdateTitle();
		}

		private void OpenProject(ProjectMetadata metadata)
		{
			ProjectManagerService.SaveProject(ProjectManagerService.CurrentProject, true);
			OmegaProject opened = null;
			try
			{
				opened = ProjectManagerService.OpenProjectAndInitCatalog(metadata);
			}
			catch (Exception exception) when (exception is InvalidProjectException || exception is EmptyProjectException)
			{
				KnxLiteCrashExceptionHandler.Standalone_HandleException(exception);
			}
			catch (Exception exception)
			{
				logger.Error(exception, "Project {0} could not be opened", metadata.Path);
				ModalDialogWindow.ShowModalDialog(this, exception.Message, true, "Project error", DialogButtons.Ok, DialogIcon.Error);
			}
			// Opening closed the project open before; when the new one failed, none is open.
			ProjectManagerService.CurrentProject = opened;
			UpdateTitle();
		}

		private void Preferences_Click(object sender, RoutedEventArgs e)
		{
			new ModalDialogWindow(this, new PreferencesView(), true, "Preferences").ShowDialog();
		}
	}
}
