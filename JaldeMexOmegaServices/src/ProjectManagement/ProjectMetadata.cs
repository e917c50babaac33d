/*
 * Describes one project file for listing and display, and can be saved and loaded as JSON with
 * Json.NET. Three constructors fill it from different sources: the file on disk alone, a loaded
 * project model, or an earlier metadata backup. Each one records the path and picks a thumbnail
 * image for it. Dates come from the file system, a sibling metadata file or the backup, with
 * fallbacks when these are missing.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace JaldeMex.Omega.Services.ProjectManagement
{
    // A bare AppSettings would bind to this part's own JaldeMex.Omega.Services.AppSettings.
    using AppSettings = JaldeMex.Omega.AppPreferences.AppSettings;

    /// <summary>
    /// Properties marked [JsonProperty] with private setters can still be filled by Json.NET,
    /// because the attribute lets it use non-public setters.
    /// </summary>
    public sealed class ProjectMetadata
    {
        /// <summary>
        /// path of project file
        /// </summary>
        [JsonIgnore]
        public string Path { get; private set; }

        /// <summary>
        /// Name of the project that is normally equal to the file name
        /// </summary>
        [JsonProperty]
        public string Name { get; private set; }

        /// <summary>
        /// Unique identifier of project
        /// </summary>
        [JsonProperty]
        public Guid Id { get; private set; }

        /// <summary>
        /// Current status of project
        /// </summary>
        [JsonProperty]
        public ProjectStatusEnum Status { get; private set; }

        /// <summary>
        /// Catalog of declared standards
        /// </summary>
        [JsonProperty]
        public string CatalogCountry { get; private set; }

        /// <summary>
        /// time that project has created
        /// </summary>
        [JsonProperty]
        public DateTime CreationDate { get; private set; }

        /// <summary>
        /// time that project has modified for last time
        /// </summary>
        [JsonProperty]
        public DateTime LastWriteDate { get; private set; }

        /// <summary>
        /// Written out as text such as "05/03/2021"; having no setter, it is not read back when
        /// loading.
        /// </summary>
        [JsonProperty]
        public string DisplayCreationDate => CreationDate.ToString(@"dd/MM/yyyy");

        [JsonProperty]
        public string DisplayLastWriteDate => LastWriteDate.ToString(@"dd/MM/yyyy");

        [JsonProperty]
        public string Customer { get; private set; }

        [JsonProperty]
        public double Surface { get; private set; }

        [JsonProperty]
        public int NumberOfFloors { get; private set; }

        /// <summary>
        /// Runtime-only flags and the image path are marked [JsonIgnore], so every load starts them
        /// at their defaults.
        /// </summary>
        [JsonIgnore]
        public bool IsProjectOpened { get; set; }

        [JsonIgnore]
        public string ProjectImageSource { get; private set; }

        [JsonProperty]
        public bool IsProjectCorrupted { get; set; }

        [JsonProperty]
        public bool IsTestOnlyProject { get; set; }
        
        [JsonProperty]
        public bool IsCreatedByExpert { get; set; }

        /// <summary>
        /// Used by Json.NET when loading, so it leaves every property at its default until the JSON
        /// values are applied.
        /// </summary>
        [JsonConstructor]
        public ProjectMetadata()
        {
        }

        [JsonIgnore]
        public bool IsNewProject { get; set; }

        // this constructor use when existing project is going to open
        public ProjectMetadata(string path)
        {
            // Only the path and the file system supply values here; Id, Status, Customer and the
            // other project fields keep their defaults.
            Path = path;
            Name = System.IO.Path.GetFileNameWithoutExtension(path);
            CreationDate = File.GetCreationTime(path);
            LastWriteDate = File.GetLastWriteTime(path);
            GetThumbnailForProject(path);
        }

        // this constructor use when new project is created
        public ProjectMetadata(Project project, string path, bool isNew)
        {
            Path = path;
            Name = project.ProjectName;
            Id = project.Guid;
            Status = project.ProjectStatus;
            // The catalog code comes from the project preferences, and the null-conditional means
            // a project without preferences passes null to the country lookup.
            var country = AppSettings.Country.GetCountryByCode(project.ProjectPreferences?.Catalog);
            CatalogCountry = country.ToEnum().ToString();
            CreationDate = GetCreationDate(path);
            // A newly created project may not be saved yet, so a missing file leaves the default
            // date instead of asking the file system.
            LastWriteDate = File.Exists(path) ? File.GetLastWriteTime(path) : default(DateTime);
            IsNewProject = isNew;
            Customer = project.CustomerName;
            Surface = project.Surface;
            NumberOfFloors = project.Floors;
            GetThumbnailForProject(path);
        }
        /// <summary>
        /// Looks for a metadata file next to the project with the "omd" extension, e.g.
        /// "C:\Projects\House.prj" becomes "C:\Projects\House.omd"; if it exists, its stored
        /// creation date is kept, otherwise the current time is used.
        /// </summary>
        private static DateTime GetCreationDate(string projectPath)
        {
            var result = DateTime.Now;
            string oldJsonPath = System.IO.Path.ChangeExtension(projectPath, "omd");
            if (!File.Exists(oldJsonPath))
            {
                return result;
            }
            var metadata = JsonConvert.DeserializeObject<ProjectMetadata>(File.ReadAllText(oldJsonPath));
            return metadata.CreationDate;
        }
        /// <summary>
        /// Prefers a picture with the project's name and a "jpg" extension in the same folder;
        /// otherwise points at a placeholder image under Resources next to the running assembly.
        /// </summary>
        private void GetThumbnailForProject(string path)
        {
            string jpgPathFile = System.IO.Path.ChangeExtension(path, "jpg");
            if (File.Exists(jpgPathFile))
            {
                ProjectImageSource = jpgPathFile;
            }
            else
            {
                string executingPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string relativePath = @"\Resources\unvailablePicture.jpg";
                ProjectImageSource = executingPath + relativePath;                
            }
        }
        /// <summary>
        /// Recreate project metadata from last backup
        /// </summary>
        /// <param name="projectMetadata"></param>
        /// <param name="path"></param>
        public ProjectMetadata(ProjectMetadata projectMetadata, string path)
        {
            this.Path = path;
            this.Name = projectMetadata.Name;
            this.Id = projectMetadata.Id;
            this.Status = projectMetadata.Status;
            // A default date in the backup means it was never recorded, so the file's last write
            // time is used in its place for both dates.
            this.CreationDate = projectMetadata.CreationDate == default(DateTime) ? File.GetLastWriteTime(path) : projectMetadata.CreationDate;
            this.LastWriteDate = projectMetadata.LastWriteDate == default(DateTime) ? File.GetLastWriteTime(path) : projectMetadata.LastWriteDate;
            CatalogCountry = projectMetadata.CatalogCountry;
            Customer = projectMetadata.Customer;
            Surface = projectMetadata.Surface;
            NumberOfFloors = projectMetadata.NumberOfFloors;
            IsProjectCorrupted = projectMetadata.IsProjectCorrupted;
            IsTestOnlyProject = projectMetadata.IsTestOnlyProject;
            IsCreatedByExpert = projectMetadata.IsCreatedByExpert;
            GetThumbnailForProject(path);
        }
    }
}
