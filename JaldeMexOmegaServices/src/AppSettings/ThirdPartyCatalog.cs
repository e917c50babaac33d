using JaldeMex.Omega.Configuration;
using NLog;
using Welsaria.Omega.Core.Library.Catalog;
using System;
using System.IO;
using System.Linq;

namespace JaldeMex.Omega.Services.AppSettings
{
	/// <summary>
	/// Loads user-supplied device packages (.zip) into LibraryManager.
	/// </summary>
	public class ThirdPartyCatalog
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Released packages load before drafts, and drafts load only in advanced mode. Errors are
		/// logged and never thrown to the caller.
		/// </summary>
		public static void Initialize()
		{
			try
			{
				// Load user defined devices
				LoadCatalog(ConfigSettings.ThirdPartyDevicesFolderPath);

				if (ConfigSettings.ApplicationMode == ApplicationMode.AdvancedUser)
				{
					// If user is in Advanced mode, load draft user defined devices
					LoadCatalog(ConfigSettings.ThirdPartyDevicesDraftFolderPath);
				}
			}
			catch (Exception e)
			{
				logger.Error(e, "Error while initializing user defined devices catalog. \n{0}", e);
			}
		}

		private static void LoadCatalog(string catalogFolderPath)
		{
			// A missing folder is skipped without logging.
			if (Directory.Exists(catalogFolderPath))
			{
				string[] files = Directory.GetFiles(catalogFolderPath, "*.zip");
				logger.Info("User defined devices: {0} file(s) found", files.Length);
				foreach (var file in files)
				{
					logger.Info("User defined devices: load file {0}", file);
					// Each file has its own try block, so one bad package does not stop the rest
					// from loading.
					try
					{
						LibraryManager.LoadFile(file);
					}
					catch (Exception e)
					{
						logger.Error(e, "Error while loading user defined device {0}. \n{1}", file, e);
					}
				}
			}
		}

		public static bool DeleteThirdPartyDevice(string deviceId)
		{
			string thirdPartyDevicesFolderPath = ConfigSettings.ThirdPartyDevicesFolderPath;
			
			if (!Directory.Exists(thirdPartyDevicesFolderPath))
				return false;
			
			string[] files = Directory.GetFiles(thirdPartyDevicesFolderPath, "*.zip");
			foreach (var file in files)
			{
				// Matching is by substring of the file name. An empty id matches the first file,
				// and a null id throws. If a delete fails, the next matching file is tried, and
				// the method stops after the first successful delete.
				if (Path.GetFileName(file).Contains(deviceId))
				{
					try
					{
						File.Delete(file);
						return true;
					}
					catch (Exception ex)
					{
						logger.Error(ex, "Error while deleting user defined device " + file);
					}
				}
			}
			
			return false;
		}

		public static string GetThirdPartyDeviceZipFile(string deviceId)
		{
			string thirdPartyDevicesFolderPath = ConfigSettings.ThirdPartyDevicesFolderPath;
			
			if (!Directory.Exists(thirdPartyDevicesFolderPath))
				return null;
			
			string[] files = Directory.GetFiles(thirdPartyDevicesFolderPath, "*.zip");
			// Same substring rule as the delete above. Returns null when the folder is missing or
			// nothing matches.
			return files.FirstOrDefault(zipFile => Path.GetFileName(zipFile).Contains(deviceId));
		}

		public static void DeleteDrafts()
		{
			string thirdPartyDevicesDraftFolderPath = ConfigSettings.ThirdPartyDevicesDraftFolderPath;
			
			if (Directory.Exists(thirdPartyDevicesDraftFolderPath))
			{
				// Recursive, so subfolders of the draft folder are removed too.
				Directory.Delete(thirdPartyDevicesDraftFolderPath, true);
			}
		}
	}
}
