/*
 * Manages project files on disk and the single open project database. Each project is an .opf
 * database file with a JSON .omd metadata file and an optional .jpg thumbnail beside it in the
 * configured project folder. Creating, opening and duplicating a project close any registered
 * modal windows and the current database, then open the target database, copying a template when
 * the .opf is missing. The project object moves in and out of a named JSON blob stored in the
 * installation. Saving writes the blob first and the metadata second, and leaves the saved project
 * in CurrentProject. Only one database is open at a time, so scans across projects close the
 * current one and reopen CurrentProject's database afterwards.
 */
namespace JaldeMex.Omega.Services.ProjectManagement {
    public class ProjectManagerService {
        /// <summary>
        /// Blob key under which the serialized project object is stored. SaveProjectBlob writes it
        /// and LoadDatabaseProjectBlob reads it, so both rely on the same name.
        /// </summary>
        private const string DatabaseProjectBlobName = "omega-project";
        /// <summary>
        /// Relative path of the empty database that OpenCoreDatabase copies when a project's .opf
        /// does not exist yet.
        /// </summary>
        private const string DatabaseTemplateFile = "Database\\template.odb";
        private const string ProjectThumbnailExtension = ".jpg";
        private const string CopySuffix = "_copy";
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Modal dialogs registered through AddWindow. Each one removes itself on close through
        /// Modal_Closed, so the list holds only windows that are still open. Every project switch
        /// closes them all.
        /// </summary>
        public static System.Collections.Generic.List<JaldeMex.Omega.Common.Controls.ModalDialogWindow> _windows = new System.Collections.Generic.List<JaldeMex.Omega.Common.Controls.ModalDialogWindow>();
        /// <summary>
        /// Project the application is working on. CreateProject and SaveProjectMetadata set it, and
        /// OpenProject reaches the latter through SaveProject. DeleteProject clears it when the id
        /// matches. CloseProject leaves it in place so its database can be reopened after other
        /// projects were opened.
        /// </summary>
        public static JaldeMex.Omega.Services.ProjectManagement.OmegaProject CurrentProject;
        public ProjectManagerService() {
        }
        public static bool RefreshFloorPage { get; set; }
        public static JaldeMex.Omega.Services.ProjectManagement.OmegaProject CreateProject(JaldeMex.Omega.Services.ProjectManagement.Project project) {
            // Windows and the old database are closed first, because the rest of the method opens
            // the new project's database as the current one.
            CloseAllWindows();
            Welsaria.Omega.Core.Model.DatabaseFactory.CloseCurrentDatabase();
            // Same rule as OpenProject: an integrator build or admin mode marks the project as
            // expert-created.
            bool isCreatedByExpert = JaldeMex.Omega.Configuration.ConfigSettings.IsIntegratorVersion || JaldeMex.Omega.AppPreferences.AppSettings.KonamiCode.Instance.IsAdmin;
            string fileName = project.ProjectName;
            // Only the file name is cleaned, and ProjectName keeps its text. For example "a/b"
            // becomes "ab", since '/' is an invalid file name character.
            foreach (char invalidChar in System.IO.Path.GetInvalidFileNameChars()) {
                fileName = fileName.Replace(invalidChar.ToString(), string.Empty);
            }
            string projectPath = System.IO.Path.Combine(JaldeMex.Omega.Configuration.ConfigSettings.OmegaProjectFolderPath, fileName + ".opf");
            int index = 1;
            // An existing project is never overwritten. If "Plan.opf" exists the path becomes
            // "Plan_1.opf", then "Plan_2.opf", and so on; the postfix increment uses the current
            // index before raising it.
            while (System.IO.File.Exists(projectPath)) {
                projectPath = System.IO.Path.Combine(JaldeMex.Omega.Configuration.ConfigSettings.OmegaProjectFolderPath, fileName + "_" + (index++).ToString() + ".opf");
            }
            // Writing the metadata first also creates the folder, with the project flagged as new,
            // not corrupted and not test-only. OpenCoreDatabase then finds no .opf at this path
            // and copies the template there.
            ProjectMetadata metadata = SaveMetadata(project, projectPath, false, true, isCreatedByExpert, false);
            OpenCoreDatabase(metadata);
            // Country and third-party catalogs are reloaded for the catalog code in the project's
            // preferences; nothing here catches a failing lookup.
            InitializeCatalogs(JaldeMex.Omega.AppPreferences.AppSettings.Country.GetCountryByCode(project.ProjectPreferences.Catalog).ToCode());
            // These two values are set on the in-memory project after the metadata file was
            // written, and no blob is written here, so they reach disk only on a later save.
            project.LastSaveProjectName = project.ProjectName;
            project.ProjectApplicationVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // The assignment makes the new project current and also returns it.
            return CurrentProject = new OmegaProject(metadata, project, Welsaria.Omega.Core.Design.InstallationDesigner.GetInstallation(), projectPath);
        }
        public static void DeleteProject(JaldeMex.Omega.Services.ProjectManagement.ProjectMetadata projectMetadata) {
            if (System.IO.File.Exists(projectMetadata.Path)) {
                // There are up to ten delete attempts, one second apart. After a successful delete
                // the loop waits half a second and stops. After ten failures it stops without
                // throwing, and the .omd and thumbnail are still removed.
                int attempts = 10;
                do {
                    try {
                        System.IO.File.Delete(projectMetadata.Path);
                        System.Threading.Thread.Sleep(500);
                        attempts = 0;
                    } catch (System.Exception) {
                        attempts--;
                        System.Threading.Thread.Sleep(1000);
                    }
                } while (attempts > 0);
            }
            // The metadata and thumbnail share the .opf path with another extension, so "Plan.opf"
            // gives "Plan.omd" and "Plan.jpg".
            string metadataPath = System.IO.Path.ChangeExtension(projectMetadata.Path, ".omd");
            if (System.IO.File.Exists(metadataPath)) {
                System.IO.File.Delete(metadataPath);
            }
            string thumbnailPath = System.IO.Path.ChangeExtension(projectMetadata.Path, ProjectThumbnailExtension);
            if (System.IO.File.Exists(thumbnailPath)) {
                System.IO.File.Delete(thumbnailPath);
            }
            // The match is made by id, so a metadata object freshly read from disk still clears
            // the current project.
            if (CurrentProject != null && CurrentProject.ProjectMetadata.Id == projectMetadata.Id) {
                CurrentProject = null;
            }
        }
        /// <summary>
        /// CurrentProject is kept, so callers can later reopen its database through
        /// OpenCoreDatabase(CurrentProject.ProjectMetadata).
        /// </summary>
        public static void CloseProject() {
            CloseAllWindows();
            Welsaria.Omega.Core.Model.DatabaseFactory.CloseCurrentDatabase();
        }
        public static void CleanAndSaveProjectBlob(JaldeMex.Omega.Services.ProjectManagement.OmegaProject omegaProject) {
            if (omegaProject == null) {
                return;
            }
            // Stale UI-state blobs are removed before the project blob is written, so the saved
            // database holds no such state for device or floor ids that no longer exist.
            CleanBlobs(omegaProject.Installation);
            SaveProjectBlob(omegaProject.Project, omegaProject.Installation);
        }
        public static void SaveProjectMetadata(JaldeMex.Omega.Services.ProjectManagement.OmegaProject omegaProject) {
            if (omegaProject == null) {
                return;
            }
            // Local time in the current culture's short date and time pattern.
            omegaProject.Project.ProjectLastSaveTimeStamp = System.DateTime.Now.ToString("g");
            // Seconds since the Unix epoch, with a fraction, formatted with the invariant culture
            // so the decimal separator is always a dot, e.g. "1500000000.25".
            omegaProject.Project.ProjectLastSaveUnixTimeStamp = System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // The existing flags are carried over, so saving neither clears a corrupted tag nor
            // resets IsNewProject. The returned metadata replaces the old object.
            ProjectMetadata metadata = SaveMetadata(omegaProject.Project, omegaProject.ProjectPath, omegaProject.ProjectMetadata.IsProjectCorrupted, omegaProject.ProjectMetadata.IsNewProject, omegaProject.ProjectMetadata.IsCreatedByExpert, omegaProject.ProjectMetadata.IsTestOnlyProject);
            omegaProject.ProjectMetadata = metadata;
            // Saving any project makes it the current one.
            CurrentProject = omegaProject;
        }
        public static void SaveProject(JaldeMex.Omega.Services.ProjectManagement.OmegaProject omegaProject, bool cleanProjectBlob) {
            if (omegaProject == null) {
                return;
            }
            // Metadata is written after the blob in both branches. A failing SaveBlob call inside
            // SaveProjectBlob only shows a warning, so the metadata is still saved.
            if (cleanProjectBlob) {
                CleanAndSaveProjectBlob(omegaProject);
            } else {
                SaveProjectBlob(omegaProject.Project, omegaProject.Installation);
            }
            SaveProjectMetadata(omegaProject);
        }
        /// <summary>
        /// GetAllProjects sorts newest write first and excludes test-only projects, so this opens
        /// the most recently written ordinary project not tagged as corrupted. It returns null when
        /// there is none.
        /// </summary>
        public static JaldeMex.Omega.Services.ProjectManagement.OmegaProject OpenLastProject() {
            System.Collections.Generic.List<ProjectMetadata> projects = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(GetAllProjects(false), p => !p.IsProjectCorrupted));
            if (System.Linq.Enumerable.Any(projects)) {
                // Only the newest candidate is tried. If opening it returns null, the next project
                // is not tried, and exceptions thrown by OpenProject pass through.
                return OpenProjectAndInitCatalog(System.Linq.Enumerable.First(projects));
            }
            return null;
        }
        /// <summary>
        /// Same as OpenProject with catalog reloading turned on.
        /// </summary>
        public static JaldeMex.Omega.Services.ProjectManagement.OmegaProject OpenProjectAndInitCatalog(JaldeMex.Omega.Services.ProjectManagement.ProjectMetadata metadata) {
            return OpenProject(metadata, true);
        }
        /// <summary>
        /// Errors raised while opening the database or reading the blob leave this method as
        /// exceptions. Errors after that point are shown in a dialog and give null. Only the
        /// catch-all path tags the project as corrupted.
        /// </summary>
        public static JaldeMex.Omega.Services.ProjectManagement.OmegaProject OpenProject(JaldeMex.Omega.Services.ProjectManagement.ProjectMetadata metadata, bool initCatalog = false) {
            CloseAllWindows();
            Welsaria.Omega.Core.Model.DatabaseFactory.CloseCurrentDatabase();
            OpenCoreDatabase(metadata);
            Welsaria.Omega.Core.Model.Installation installation = Welsaria.Omega.Core.Design.InstallationDesigner.GetInstallation();
            // LoadDatabaseProjectBlob throws on a missing blob, so null here only comes from blob
            // JSON that deserializes to null.
            Project project = LoadDatabaseProjectBlob(metadata, installation);
            if (project == null) {
                return null;
            }
            // The name in the metadata wins over the one stored in the blob.
            if (project.ProjectName != metadata.Name) {
                project.ProjectName = metadata.Name;
            }
            try {
                // This flag is recomputed on every open from the current build and admin mode,
                // rather than kept from the file.
                metadata.IsCreatedByExpert = JaldeMex.Omega.Configuration.ConfigSettings.IsIntegratorVersion || JaldeMex.Omega.AppPreferences.AppSettings.KonamiCode.Instance.IsAdmin;
                OmegaProject omegaProject = new OmegaProject(metadata, project, installation, metadata.Path);
                JaldeMex.Omega.AppPreferences.AppSettings.Country customerCountry = JaldeMex.Omega.AppPreferences.AppSettings.Country.GetCountryByEnum(omegaProject.Project.CustomerCountry);
                // The lookups compare by reference, so a country counts only if it is the same
                // instance the list holds. A customer country outside the customer list falls back
                // to All instead of failing.
                if (!JaldeMex.Omega.AppPreferences.AppSettings.Country.GetCustomerCountries().Exists(c => object.ReferenceEquals(c, customerCountry))) {
                    omegaProject.Project.CustomerCountry = JaldeMex.Omega.AppPreferences.AppSettings.CountryEnum.All;
                }
                string catalogCode = omegaProject.Project.ProjectPreferences.Catalog;
                JaldeMex.Omega.AppPreferences.AppSettings.Country country = JaldeMex.Omega.AppPreferences.AppSettings.Country.All;
                // The default All is overwritten on success. An unknown code makes
                // GetCountryByCode throw ArgumentException, which ends the open with a dialog and
                // null, without tagging the project as corrupted.
                try {
                    country = JaldeMex.Omega.AppPreferences.AppSettings.Country.GetCountryByCode(catalogCode);
                } catch (System.ArgumentException) {
                    string message = string.Format(JaldeMex.Omega.Services.Resources.Resources_Preferences.msgErrorOpenProject, string.Format(JaldeMex.Omega.Services.Resources.Resources_Preferences.msgErrorOpenProjectCatalogLanguage, catalogCode));
                    ShowErrorDialog(message, JaldeMex.Omega.Services.Resources.Resources_Preferences.projectErrorModalTitle, JaldeMex.Omega.Common.Controls.DialogIcon.Error);
                    return null;
                }
                // A known country that is not a catalog country is rejected the same way, also
                // without the corrupted tag.
                if (!JaldeMex.Omega.AppPreferences.AppSettings.Country.GetCatalogCountries().Exists(c => object.ReferenceEquals(c, country))) {
                    string message = string.Format(JaldeMex.Omega.Services.Resources.Resources_Preferences.msgErrorOpenProject, string.Format(JaldeMex.Omega.Services.Resources.Resources_Preferences.msgErrorOpenProjectCatalogLanguage, country));
                    ShowErrorDialog(message, JaldeMex.Omega.Services.Resources.Resources_Preferences.projectErrorModalTitle, JaldeMex.Omega.Common.Controls.DialogIcon.Error);
                    return null;
                }
                // A project whose scheme is Undefined gets it from the stored
                // SelectedGrpAddressScheme text, or ThreeLevel when that text is empty.
                if (project.ProjectPreferences.GroupAddressScheme == JaldeMex.Omega.AppPreferences.AppSettings.GroupAddressSchemeEnum.Undefined) {
                    if (!string.IsNullOrEmpty(project.ProjectPreferences.SelectedGrpAddressScheme)) {
                        JaldeMex.Omega.AppPreferences.AppSettings.GroupAddressScheme scheme = JaldeMex.Omega.AppPreferences.AppSettings.GroupAddressScheme.GetGroupAddressSchemeFromEnum(project.ProjectPreferences.SelectedGrpAddressScheme);
                        project.ProjectPreferences.GroupAddressScheme = scheme.ToEnum();
                    } else {
                        project.ProjectPreferences.GroupAddressScheme = JaldeMex.Omega.AppPreferences.AppSettings.GroupAddressSchemeEnum.ThreeLevel;
                    }
                }
                if (initCatalog) {
                    InitializeCatalogs(JaldeMex.Omega.AppPreferences.AppSettings.Country.GetCountryByCode(omegaProject.Project.ProjectPreferences.Catalog).ToCode());
                }
                // The installation is synchronized with the library before the save. The save then
                // stores the synchronized state and, through SaveProjectMetadata, makes this
                // project current.
                Welsaria.Omega.Core.Design.InstallationDesigner.SyncWithLibrary(installation);
                SaveProject(omegaProject, true);
                return omegaProject;
            } catch (System.Exception exception) {
                string message = string.Format(JaldeMex.Omega.Services.Resources.Resources_Preferences.msgErrorOpenProject, exception.Message);
                ShowErrorDialog(message, JaldeMex.Omega.Services.Resources.Resources_Preferences.projectErrorModalTitle, JaldeMex.Omega.Common.Controls.DialogIcon.Error);
                TagProjectAsCorrupted(metadata);
                return null;
            }
        }
        /// <summary>
        /// Creates a copy made of a new .opf, a new .omd and an optional thumbnail, whose blob
        /// carries the new name. The source database is opened only when it isn't already the open
        /// current one. On any failure the copied .opf is deleted and an error dialog shown; in
        /// every case the finally block closes the database and reopens CurrentProject's.
        /// </summary>
        public static void DuplicateProject(JaldeMex.Omega.Services.ProjectManagement.ProjectMetadata projectMetadata) {
            string duplicatePath = string.Empty;
            try {
                if (CurrentProject == null) {
                    OpenCoreDatabase(projectMetadata);
                } else if (CurrentProject.ProjectMetadata.Id != projectMetadata.Id) {
                    CloseProject();
                    OpenCoreDatabase(projectMetadata);
                }
                Welsaria.Omega.Core.Model.Installation installation = Welsaria.Omega.Core.Design.InstallationDesigner.GetInstallation();
                // A millisecond timestamp of 17 digits, year first, keeps names apart; a source
                // named "Plan" yields "Plan_copy" followed by those digits.
                string timeStamp = System.DateTime.Now.ToString("yyyyMMddHHmmssfff");
                string duplicateName = projectMetadata.Name + CopySuffix + timeStamp;
                // The new project is built from the loaded blob, with both its name and its last
                // save name replaced.
                Project duplicate = new Project(LoadDatabaseProjectBlob(projectMetadata, installation)) { ProjectName = duplicateName, LastSaveProjectName = duplicateName };
                duplicatePath = System.IO.Path.Combine(JaldeMex.Omega.Configuration.ConfigSettings.OmegaProjectFolderPath, duplicateName + ".opf");
                try {
                    // The whole database file is copied, overwriting any file with that name. The
                    // blob in the copy still carries the old name until the SaveProjectBlob call
                    // below.
                    System.IO.File.Copy(projectMetadata.Path, duplicatePath, true);
                } catch (System.Exception exception) {
                    logger.Error("Impossible to duplicate the project file : " + projectMetadata.Path + ", catching the exception :");
                    logger.Error(exception.ToString());
                    throw;
                }
                // The thumbnail is copied only when one exists for the source name. A failed copy
                // is logged and rethrown to the outer handler.
                if (System.IO.File.Exists(System.IO.Path.Combine(JaldeMex.Omega.Configuration.ConfigSettings.OmegaProjectFolderPath, projectMetadata.Name + ProjectThumbnailExtension))) {
                    string thumbnailPath = System.IO.Path.Combine(JaldeMex.Omega.Configuration.ConfigSettings.OmegaProjectFolderPath, duplicateName + ProjectThumbnailExtension);
                    try {
                        System.IO.File.Copy(projectMetadata.ProjectImageSource, thumbnailPath, true);
                    } catch (System.Exception exception) {
                        logger.Error("Impossible to duplicate the project file : " + projectMetadata.Path + ", catching the exception :");
                        logger.Error(exception.ToString());
                        throw;
                    }
                }
                // Metadata for the copy marks it new, not corrupted and not test-only, with the
                // expert flag taken from the source.
                ProjectMetadata duplicateMetadata = SaveMetadata(duplicate, duplicatePath, false, true, projectMetadata.IsCreatedByExpert, false);
                // The source database is closed so the copied database can be opened and its blob
                // rewritten with the new names.
                CloseProject();
                OpenCoreDatabase(duplicateMetadata);
                installation = Welsaria.Omega.Core.Design.InstallationDesigner.GetInstallation();
                SaveProjectBlob(duplicate, installation);
            } catch (System.Exception exception) {
                // Only the .opf is removed here. duplicatePath is still empty when the failure
                // came before it was set, and File.Exists returns false for an empty path.
                if (System.IO.File.Exists(duplicatePath)) {
                    System.IO.File.Delete(duplicatePath);
                }
                logger.Error(exception, string.Format("Error while duplicating project {0}", exception));
                ShowErrorDialog(JaldeMex.Omega.Services.Resources.Resources_ProjectManagement.msgErrorDuplicateProject, JaldeMex.Omega.Services.Resources.Resources_ProjectManagement.errorModalTitle, JaldeMex.Omega.Common.Controls.DialogIcon.Error);
            } finally {
                // Runs on success and on failure, leaving CurrentProject's database open, or no
                // database when there is no current project.
                CloseProject();
                if (CurrentProject != null) {
                    OpenCoreDatabase(CurrentProject.ProjectMetadata);
                }
            }
        }
        /// <summary>
        /// Reads every .opf in the project folder and returns their metadata, newest first. An .opf
        /// with an .omd is described by that file and skipped when it is test-only, unless
        /// withTestProjects is true. An .opf without an .omd is described from its path alone and
        /// is always included. A missing folder gives an empty list, and an unreadable .omd throws.
        /// </summary>
        public static System.Collections.Generic.ICollection<JaldeMex.Omega.Services.ProjectManagement.ProjectMetadata> GetAllProjects(bool withTestProjects = false) {
            System.Collections.Generic.List<ProjectMetadata> projects = new System.Collections.Generic.List<ProjectMetadata>();
            if (System.IO.Directory.Exists(JaldeMex.Omega.Configuration.ConfigSettings.OmegaProjectFolderPath)) {
                foreach (string projectPath in System.IO.Directory.GetFiles(JaldeMex.Omega.Configuration.ConfigSettings.OmegaProjectFolderPath, "*.opf")) {
                    string metadataPath = System.IO.Path.ChangeExtension(projectPath, ".omd");
                    if (System.IO.File.Exists(metadataPath)) {
                        ProjectMetadata metadata = Newtonsoft.Json.JsonConvert.DeserializeObject<ProjectMetadata>(System.IO.File.ReadAllText(metadataPath));
                        if (withTestProjects || !metadata.IsTestOnlyProject) {
                            projects.Add(new ProjectMetadata(metadata, projectPath));
                        }
                    } else {
                        projects.Add(new ProjectMetadata(projectPath));
                    }
                }
            }
            // The arguments are swapped in the comparison, so later LastWriteDate values come
            // first.
            projects.Sort((project1, project2) => System.DateTime.Compare(project2.LastWriteDate, project1.LastWriteDate));
            return projects;
        }
        /// <summary>
        /// Always rewrites the .omd next to projectPath, creating the folder when needed, and
        /// returns the metadata it wrote so callers can keep it.
        /// </summary>
        private static ProjectMetadata SaveMetadata(Project project, string projectPath, bool isCorrupted, bool isNew, bool isCreatedByExpert, bool isTestOnly = false) {
            ProjectMetadata metadata = new ProjectMetadata(project, projectPath, isNew) { IsProjectCorrupted = isCorrupted, IsTestOnlyProject = isTestOnly, IsCreatedByExpert = isCreatedByExpert };
            string metadataPath = System.IO.Path.ChangeExtension(projectPath, ".omd");
            string directory = System.IO.Path.GetDirectoryName(projectPath);
            if (!System.IO.Directory.Exists(directory)) {
                System.IO.Directory.CreateDirectory(directory);
            }
            // CreateText truncates an existing file, so the previous metadata is replaced
            // completely.
            using (System.IO.StreamWriter writer = System.IO.File.CreateText(metadataPath)) {
                Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
                serializer.Serialize(writer, metadata, typeof(ProjectMetadata));
            }
            return metadata;
        }
        /// <summary>
        /// Changes the given object and rewrites its .omd with the flag set; the .opf is left
        /// untouched.
        /// </summary>
        public static void TagProjectAsCorrupted(JaldeMex.Omega.Services.ProjectManagement.ProjectMetadata projectMetadata) {
            projectMetadata.IsProjectCorrupted = true;
            string metadataPath = System.IO.Path.ChangeExtension(projectMetadata.Path, ".omd");
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(projectMetadata.Path))) {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(projectMetadata.Path));
            }
            using (System.IO.StreamWriter writer = System.IO.File.CreateText(metadataPath)) {
                new Newtonsoft.Json.JsonSerializer().Serialize(writer, projectMetadata, typeof(ProjectMetadata));
            }
        }
        /// <summary>
        /// Opens the .opf at project.Path as the current database, first copying the template there
        /// when the file does not exist. Any failure, including a failed copy, is logged and
        /// rethrown as InvalidProjectException.
        /// </summary>
        public static void OpenCoreDatabase(JaldeMex.Omega.Services.ProjectManagement.ProjectMetadata project) {
            try {
                if (!System.IO.File.Exists(project.Path)) {
                    // The configured project folder is created, not the folder of project.Path.
                    if (!System.IO.Directory.Exists(JaldeMex.Omega.Configuration.ConfigSettings.OmegaProjectFolderPath)) {
                        System.IO.Directory.CreateDirectory(JaldeMex.Omega.Configuration.ConfigSettings.OmegaProjectFolderPath);
                    }
                    string templatePath = DatabaseTemplateFile;
                    // The relative template path is checked against the working directory first.
                    // When the template is not found there, the path is made absolute from the
                    // executing assembly's folder.
                    if (!System.IO.File.Exists(DatabaseTemplateFile)) {
                        string assemblyDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                        if (assemblyDirectory != null) {
                            templatePath = System.IO.Path.Combine(assemblyDirectory, DatabaseTemplateFile);
                        }
                    }
                    // Path.Combine returns its second argument when that argument is absolute, so
                    // an assembly-based path is used as is, and a relative one is taken under the
                    // application base directory. The copy does not overwrite.
                    System.IO.File.Copy(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, templatePath), project.Path);
                    logger.Info("Database file does not exist yet, creating it at : " + project.Path);
                }
                Welsaria.Omega.Core.Model.DatabaseFactory.OpenCurrentDatabase(project.Path);
            } catch (System.Exception exception) {
                logger.Error(exception.ToString());
                throw new InvalidProjectException("Impossible to open project database", exception, project);
            }
        }
        /// <summary>
        /// The project is serialized to a JSON string, and that string is then written as a JSON
        /// string value, so the blob holds doubly encoded JSON. LoadDatabaseProjectBlob undoes both
        /// steps in reverse order.
        /// </summary>
        public static void SaveProjectBlob(JaldeMex.Omega.Services.ProjectManagement.Project project, Welsaria.Omega.Core.Model.Installation installation) {
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(stream)) {
                Newtonsoft.Json.JsonTextWriter jsonWriter = new Newtonsoft.Json.JsonTextWriter(streamWriter);
                new Newtonsoft.Json.JsonSerializer().Serialize(jsonWriter, Newtonsoft.Json.JsonConvert.SerializeObject(project));
                // Flushing pushes the text through the StreamWriter into the MemoryStream before
                // its buffer is read.
                jsonWriter.Flush();
                try {
                    // A failing save is logged and shown as a warning dialog, and the method
                    // returns normally.
                    installation.SaveBlob(DatabaseProjectBlobName, stream.GetBuffer());
                } catch (System.Exception exception) {
                    logger.Error("Impossible to save blob, catching the exception :");
                    logger.Error(exception.ToString());
                    ShowErrorDialog(JaldeMex.Omega.Services.Resources.Resources_ProjectManagement.errorSavingProject, JaldeMex.Omega.Services.Resources.Resources_ProjectManagement.errorModalTitle, JaldeMex.Omega.Common.Controls.DialogIcon.Warning);
                }
            }
        }
        /// <summary>
        /// A missing blob throws EmptyProjectException, and any failure to read or parse throws
        /// InvalidProjectException with the metadata attached.
        /// </summary>
        private static Project LoadDatabaseProjectBlob(ProjectMetadata metadata, Welsaria.Omega.Core.Model.Installation installation) {
            byte[] blob = installation.GetBlob(DatabaseProjectBlobName);
            if (blob == null) {
                throw new EmptyProjectException("The database project blob is empty", null, metadata);
            }
            try {
                using (System.IO.StreamReader streamReader = new System.IO.StreamReader(new System.IO.MemoryStream(blob))) {
                    Newtonsoft.Json.JsonTextReader jsonReader = new Newtonsoft.Json.JsonTextReader(streamReader);
                    // First the outer JSON string is read, then its text is parsed as a Project,
                    // mirroring the two encodings in SaveProjectBlob.
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<Project>(new Newtonsoft.Json.JsonSerializer().Deserialize<string>(jsonReader));
                }
            } catch (System.Exception exception) {
                logger.Error(exception, "Error while reading database project blob {0}.\n{1}", metadata.Path, exception);
                throw new InvalidProjectException("Impossible to read database project blob", exception, metadata);
            }
        }
        /// <summary>
        /// Same encoding as SaveProjectBlob for any object under any blob id, but failures are only
        /// logged, without a dialog.
        /// </summary>
        public static void SaveBlob(Welsaria.Omega.Core.Model.Installation installation, string blobId, object blobData) {
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(stream)) {
                Newtonsoft.Json.JsonTextWriter jsonWriter = new Newtonsoft.Json.JsonTextWriter(streamWriter);
                new Newtonsoft.Json.JsonSerializer().Serialize(jsonWriter, Newtonsoft.Json.JsonConvert.SerializeObject(blobData));
                jsonWriter.Flush();
                try {
                    installation.SaveBlob(blobId, stream.GetBuffer());
                } catch (System.Exception exception) {
                    logger.Error(exception, "Error while saving blob {0}.\n{1}", blobId, exception);
                }
            }
        }
        /// <summary>
        /// Reads a blob written by SaveBlob. A missing blob gives null, and a
        /// JsonSerializationException is logged as a warning and also gives null; other exceptions
        /// propagate. The result is typed object, so callers cast it to T.
        /// </summary>
        public static object GetBlob<T>(Welsaria.Omega.Core.Model.Installation installation, string blobId) {
            byte[] blob = installation.GetBlob(blobId);
            if (blob == null) {
                return null;
            }
            try {
                using (System.IO.StreamReader streamReader = new System.IO.StreamReader(new System.IO.MemoryStream(blob))) {
                    Newtonsoft.Json.JsonTextReader jsonReader = new Newtonsoft.Json.JsonTextReader(streamReader);
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(new Newtonsoft.Json.JsonSerializer().Deserialize<string>(jsonReader));
                }
            } catch (Newtonsoft.Json.JsonSerializationException exception) {
                logger.Warn(exception, "Error while reading blob {0}.\n{1}", blobId, exception);
                return null;
            }
        }
        /// <summary>
        /// Deletes UI-state blobs: actuator blobs for ids with no KNX panel device, floor blobs for
        /// ids with no floor domain, and five fixed validation and link-filter blobs
        /// unconditionally.
        /// </summary>
        private static void CleanBlobs(Welsaria.Omega.Core.Model.Installation installation) {
            // Actuator ids are installation-wide, so the KNX devices of every panel are checked
            // together; a blob is orphaned only when no panel holds its device.
            {
                System.Collections.Generic.List<Welsaria.Omega.Core.Model.BusDevice> devices = System.Linq.Enumerable.ToList(System.Linq.Enumerable.SelectMany(installation.GetPanels(0), panel => panel.GetBusDevices(Welsaria.Omega.Core.Library.Products.BusType.Knx)));
                // Without KNX devices in panels 0 is used, so only the blob for id 0 is deleted.
                int maxDeviceId = System.Linq.Enumerable.Any(devices) ? System.Linq.Enumerable.Max(devices, d => d.Id) : 0;
                // Every id from 0 to the highest device id is checked; with devices 2 and 5, the
                // blobs for 0, 1, 3 and 4 are deleted. Ids above the maximum are not visited.
                for (int actuatorId = 0; actuatorId <= maxDeviceId; actuatorId++) {
                    int currentId = actuatorId;
                    if (System.Linq.Enumerable.All(devices, d => d.Id != currentId)) {
                        installation.DeleteBlob(JaldeMex.Omega.Services.ProjectManagement.UiState.BlobIdentifiers.GetActuatorsUiStateBlobId(currentId));
                    }
                }
            }
            // With no floor at all, no floor blob is touched. With floors 1 and 3, the loop
            // deletes the blobs for 0 and 2.
            if (System.Linq.Enumerable.Any(installation.GetAllDomains(), d => d.DomainType == Welsaria.Omega.Core.Model.DomainType.Floor)) {
                int maxFloorId = System.Linq.Enumerable.Max(System.Linq.Enumerable.Where(installation.GetAllDomains(), d => d.DomainType == Welsaria.Omega.Core.Model.DomainType.Floor), d => d.Id);
                for (int floorId = 0; floorId <= maxFloorId; floorId++) {
                    int currentId = floorId;
                    if (!System.Linq.Enumerable.Any(installation.GetAllDomains(), d => d.Id == currentId && d.DomainType == Welsaria.Omega.Core.Model.DomainType.Floor)) {
                        installation.DeleteBlob(JaldeMex.Omega.Services.ProjectManagement.UiState.BlobIdentifiers.GetFloorsUiStateBlobId(currentId));
                    }
                }
            }
            // These blobs are dropped on every clean save, whatever they contain.
            installation.DeleteBlob(JaldeMex.Omega.Services.ProjectManagement.UiState.BlobIdentifiers.GetValidationIdentifyDevBlobId());
            installation.DeleteBlob(JaldeMex.Omega.Services.ProjectManagement.UiState.BlobIdentifiers.GetValidationScanLineBlobId());
            installation.DeleteBlob(JaldeMex.Omega.Services.ProjectManagement.UiState.BlobIdentifiers.GetValidationScanBusBlobId());
            installation.DeleteBlob(JaldeMex.Omega.Services.ProjectManagement.UiState.BlobIdentifiers.GetValidationSelectedToolBlobId());
            installation.DeleteBlob(JaldeMex.Omega.Services.ProjectManagement.UiState.BlobIdentifiers.GetLinkFilterBlobId());
        }
        /// <summary>
        /// Lists the product ids of third-party Modbus devices, one entry per device, so repeats
        /// stay. Given metadata, it opens that project's database, reads it and closes it again.
        /// Without metadata it reads whatever database is open and leaves it open. Failures when
        /// opening give an empty list.
        /// </summary>
        public static System.Collections.Generic.List<string> GetProjectThirdPartyDevices(JaldeMex.Omega.Services.ProjectManagement.ProjectMetadata projectMd = null) {
            if (projectMd != null) {
                try {
                    OpenCoreDatabase(projectMd);
                } catch (EmptyProjectException) {
                    return new System.Collections.Generic.List<string>();
                } catch (InvalidProjectException) {
                    return new System.Collections.Generic.List<string>();
                }
            }
            Welsaria.Omega.Core.Model.Installation installation = Welsaria.Omega.Core.Design.InstallationDesigner.GetInstallation();
            System.Collections.Generic.List<string> productIds = new System.Collections.Generic.List<string>();
            // A failure while reading devices is logged, and an empty list is returned.
            try {
                productIds = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(installation.GetBusDevices(Welsaria.Omega.Core.Library.Products.BusType.Modbus), busDevice => busDevice.Product.IsThirdParty), busDevice => busDevice.Product.Id));
            } catch (System.Exception exception) {
                logger.Error("Error while getting devices from project " + projectMd?.Name + " : " + exception);
            }
            if (projectMd != null) {
                // CloseProject also closes all registered modal windows.
                CloseProject();
            }
            return productIds;
        }
        /// <summary>
        /// The current database is closed first, because each project's database is opened in turn;
        /// CurrentProject's database is reopened at the end. Ids from all non-test projects are
        /// concatenated without removing duplicates.
        /// </summary>
        public static System.Collections.Generic.List<string> GetProjectsThirdPartyDevices() {
            System.Collections.Generic.ICollection<ProjectMetadata> projects = GetAllProjects(false);
            System.Collections.Generic.List<string> productIds = new System.Collections.Generic.List<string>();
            CloseProject();
            foreach (ProjectMetadata project in projects) {
                productIds.AddRange(GetProjectThirdPartyDevices(project));
            }
            if (CurrentProject != null) {
                OpenCoreDatabase(CurrentProject.ProjectMetadata);
            }
            return productIds;
        }
        /// <summary>
        /// Same scan as GetProjectsThirdPartyDevices, but it stops at the first project containing
        /// productId. The current database is reopened either way.
        /// </summary>
        public static bool IsThirdPartyDeviceInProjects(string productId) {
            System.Collections.Generic.ICollection<ProjectMetadata> projects = GetAllProjects(false);
            bool found = false;
            CloseProject();
            foreach (ProjectMetadata project in projects) {
                if (GetProjectThirdPartyDevices(project).Contains(productId)) {
                    found = true;
                    break;
                }
            }
            if (CurrentProject != null) {
                OpenCoreDatabase(CurrentProject.ProjectMetadata);
            }
            return found;
        }
        private static void InitializeCatalogs(JaldeMex.Omega.AppPreferences.AppSettings.CountryCode catalogLocalization) {
            // The country catalog is initialized first, then the third-party catalog.
            JaldeMex.Omega.Services.AppSettings.CountryCatalog.Initialize(catalogLocalization, false);
            JaldeMex.Omega.Services.AppSettings.ThirdPartyCatalog.Initialize();
        }
        private static void ShowErrorDialog(string message, string title, JaldeMex.Omega.Common.Controls.DialogIcon icon) {
            // Shows an OK dialog owned by the application's main window.
            JaldeMex.Omega.Common.Controls.ModalDialogWindow.ShowModalDialog(System.Windows.Application.Current.MainWindow, message, true, title, JaldeMex.Omega.Common.Controls.DialogButtons.Ok, icon, "", "");
        }
        /// <summary>
        /// The tag lets CloseWindowsWithTag close a group. The Closed handler removes the window
        /// from the list however it gets closed.
        /// </summary>
        public static void AddWindow(JaldeMex.Omega.Common.Controls.ModalDialogWindow window, object tag) {
            window.Tag = tag;
            window.Closed += Modal_Closed;
            _windows.Add(window);
        }
        public static void CloseAllWindows() {
            // Iterates over a copy, because closing raises Closed, whose handler removes the
            // window from _windows.
            foreach (JaldeMex.Omega.Common.Controls.ModalDialogWindow window in System.Linq.Enumerable.ToList(_windows)) {
                window.Close();
            }
        }
        public static void CloseWindowsWithTag(object tag) {
            // Tag and tag are both typed object, so == compares references: a boxed value passed
            // again does not match, while the same instance does.
            foreach (JaldeMex.Omega.Common.Controls.ModalDialogWindow window in System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(_windows, m => m.Tag == tag))) {
                window.Close();
            }
        }
        private static void Modal_Closed(object sender, System.EventArgs e) {
            JaldeMex.Omega.Common.Controls.ModalDialogWindow window = sender as JaldeMex.Omega.Common.Controls.ModalDialogWindow;
            // Unsubscribing and removing keep the list to open windows, so the static list no
            // longer references a closed window.
            window.Closed -= Modal_Closed;
            _windows.Remove(window);
        }
    }
}
