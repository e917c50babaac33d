using System;

namespace JaldeMex.Omega.Services.ProjectManagement
{
    /// <summary>
    /// Carries the project that became the current one.
    /// </summary>
    public class ProjectEventArgs : EventArgs
    {
        public OmegaProject CurrentProject { get; }

        public ProjectEventArgs(OmegaProject currentProject)
        {
            CurrentProject = currentProject;
        }
    }
}
