/*
 * Keeps one user profile in memory and stores it as AES-encrypted JSON in UserProfile.json.
 * Initialize loads the file; if loading fails for any reason, it installs default Infos and saves
 * them. Each Commit writes the file and then raises UserChanged. A successful load also commits,
 * so loading rewrites the file and notifies listeners.
 */
using Newtonsoft.Json;
using NLog;
using JaldeMex.Omega.Configuration;
using JaldeMex.Omega.Modules.AESEncrypteDecrypte;
using JaldeMex.Omega.Services.AppSettings.UserSettings;
using System;
using System.IO;
using System.Reflection;

namespace JaldeMex.Omega.Services.AppSettings
{
	public class User
  #region =========================================================================  ATTRIBUTES  ==========================================================================================
  {
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();
    static private User instance = null;
    #endregion
    #region =========================================================================  CONSTRUCTORS  ==========================================================================================
    private User()
    {

    }
    static public User Instance
    {
      get
      {
        if (instance == null)
        {
          instance = new User();
          instance.Infos = new Infos();
        }
        return instance;
      }
    }
    #endregion
    #region =========================================================================  EVENTS  ==========================================================================================
    public EventHandler UserChanged;
		#endregion
		#region =========================================================================  METHODS  ==========================================================================================
	  public Infos Infos { get; set; }
		private static bool LoadFromFile()
		{
			try
			{
        string path = "UserProfile.json";
        // The working directory is tried first, then the folder of the executing assembly; saving
        // always writes to the working directory.
        if (!System.IO.File.Exists(path))
        {
 	        path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "UserProfile.json");
        }
        using (StreamReader sr = new StreamReader(path))
        {
				string fileText = sr.ReadToEnd();
				sr.Close();
				string key = ConfigSettings.GlobalAESKey;
				string decrptedText = AESEncrypteDecrypte.DecrypteStringWithPassword(fileText, key);
				// Json.NET creates Infos through its constructor, so members missing from the file
				// keep their default values.
				Instance.Infos = JsonConvert.DeserializeObject<Infos>(decrptedText);
				Instance.Commit();
				return true;
        }
			}
			catch (Exception e)
			{
				logger.Error(e, "Error while loading user settings from file. \n{0}", e); //NON-NLS
				return false;
			}
		}
		private static bool SaveToFile()
		{
			try
			{
				// Seconds since the Unix epoch in UTC, truncated to an int and updated on every
				// save.
				Instance.Infos.LastConnection = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds; //NON-NLS
				string jsonString = JsonConvert.SerializeObject(Instance.Infos);
				string key = ConfigSettings.GlobalAESKey;
				string crptedText = AESEncrypteDecrypte.EncrypteStringWithPassword(jsonString, key);
				StreamWriter sw = new StreamWriter("UserProfile.json", false);
				sw.WriteLine(crptedText);
				sw.Close();
				return true;
			}
			catch (Exception e)
			{
				logger.Error(e, "Error while saving user settings to file. \n{0}", e); //NON-NLS
				return false;
			}
		}
		public static void Initialize()
		{
			if (!LoadFromFile()) //NON-NLS
			{
				// Clear already saves through Commit and raises UserChanged; the SaveToFile after
				// it writes the same defaults once more.
				User.Clear();
				SaveToFile();
			}
		}
		public static void Clear()
		{
			Instance.Infos = new Infos();
			Instance.Commit();
		}
		/// <summary>
		/// SaveToFile's result is ignored, so UserChanged fires even when the save failed, and only
		/// a log entry records the failure.
		/// </summary>
		public void Commit()
		{
			SaveToFile();
			UserChanged?.Invoke(this, EventArgs.Empty);
		}
    #endregion
  }
}
