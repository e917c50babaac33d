using Welsaria.Omega.Core.Configuration.Ets.Launcher;

namespace Welsaria.Omega.Core.Configuration.Ets
{
    public static class EtsServiceFactory
    {
        /// <summary>
        /// The ETS project the services work on.
        /// </summary>
        public static string ProjectName { get; private set; }

        /// <summary>
        /// Selects the project the running ETS was started with.
        /// </summary>
        public static void SetEtsProject()
        {
            var launcher = EtsLauncher.Current;
            if (launcher == null || !launcher.IsRunning || string.IsNullOrEmpty(launcher.ProjectName))
            {
                throw new InvalidProjectException("ETS is not running with a project");
            }
            ProjectName = launcher.ProjectName;
        }
    }
}
