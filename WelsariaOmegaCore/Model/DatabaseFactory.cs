using System.IO;
using Newtonsoft.Json;
using NLog;

namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// Opens and closes the project file: a JSON file holding the installation and its blobs.
	/// One file is open at a time; what changes is written back by Installation.Save (saving a
	/// blob, modifying a domain or device), not by closing.
	/// </summary>
	public static class DatabaseFactory
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.Auto,
			PreserveReferencesHandling = PreserveReferencesHandling.Objects,
			Formatting = Formatting.None
		};

		/// <summary>
		/// The installation of the open file; null when none is open.
		/// </summary>
		public static Installation CurrentInstallation { get; private set; }

		public static void OpenCurrentDatabase(string path)
		{
			CloseCurrentDatabase();
			var installation = JsonConvert.DeserializeObject<Installation>(File.ReadAllText(path), Settings);
			if (installation == null)
			{
				throw new InvalidDataException("The project file " + path + " holds no installation.");
			}
			installation.Path = path;
			CurrentInstallation = installation;
			logger.Info("Database opened: " + path);
		}

		public static void CloseCurrentDatabase()
		{
			if (CurrentInstallation != null)
			{
				logger.Info("Database closed: " + CurrentInstallation.Path);
			}
			CurrentInstallation = null;
		}

		internal static void Save(Installation installation)
		{
			if (installation.Path == null)
			{
				return;
			}
			File.WriteAllText(installation.Path, JsonConvert.SerializeObject(installation, Settings));
		}
	}
}
