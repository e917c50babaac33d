/*
 * Collects diagnostic files into a zip and returns its path; the caller must delete that zip
 * afterwards. The files are the application log files, the ETS log if it exists, and project files
 * written in the last seven days. They are copied into a randomly named temp directory, which is
 * zipped next to itself as directory.zip. The finally block always deletes the directory, even
 * when a copy fails and the exception passes up to the caller.
 */
using JaldeMex.Omega.Configuration;
using System;
using System.IO;
using NLog;
using System.IO.Compression;

namespace JaldeMex.Omega.Services.AppSettings.PreferencesView
{

	public static class SaveLogHelper
	{
		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

		public static string ExportLogs()
		{
			_logger.Info("Log files export started.");
			string tempDirectory = null;
			try
			{
				tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
				_logger.Info("Temporary directory: " + tempDirectory);
				Directory.CreateDirectory(tempDirectory);
				// The pattern is the name without its extension plus "*", so "eConfigureLogs*"
				// also matches rotated log files.
				foreach (string logFile in System.IO.Directory.EnumerateFiles(Path.Combine(ConfigSettings.UserDataFolder, "Logs"), Path.GetFileNameWithoutExtension("eConfigureLogs.txt") + "*"))
				{
					System.IO.File.Copy(logFile, Path.Combine(tempDirectory, Path.GetFileName(logFile)));
				}
				string etsLogFilePath = Path.Combine(ConfigSettings.ETSFolder, "log", ConfigSettings.ETSLogFileName);
				if (!File.Exists(etsLogFilePath))
				{
					_logger.Warn("ETS log file " + etsLogFilePath + " has not been created yet.");
				}
				else
				{
					System.IO.File.Copy(etsLogFilePath, Path.Combine(tempDirectory, ConfigSettings.ETSLogFileName));
				}
				CreateProjectFolder(tempDirectory);
				string zipFilePath = tempDirectory + ".zip";
				ZipFile.CreateFromDirectory(tempDirectory, zipFilePath);
				return zipFilePath;
			}
			finally
			{
				if(tempDirectory != null)
				{
					// Runs after the zip is created on success, so only the zip file remains.
					Directory.Delete(tempDirectory, true);
				}
				_logger.Info("Log files export finished.");
			}
		}

		public static void CreateProjectFolder(string tempDirectory)
		{
			string projectFolder = ConfigSettings.OmegaProjectFolderPath;
			foreach (string projectFile in Directory.EnumerateFiles(projectFolder))
			{
				string projectFilePath = Path.Combine(projectFolder, projectFile);
				var lastFileModificationDateTime = File.GetLastWriteTime(projectFilePath);
				var today = DateTime.Today;
				// The cutoff is midnight seven days before today. On the 10th, a file last written
				// at any time on the 3rd or later is included.
				var sevenDaysBefore = today.AddDays(-7);
				if (lastFileModificationDateTime >= sevenDaysBefore)
				{
					File.Copy(projectFilePath, Path.Combine(tempDirectory, Path.GetFileName(projectFilePath)));
				}
			}
		}
	}
}
