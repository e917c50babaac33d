using System;

namespace JaldeMex.Omega.Services.ProjectManagement
{
    /// <summary>
    /// The project's database holds no project blob.
    /// </summary>
    public class EmptyProjectException : Exception
    {
        public ProjectMetadata ProjectMetadata { get; }

        public EmptyProjectException(string message, Exception innerException, ProjectMetadata projectMetadata) : base(message, innerException)
        {
            ProjectMetadata = projectMetadata;
        }
    }
}
