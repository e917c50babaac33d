using System;
using System.IO;
using JaldeMex.Omega.Configuration;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Model;
using Xunit;

// Tests share process-wide state (the open installation, the library, the simulated bus file),
// so none runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JaldeMexOmega.Tests
{
	/// <summary>
	/// Tests that open a project file or load the product library share process-wide state (the
	/// current installation, the library), so they run one at a time.
	/// </summary>
	[CollectionDefinition(Name)]
	public class OpenProject : IDisposable
	{
		public const string Name = "Open project and library";

		private readonly string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".opf");

		/// <summary>
		/// Opens a new project file made from the template the program ships.
		/// </summary>
		public OpenProject()
		{
			File.Copy(Path.Combine(AppContext.BaseDirectory, "Database", "template.odb"), path);
			DatabaseFactory.OpenCurrentDatabase(path);
		}

		public Installation Installation => DatabaseFactory.CurrentInstallation;

		/// <summary>
		/// Loads the device catalog and the loads the program ships, as the program starts.
		/// </summary>
		public static void LoadShippedCatalog()
		{
			LibraryManager.Clear();
			LibraryManager.LoadDirectory(ConfigSettings.DevicesCatalogFolderPath);
			LibraryManager.LoadGlobalLibraries(ConfigSettings.LoadsCatalogFolderPath);
		}

		/// <summary>
		/// Closes the project file and opens it again, as a later session would.
		/// </summary>
		public void Reopen()
		{
			DatabaseFactory.CloseCurrentDatabase();
			DatabaseFactory.OpenCurrentDatabase(path);
		}

		public void Dispose()
		{
			DatabaseFactory.CloseCurrentDatabase();
			File.Delete(path);
		}
	}
}
