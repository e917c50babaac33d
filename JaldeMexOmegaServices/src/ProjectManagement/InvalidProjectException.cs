using System;

namespace JaldeMex.Omega.Services.ProjectManagement
{
    /// <summary>
    /// The project's database or its project blob can't be read.
    /// </summary>
    public class InvalidProjectException : Exception
    {
        public ProjectMetadata ProjectMetadata { get; }

        public InvalidProjectException(string message, Exception innerException, ProjectMetadata projectMetadata) : base(message, innerException)
        {
            ProjectMetadata = projectMetadata;
        }
    }
}
