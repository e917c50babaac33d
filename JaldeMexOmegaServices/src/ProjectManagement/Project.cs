using System;
using JaldeMex.Omega.AppPreferences.AppSettings;

namespace JaldeMex.Omega.Services.ProjectManagement
{
    /// <summary>
    /// Settings of a project that new devices and group addresses follow.
    /// </summary>
    public class ProjectPreferences
    {
        /// <summary>
        /// Catalog code, the name of a CountryCode value ("FR").
        /// </summary>
        public string Catalog { get; set; } = CountryCode.International.ToString();
        public int Spares { get; set; }
        public GroupAddressSchemeEnum GroupAddressScheme { get; set; } = GroupAddressSchemeEnum.ThreeLevel;
        /// <summary>
        /// Older projects store the scheme's name here.
        /// </summary>
        public string SelectedGrpAddressScheme { get; set; }
    }

    /// <summary>
    /// What the project blob holds: the project's description, preferences and screen state.
    /// </summary>
    public class Project
    {
        public string ProjectName { get; set; } = string.Empty;
        public Guid Guid { get; set; } = Guid.NewGuid();
        public ProjectStatusEnum ProjectStatus { get; set; }
        public ProjectTypeEnum ProjectType { get; set; }
        public ProjectPreferences ProjectPreferences { get; set; } = new ProjectPreferences();
        public string CustomerName { get; set; } = string.Empty;
        public double Surface { get; set; }
        public int Floors { get; set; }
        public CountryEnum CustomerCountry { get; set; }
        /// <summary>
        /// Older projects store the customer country as an index.
        /// </summary>
        public int CustomerCountryIndex { get; set; }
        public string LastSaveProjectName { get; set; }
        public string ProjectApplicationVersion { get; set; }
        public string ProjectLastSaveTimeStamp { get; set; }
        public string ProjectLastSaveUnixTimeStamp { get; set; }
        public SidePanelEnum CurrentOpenSidePanel { get; set; }
        public bool CreateDeviceInZoneWarning { get; set; } = true;
        public bool CreateZoneFirstWarning { get; set; } = true;

        public Project()
        {
        }

        /// <summary>
        /// A copy with its own preferences and its own Guid, so the duplicate of a project is told
        /// apart from its source by Id.
        /// </summary>
        public Project(Project project)
        {
            ProjectName = project.ProjectName;
            ProjectStatus = project.ProjectStatus;
            ProjectType = project.ProjectType;
            ProjectPreferences = new ProjectPreferences
            {
                Catalog = project.ProjectPreferences.Catalog,
                Spares = project.ProjectPreferences.Spares,
                GroupAddressScheme = project.ProjectPreferences.GroupAddressScheme,
                SelectedGrpAddressScheme = project.ProjectPreferences.SelectedGrpAddressScheme
            };
            CustomerName = project.CustomerName;
            Surface = project.Surface;
            Floors = project.Floors;
            CustomerCountry = project.CustomerCountry;
            CustomerCountryIndex = project.CustomerCountryIndex;
            LastSaveProjectName = project.LastSaveProjectName;
            ProjectApplicationVersion = project.ProjectApplicationVersion;
            ProjectLastSaveTimeStamp = project.ProjectLastSaveTimeStamp;
            ProjectLastSaveUnixTimeStamp = project.ProjectLastSaveUnixTimeStamp;
            CurrentOpenSidePanel = project.CurrentOpenSidePanel;
            CreateDeviceInZoneWarning = project.CreateDeviceInZoneWarning;
            CreateZoneFirstWarning = project.CreateZoneFirstWarning;
        }
    }
}
