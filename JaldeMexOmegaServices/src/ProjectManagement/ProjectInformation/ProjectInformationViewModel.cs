/*
 * Backs the window that creates a new project or edits the current one, exposing its name,
 * customer, surface, country, catalog, spare percentage and group address scheme for binding. The
 * constructor fills these from the open project, or from application preferences when there is
 * none. WPF's IDataErrorInfo indexer validates each bound field and keeps a per-field message
 * dictionary; the create and save commands stay disabled while that dictionary has any entry.
 * Create and save copy the edited values back into the Project, persist through
 * ProjectManagerService, and then close the view through the OnCloseEditingView delegate. Saving
 * with a changed name also closes the project and renames its files in the project folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using NLog;
using JaldeMex.Omega.AppPreferences.AppSettings;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Configuration;
using JaldeMex.Omega.Services.Resources;
using Welsaria.Omega.Core.Design;
using Country = JaldeMex.Omega.AppPreferences.AppSettings.Country;
using System.Windows;
using System.IO;

namespace JaldeMex.Omega.Services.ProjectManagement.ProjectInformation
{
    public class ProjectInformationViewModel : NotifyPropertyChangedBase, IDataErrorInfo
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Names and ids of all known projects, read once in the constructor; the project name
        /// validation and the default-name search check uniqueness against it.
        /// </summary>
        private readonly IEnumerable<ProjectMetadata> projects;
        private bool newProject;
        private readonly OmegaProject omegaProject;
        private Project project;
        /// <summary>
        /// Guid of the project being edited, or of the freshly built one. Uniqueness checks skip
        /// the project with this id so that a project never clashes with its own stored name.
        /// </summary>
        private readonly Guid initialProjectParameterGuid;
        private string projectName;
        private string projectCustomerName;
        private string projectSurface;
        private ICommand createProject;
        private ICommand cancelEdition;
        private ICommand saveProject;

        /// <summary>
        /// Current validation messages keyed by property name, at most one per field. The create
        /// and save commands can run only while this is empty.
        /// </summary>
        private readonly Dictionary<string, string> messages;

        private Country selectedCustomerCountry;
        private Country selcetedCatalog;
        private ICommand restoreParametersCommand;

        public delegate void CloseEditingView(bool closeApplicationMenu);

        public ICommand UnlockGroupAddressSchemeCommand { get; }

        /// <summary>
        /// if we set this event as default, the model instance will be created even if there are errors
        /// </summary>
        public CloseEditingView OnCloseEditingView { get; set; }

        private int spares;
        private ICommand upSparesCommand;
        private ICommand downSparesCommand;
        private GroupAddressScheme selectedGrpAddressScheme;
        /// <summary>
        /// Set by the ProjectName setter once the name is replaced after its first assignment.
        /// SaveProjectExecute uses it to decide whether files on disk must be renamed.
        /// </summary>
        private bool projectNameChanged;
        /// <summary>
        /// Name captured at the end of the constructor; on save it is the file name, without
        /// extension, that gets renamed.
        /// </summary>
        private readonly string oldEditedProjectName;
        public event EventHandler<ProjectEventArgs> CurrentProjectChanged;

        /// <summary>
        /// Maps each project type to its localized display text from the resources; shared by all
        /// instances.
        /// </summary>
        private static readonly Dictionary<ProjectTypeEnum, string> projectTypeEnumDictionary = new Dictionary<ProjectTypeEnum, string>
        {
            {ProjectTypeEnum.Residential, Resources_ProjectManagement.projectTypeEnumResidential},
            {ProjectTypeEnum.Offices,     Resources_ProjectManagement.projectTypeEnumOffices},
            {ProjectTypeEnum.Hotel,       Resources_ProjectManagement.projectTypeEnumHotel},
            {ProjectTypeEnum.Education,   Resources_ProjectManagement.projectTypeEnumEducation},
            {ProjectTypeEnum.HealthCare,  Resources_ProjectManagement.projectTypeEnumHealthcare},
            {ProjectTypeEnum.Retail,      Resources_ProjectManagement.projectTypeEnumRetail},
            {ProjectTypeEnum.Other,       Resources_ProjectManagement.projectTypeEnumOther}
        };
        private bool grpAddressSchemeEnabled;

        /// <summary>
        /// The project to be viewed.
        /// </summary>
        public Project Project
        {
            get
            {
                return project;
            }

            set
            {
                project = value;
                OnPropertyChanged("Project");
            }
        }

        public bool NewProject
        {
            get
            {
                return newProject;
            }
            set
            {
                if (value != newProject)
                {
                    newProject = value;
                    OnPropertyChanged("NewProject");
                }
            }
        }

        public Dictionary<ProjectTypeEnum, string> ProjectTypeEnumDictionary => projectTypeEnumDictionary;

        public string ProjectName
        {
            get
            {
                return projectName;
            }
            set
            {
                // The backing field starts null, so the constructor's first assignment doesn't
                // count as a change; any later different value does.
                if (projectName != null && projectName != value)
                {
                    projectNameChanged = true;
                }
                projectName = value;
                OnPropertyChanged("ProjectName");
            }
        }

        public string ProjectCustomerName
        {
            get
            {
                return projectCustomerName;
            }
            set
            {
                projectCustomerName = value;
                OnPropertyChanged("ProjectCustomerName");
            }
        }

        public string ProjectSurface
        {
            get
            {
                return projectSurface;
            }
            set
            {
                projectSurface = value;
                double val;
                // The text is always kept, but Project.Surface and the change notification follow
                // only when it parses as a double under the current culture; the indexer reports
                // text that doesn't parse.
                if (double.TryParse(ProjectSurface, out val))
                {
                    Project.Surface = val;
                    OnPropertyChanged("ProjectSurface");
                }
            }
        }

        /// <summary>
        /// A new list is built from Country on each read.
        /// </summary>
        public List<Country> CustomerCountries { get => Country.GetCustomerCountries(); }
        public Country SelectedCustomerCountry
        {
            get => selectedCustomerCountry;
            set
            {
                selectedCustomerCountry = value;
                OnPropertyChanged("SelectedCustomerCountry");
            }
        }
        public List<Country> Catalogs { get => Country.GetCatalogCountries(); }
        public Country SelectedCatalog
        {
            get => selcetedCatalog;
            set
            {
                selcetedCatalog = value;
                OnPropertyChanged("SelectedCatalog");
            }
        }

        /// <summary>
        /// Commands are built lazily on first read and cached. Create and save share
        /// CreateProjectCanExecute, so both are disabled while any validation message exists.
        /// </summary>
        public ICommand CreateProject => createProject ?? (createProject =
                                             new DelegateCommand(CreateProjectExecute, CreateProjectCanExecute));

        public ICommand SaveProject => saveProject ?? (saveProject =
                                           new DelegateCommand(SaveProjectExecute, CreateProjectCanExecute));

        public ICommand CancelEdition => cancelEdition ?? (cancelEdition =
                                             new DelegateCommand(CancelEditionExecute));

        public ICommand RestoreParametersCommand => restoreParametersCommand ?? (restoreParametersCommand =
                                                        new DelegateCommand(RestoreParametersExecute));

        public int Spares
        {
            get => spares;
            set
            {
                spares = value;
                OnPropertyChanged("Spares");
            }
        }

        /// <summary>
        /// Raises Spares in steps of 5 while it is below 95: from 90 one click gives 95, after
        /// which further clicks do nothing.
        /// </summary>
        public ICommand UpSparesCommand => upSparesCommand ?? (upSparesCommand =
                                               new DelegateCommand(() =>
                                               {
                                                   if (Spares < 95)
                                                   {
                                                       Spares = Spares + 5;
                                                   }
                                               }));

        public ICommand DownSparesCommand
        {
            get
            {
                return downSparesCommand ?? (downSparesCommand =
                            new DelegateCommand(() =>
                            {
                                // Lowers Spares in steps of 5 while it is above 0: from 5 one
                                // click gives 0, after which further clicks do nothing.
                                if (Spares > 0)
                                {
                                    Spares = Spares - 5;
                                }
                            }));
            }
        }

        public List<GroupAddressScheme> GroupAddressSchemes { get => GroupAddressScheme.GetGroupAddressSchemes(); }
        public GroupAddressScheme SelectedGrpAddressScheme
        {
            get => selectedGrpAddressScheme;
            set
            {
                selectedGrpAddressScheme = value;
                OnPropertyChanged("SelectedGrpAddressScheme");
            }
        }
        public bool IsGrpAddressSchemeEnabled
        {
            get
            {
                return grpAddressSchemeEnabled;
            }
            set
            {
                grpAddressSchemeEnabled = value;
                OnPropertyChanged("IsGrpAddressSchemeEnabled");
            }
        }

        /// <summary>
        /// Passing null, or an OmegaProject without a Project, starts a new project; otherwise the
        /// existing project is edited.
        /// </summary>
        public ProjectInformationViewModel(OmegaProject omegaProject)
        {
            this.omegaProject = omegaProject;
            project = omegaProject?.Project;
            projects = ProjectManagerService.GetAllProjects(false);
            messages = new Dictionary<string, string>();

            if (project != null)
            {
                NewProject = false;
                Project = project;
                initialProjectParameterGuid = project.Guid;
                // Editing path: preferences come from the project itself.
                SelectedCatalog = Country.GetCountryByCode(project.ProjectPreferences.Catalog);
                Spares = project.ProjectPreferences.Spares;
                SelectedGrpAddressScheme = GroupAddressScheme.GetGroupAddressSchemeFromEnum(project.ProjectPreferences.GroupAddressScheme);
                // The scheme can be changed only when the installation has no group address that
                // isn't forced, which includes having none at all; otherwise it stays locked until
                // unlocked through UnlockGroupAddressSchemeCommand.
                IsGrpAddressSchemeEnabled = !InstallationDesigner.GetInstallation().GetGroupAddresses().Any(a => !a.IsForced);
            }
            else
            {
                // Creation path: a fresh Project and the application-wide preferences, with the
                // scheme always open.
                NewProject = true;
                Project = new Project();
                initialProjectParameterGuid = Project.Guid;
                // use app default preferences
                SelectedCatalog = Country.GetCountryByCode(Preferences.Instance.Infos.Catalog);
                Spares = Preferences.Instance.Infos.Spares;
                SelectedGrpAddressScheme = GroupAddressScheme.GetGroupAddressSchemeFromEnum(Preferences.Instance.Infos.GroupAddressScheme);
                IsGrpAddressSchemeEnabled = true;
            }
            // The unlock command can run only while the scheme is locked.
            UnlockGroupAddressSchemeCommand = new DelegateCommand(UnlockGroupAddressScheme, () => IsGrpAddressSchemeEnabled == false);

            ProjectName = Project.ProjectName;
            ProjectCustomerName = Project.CustomerName;
            ProjectSurface = Project.Surface.ToString(CultureInfo.CurrentCulture);
            // A project whose CustomerCountry is Undefined falls back to the numeric
            // CustomerCountryIndex lookup.
            SelectedCustomerCountry = Project.CustomerCountry != CountryEnum.Undefined
                                        ? Country.GetCountryByEnum(Project.CustomerCountry)
                                        : Country.GetCountryFromOldIndex(Project.CustomerCountryIndex);
            oldEditedProjectName = ProjectName;
            // For an empty name, tries "2", "3" and so on up to "100" until no other project uses
            // it. For example, if projects named "" and "2" exist, the loop stops at "3". Each
            // assignment goes through the ProjectName setter and so sets projectNameChanged.
            if (ProjectName == "" && projects != null)
            {
                var AlreadyExisting = projects.Any(p => p.Name == ProjectName && p.Id != initialProjectParameterGuid);
                var NumberForName = 1;
                while (AlreadyExisting && NumberForName < 100)
                {
                    NumberForName++;
                    ProjectName = NumberForName.ToString();
                    AlreadyExisting = projects.Any(p => p.Name == ProjectName && p.Id != initialProjectParameterGuid);
                }
            }
        }

        /// <summary>
        /// "Cancel edition" button execution.
        /// </summary>
        private void CancelEditionExecute()
        {
            CloseEditingProjectViewExecute(false);
        }

        /// <summary>
        /// "Create project" button execution.
        /// </summary>
        private void CreateProjectExecute()
        {
            try
            {
                // Copies the edited values into the Project before handing it to the service. A
                // null name or customer name throws here and is reported by the catch below,
                // leaving the view open.
                Project.ProjectName = projectName.Trim();
                Project.CustomerName = projectCustomerName.Trim();
                Project.CustomerCountry = SelectedCustomerCountry.ToEnum();
                Project.ProjectPreferences.Spares = Spares;
                Project.ProjectPreferences.Catalog = SelectedCatalog.ToCode().ToString();
                Project.ProjectPreferences.GroupAddressScheme = SelectedGrpAddressScheme.ToEnum();
                var createdProject = ProjectManagerService.CreateProject(Project);
                // The project returned by CreateProject, not the view's own Project, is saved,
                // announced through CurrentProjectChanged and passed on.
                ProjectManagerService.SaveProject(createdProject, false); // if can not save the project file would not be created
                CurrentProjectChanged?.Invoke(this, new ProjectEventArgs(createdProject));
                // Passes true so that the handler of OnCloseEditingView also closes the
                // application menu after a creation.
                CloseEditingProjectViewExecute(true);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        /// <summary>
        /// "Save Edition" button execution.
        /// </summary>
        private void SaveProjectExecute()
        {
            try
            {
                // The trimmed name is used both for the Project and as the new file name below.
                string name = ProjectName.Trim();

                Project.ProjectName = name;
                Project.CustomerName = ProjectCustomerName.Trim();
                Project.CustomerCountry = SelectedCustomerCountry.ToEnum();
                Project.ProjectPreferences.Spares = Spares;
                Project.ProjectPreferences.Catalog = SelectedCatalog.ToCode().ToString();
                Project.ProjectPreferences.GroupAddressScheme = SelectedGrpAddressScheme.ToEnum();
                // Clears the stored SelectedGrpAddressScheme so that only the GroupAddressScheme
                // enum set just above is saved.
                Project.ProjectPreferences.SelectedGrpAddressScheme = null;
                // Saves the OmegaProject wrapper given to the constructor, which must not be null
                // on this path.
                ProjectManagerService.SaveProject(omegaProject, false);
                if (projectNameChanged)
                {
                    // The project is closed before its files are moved.
                    ProjectManagerService.CloseProject();
                    string folderPath = ConfigSettings.OmegaProjectFolderPath;
                    foreach (string dataFile in Directory.EnumerateFiles(folderPath))
                    {
                        // EnumerateFiles yields full paths, and Path.Combine returns its second
                        // argument when it is rooted, so SourcePath is the file's own path.
                        string SourcePath = Path.Combine(folderPath, dataFile);
                        //found the wanted file
                        if (Path.GetFileNameWithoutExtension(dataFile).Equals(oldEditedProjectName))
                        {
                            try
                            {
                                FileInfo file = new FileInfo(SourcePath);
                                string DestinationPath = Path.Combine(folderPath, name + file.Extension);
                                File.Move(SourcePath, DestinationPath);
                            }
                            catch (Exception e1)
                            {
                                logger.Error("Exception raised during file renaming : " + e1);
                                // Rethrowing sends the error to the outer catch, so the view stays
                                // open when a rename fails.
                                throw;
                            }
                        }
                    }
                }
                // Passes false, so the application menu stays open after an edit.
                CloseEditingProjectViewExecute(false);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
        }

        private bool CreateProjectCanExecute()
        {
            // The messages are filled only as the indexer runs, so the result reflects only the
            // fields WPF has validated so far.
            return !messages.Any();
        }

        /// <summary>
        /// Any exception thrown by the close handler is reported through ExceptionHandler and not
        /// passed to the command.
        /// </summary>
        private void CloseEditingProjectViewExecute(bool closeApplicationMenuParam)
        {
            try
            {
                OnCloseEditingView?.Invoke(closeApplicationMenuParam);
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
        }

        /// <summary>
        /// Resets only spares, group address scheme and catalog to the application preferences;
        /// name, customer, country and surface stay as edited.
        /// </summary>
        private void RestoreParametersExecute()
        {
            Spares = Preferences.Instance.Infos.Spares;
            SelectedGrpAddressScheme = GroupAddressScheme.GetGroupAddressSchemeFromEnum(Preferences.Instance.Infos.GroupAddressScheme);
            SelectedCatalog = Country.GetCountryByCode(Preferences.Instance.Infos.Catalog);
        }

        private void UnlockGroupAddressScheme()
        {
            // Asks the user to confirm, since unlocking deletes every group address of the
            // installation.
            DialogButtonResult result =
                ModalDialogWindow.ShowModalDialog(
                Application.Current.MainWindow,
                Resources_ProjectManagement.txtUnlockGroupAddressSchemeConfirmation,
                true,
                Resources_ProjectManagement.txtUnlockGroupAddressScheme,
                DialogButtons.YesNo,
                DialogIcon.Question,
                string.Empty,
                string.Empty);

            if (result == DialogButtonResult.Yes)
            {
                // After deletion no group address remains, so the scheme can be selected again and
                // the unlock command becomes unavailable.
                InstallationDesigner.DeleteAllGroupAddresses(InstallationDesigner.GetInstallation());
                IsGrpAddressSchemeEnabled = true;
            }
        }

        #region IDataErrorInfo interface implementation

        /// <returns>The latest occured error if there are at least one, else return an empty string.</returns>
        public string Message
        {
            get
            {
                // Returns the value of the first entry in dictionary enumeration, not a chosen
                // priority; an empty string when there are no messages.
                if (messages != null && messages.Any())
                {
                    // returns the first if it is not gone
                    return messages.FirstOrDefault().Value;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Unused
        /// </summary>
        public string Error => null;

        /// <summary>
        /// Go thru all errors to check if any message is to be displayed in the GUI
        /// </summary>
        /// <param name="columnName">The name of the property for which the message has to be returned.</param>
        public string this[string columnName]
        {
            // WPF calls this for each bound property when it validates; besides returning the
            // message it updates the message dictionary, which in turn drives the create and save
            // commands.
            get
            {
                string result = string.Empty;

                switch (columnName)
                {
                    case "ProjectName":
                        // The old message is removed first because AddErrorMessage never replaces
                        // an existing entry; this lets a duplicate-name message give way to an
                        // empty-name or bad-character message.
                        RemoveErrorMessage("ProjectName");
                        // Checks in order: duplicate name, compared trimmed and ignoring case,
                        // against projects other than this one; then blank; then characters not
                        // allowed in file names, since the name becomes the project's file name.
                        // Only the first failing check is reported.
                        if (projects != null && projects.Any(p => p.Name.Equals(ProjectName?.Trim(), StringComparison.InvariantCultureIgnoreCase)
                                                                    && p.Id != initialProjectParameterGuid))
                        {
                            result = Resources_ProjectManagement.projectInformationModalExistingProjectNameError;
                            AddErrorMessage("ProjectName", result);
                        }
                        else if (string.IsNullOrWhiteSpace(ProjectName))
                        {
                            result = Resources_ProjectManagement.projectInformationProjectNameEmptyError;
                            AddErrorMessage("ProjectName", result);
                        }
                        else if (ProjectName.Any(f => Path.GetInvalidFileNameChars().Contains(f)))
                        {
                            result = Resources_ProjectManagement.projectInformationProjectNameWrongCharacters;
                            AddErrorMessage("ProjectName", result);
                        }
                        break;
                    case "ProjectCustomerName":
                        // The remaining fields remove their message only when they are valid, so a
                        // field that stays invalid keeps its first message.
                        if (string.IsNullOrWhiteSpace(ProjectCustomerName))
                        {
                            result = Resources_ProjectManagement.projectInformationCustomerNameEmptyError;
                            AddErrorMessage("ProjectCustomerName", result);
                        }
                        else
                        {
                            RemoveErrorMessage("ProjectCustomerName");
                        }
                        break;
                    case "SelectedCustomerCountry":
                        if (SelectedCustomerCountry.ToEnum() == CountryEnum.Undefined)
                        {
                            result = Resources_ProjectManagement.projectInformationCustomerCountryEmptyError;
                            AddErrorMessage("SelectedCustomerCountry", result);
                        }
                        else
                        {
                            RemoveErrorMessage("SelectedCustomerCountry");
                        }

                        break;
                    case "ProjectSurface":
                        double res;
                        // Negative values are rejected along with text that doesn't parse; zero is
                        // accepted.
                        if (!double.TryParse(ProjectSurface, out res)
                            || res < 0)
                        {
                            result = Resources_ProjectManagement.projectInformationSurfaceNotDoubleError;
                            AddErrorMessage("ProjectSurface", result);
                        }
                        else
                        {
                            RemoveErrorMessage("ProjectSurface");
                        }

                        break;
                    case "SelectedCatalog":
                        if (SelectedCatalog.ToEnum() == CountryEnum.Undefined)
                        {
                            result = Resources_ProjectManagement.projectInformationCatalogEmptyError;
                            AddErrorMessage("SelectedCatalog", result);
                        }
                        else
                        {
                            RemoveErrorMessage("SelectedCatalog");
                        }
                        break;
                }
                // An empty string tells WPF the field is valid; names not listed above are never
                // validated.
                return result;
            }
        }
        #endregion

        #region Utils

        public Dictionary<string, string> Messages => messages;

        /// <summary>
        /// Adds the message only if the field has none yet, but always raises change notifications
        /// so the bound message text and the command state can refresh.
        /// </summary>
        private void AddErrorMessage(string field, string error)
        {
            if (!Messages.ContainsKey(field))
            {
                Messages.Add(field, error);
            }

            OnPropertyChanged("Messages");
            OnPropertyChanged("Message");
        }

        /// <summary>
        /// Removing a field that has no message is harmless; notifications are raised either way.
        /// </summary>
        private void RemoveErrorMessage(string field)
        {
            if (Messages.ContainsKey(field))
            {
                Messages.Remove(field);
            }

            OnPropertyChanged("Messages");
            OnPropertyChanged("Message");
        }
        #endregion
    }
}
