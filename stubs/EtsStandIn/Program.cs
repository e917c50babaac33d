// Stands in for ETS, the KNX engineering tool: started by the core's EtsLauncher, it imports and
// opens the project named on its command line, reads the bus interface from the user settings the
// launcher wrote, says "ready", then obeys "exit" on its standard input ("show" and "hide" change
// nothing: it has no window). It stays up until told to exit or killed. Where the import or the
// bus interface fails, it says why and exits with 1 without "ready", so the launch fails as with ETS.
using System;
using System.IO;
using System.Text.Json;
using System.Threading;

namespace EtsStandIn
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string importProject = null;
			string project = null;
			foreach (string arg in args)
			{
				if (arg.StartsWith("/importproject=", StringComparison.OrdinalIgnoreCase))
				{
					importProject = arg.Substring("/importproject=".Length).Trim('"');
				}
				else if (arg.StartsWith("/project=", StringComparison.OrdinalIgnoreCase))
				{
					project = arg.Substring("/project=".Length).Trim('"');
				}
			}
			Console.WriteLine("started: " + string.Join(" ", args));

			// The project store the launcher deletes projects from: one folder per project name.
			if (importProject != null && project != null)
			{
				try
				{
					string store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "KNX", "ETS5", "ProjectStore", project);
					Directory.CreateDirectory(store);
					File.Copy(importProject, Path.Combine(store, Path.GetFileName(importProject)), true);
					Console.WriteLine("imported project " + project + " from " + importProject);
				}
				catch (Exception e)
				{
					Console.WriteLine("project import failed: " + e.Message);
					return 1;
				}
			}

			string userSettings = Environment.GetEnvironmentVariable("ETS_USER_SETTINGS");
			string busInterfaceFile = userSettings == null ? null : Path.Combine(userSettings, "BusInterface.json");
			if (busInterfaceFile != null && File.Exists(busInterfaceFile))
			{
				using (var settings = JsonDocument.Parse(File.ReadAllText(busInterfaceFile)))
				{
					Console.WriteLine("bus interface: " + settings.RootElement.GetRawText().Replace(Environment.NewLine, " "));
				}
			}
			else
			{
				Console.WriteLine("no bus interface in the user settings");
				return 1;
			}

			Console.WriteLine("project open: " + (project ?? "(none)"));
			Console.WriteLine("ready");

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				if (line.Trim() == "exit")
				{
					Console.WriteLine("exiting");
					return 0;
				}
			}

			// Nothing more can be asked on standard input: stay up until killed.
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
