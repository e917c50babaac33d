using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.Services.ProjectManagement
{
    /// <summary>
    /// An open project: its metadata (.omd), its description (the project blob), the installation
    /// of its database (.opf) and the database's path.
    /// </summary>
    public class OmegaProject
    {
        public ProjectMetadata ProjectMetadata { get; set; }
        public Project Project { get; set; }
        public Installation Installation { get; set; }
        public string ProjectPath { get; set; }

        public OmegaProject(ProjectMetadata projectMetadata, Project project, Installation installation, string projectPath)
        {
            ProjectMetadata = projectMetadata;
            Project = project;
            Installation = installation;
            ProjectPath = projectPath;
        }
    }
}
