/*
 * Rebuilds the in-memory catalogs from disk. It clears the library manager, refills it with the
 * device and load catalogs from the configured folders, and then reloads the country catalog and
 * the third-party catalog.
 */
using Welsaria.Omega.Core.Library.Catalog;
using JaldeMex.Omega.AppPreferences;
using JaldeMex.Omega.Configuration;
using JaldeMex.Omega.Services.ProjectManagement;

namespace JaldeMex.Omega.Services.AppSettings
{
    public class CatalogHelper
    {
        public static void ReloadCatalog()
        {
            // With no open project the country falls back to FR.
            AppPreferences.AppSettings.CountryCode countryCode = ProjectManagerService.CurrentProject == null ? AppPreferences.AppSettings.CountryCode.FR : AppPreferences.AppSettings.Country.GetCountryByCode(ProjectManagerService.CurrentProject.Project.ProjectPreferences.Catalog).ToCode();

            LibraryManager.Clear();
            LibraryManager.LoadDirectory(ConfigSettings.DevicesCatalogFolderPath);
            LibraryManager.LoadGlobalLibraries(ConfigSettings.LoadsCatalogFolderPath);
            CountryCatalog.ReloadCatalogFromFile(countryCode);
            ThirdPartyCatalog.Initialize();
        }
    }
}
