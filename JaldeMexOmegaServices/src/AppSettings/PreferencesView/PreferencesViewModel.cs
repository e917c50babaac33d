/*
 * Presents the user's stored preferences for editing and writes changes back straight away. The
 * constructor copies the values from Preferences.Instance.Infos into bindable properties and then
 * keeps that object as PreferencesVM. After that, every PropertyChanged raised by this view model
 * runs a single handler. The handler compares each edited value with PreferencesVM, copies over
 * any that differ and calls Save once if anything changed. Commands step the spare count, restore
 * defaults based on the installed UI culture, and export a zip of logs through SaveLogHelper.
 */
using NLog;
using JaldeMex.Omega.AppPreferences.AppSettings;
using JaldeMex.Omega.AppPreferences.AppSettings.PreferencesSettings;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Configuration;
using JaldeMex.Omega.Services.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace JaldeMex.Omega.Services.AppSettings.PreferencesView
{
	public class PreferencesViewModel : NotifyPropertyChangedBase
	{
		#region Properties
		public ICommand DefaultPreviousPreferences
		{
			get
			{
				return this.defaultPreviousPreferences ?? (this.defaultPreviousPreferences = new DelegateCommand(this.DefaultPreviousPreferencesExecute));
			}
		}

		public ICommand ExportLogs
		{
			get
			{
				return exportLogs ?? (exportLogs = new DelegateCommand(this.ExportLogsExecute));
			}
		}


		private PreferencesUser preferences = null;
		public PreferencesUser PreferencesVM
		{
			get
			{
				return preferences;
			}
			set
			{
				preferences = value;
				OnPropertyChanged(nameof(PreferencesVM));
			}
		}

		private int spares = 0;
		public int Spares
		{
			get { return spares; }
			set
			{
				spares = value;
				OnPropertyChanged(nameof(Spares));
			}
		}

		/// <summary>
		/// Each read calls GetLanguages again, so a binding gets a new list every time it reads
		/// this property.
		/// </summary>
		public List<Language> Languages => Language.GetLanguages();

		private Language selectedLanguage = null;
		public Language SelectedLanguage
		{
			get { return selectedLanguage; }
			set
			{
				selectedLanguage = value;
				OnPropertyChanged("SelectedLanguage");
			}
		}

		public List<Country> Catalogs => Country.GetCatalogCountries();

		private Country selectedCatalog = null;
		public Country SelectedCatalog
		{
			get { return selectedCatalog; }
			set
			{
				selectedCatalog = value;
				OnPropertyChanged("SelectedCatalog");
			}
		}

		public List<GroupAddressScheme> GroupAddressSchemes => GroupAddressScheme.GetGroupAddressSchemes();

		private GroupAddressScheme selectedGrpAddressScheme;
		public GroupAddressScheme SelectedGrpAddressScheme
		{
			get { return selectedGrpAddressScheme; }
			set
			{
				selectedGrpAddressScheme = value;
				OnPropertyChanged("SelectedGrpAddressScheme");
			}
		}

		private bool advancedParametersEnabled;
		public bool AdvancedParametersEnabled
		{
			get { return advancedParametersEnabled; }
			set
			{
				advancedParametersEnabled = value;
				OnPropertyChanged("AdvancedParametersEnabled");
			}
		}

		private string companyName;
		public string CompanyName
		{
			get { return companyName; }
			set
			{
				companyName = value;
				OnPropertyChanged("CompanyName");
			}
		}


		/// <summary>
		/// Each command field is created on first read of its property and then reused.
		/// </summary>
		private ICommand upSpares;

		public ICommand UpSpares => upSpares ?? (upSpares = new DelegateCommand(this.UpSparesExecute));


		private ICommand downSpares;
		public ICommand DownSpares => downSpares ?? (downSpares = new DelegateCommand(this.DownSparesExecute));

		private ICommand defaultPreviousPreferences;

		private ICommand exportLogs;




		/// <summary>
		/// Always returns Visible and has no setter, so bindings to it never change.
		/// </summary>
		public Visibility StandaloneVisibility
		{
			get { return Visibility.Visible; }
		}

		#endregion

		#region Constructor
		public PreferencesViewModel()
		{
			PreferencesUser preferencesUser = Preferences.Instance.Infos;
			Spares = preferencesUser.Spares;
			// An empty or null stored string means the scheme is taken from the enum field. The
			// change handler clears the string whenever the enum changes, so later loads follow
			// the enum.
			SelectedGrpAddressScheme = string.IsNullOrEmpty(preferencesUser.SelectedGrpAddressScheme) ? (GroupAddressScheme.GetGroupAddressSchemeFromEnum(preferencesUser.GroupAddressScheme)) : (GroupAddressScheme.GetGroupAddressSchemeFromEnum(preferencesUser.SelectedGrpAddressScheme));
			SelectedLanguage = Language.GetLanguageFromCulture(preferencesUser.Language);
			CompanyName = preferencesUser.CompanyName;
			SelectedCatalog = Country.GetCountryByCode(preferencesUser.Catalog);
			// The integrator version forces advanced parameters on, whatever the user stored.
			AdvancedParametersEnabled = ConfigSettings.IsIntegratorVersion || preferencesUser.AdvancedParametersEnabled;
			// The handler reads PreferencesVM, so it is attached only after the earlier setters
			// have run. At that point PreferencesVM is still null. Assigning PreferencesVM on the
			// next line raises PropertyChanged and runs the handler once. That can write back a
			// forced value, such as AdvancedParametersEnabled, and save it.
			this.PropertyChanged += PreferencesViewModel_PropertyChanged;
			PreferencesVM = preferencesUser;
		}
		#endregion

		#region events

		/// <summary>
		/// Runs for any property name, because it does not look at e.PropertyName. Each setter call
		/// therefore re-checks every field, and one Save covers all the differences found in that
		/// pass.
		/// </summary>
		private void PreferencesViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			bool isModified = false;
			// The culture string from SelectedLanguage is what gets compared and stored. A change
			// switches the current thread's cultures, tells the user with a modal dialog, and only
			// then records the new value.
			if (PreferencesVM.Language != SelectedLanguage.ToCulture())
			{
				SetApplicationLanguage(SelectedLanguage.ToCulture());
				ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources_Preferences.MsgLanguagesChanged, true, Resources_Preferences.TitleLanguagesChanged, DialogButtons.OK, DialogIcon.Information, "", "");
				PreferencesVM.Language = SelectedLanguage.ToCulture();
				isModified = true;
			}
			if (PreferencesVM.Catalog != SelectedCatalog.ToCode().ToString())
			{
				PreferencesVM.Catalog = SelectedCatalog.ToCode().ToString();
				isModified = true;
			}
			if (PreferencesVM.Spares != Spares)
			{
				PreferencesVM.Spares = Spares;
				isModified = true;
			}

			if (PreferencesVM.GroupAddressScheme != SelectedGrpAddressScheme.ToEnum())
			{
				PreferencesVM.GroupAddressScheme = SelectedGrpAddressScheme.ToEnum();
				// Clearing the string makes the enum the only source for the scheme on the next
				// constructor load.
				PreferencesVM.SelectedGrpAddressScheme = null;
				isModified = true;
			}

			if (PreferencesVM.CompanyName != CompanyName)
			{
				PreferencesVM.CompanyName = CompanyName;
				isModified = true;
			}

			if (PreferencesVM.AdvancedParametersEnabled != AdvancedParametersEnabled)
			{
				// Copies the backing field, which holds the same value as the property just
				// compared.
				PreferencesVM.AdvancedParametersEnabled = advancedParametersEnabled;
				isModified = true;
			}

			if (isModified)
				Preferences.Instance.Save();

		}

		private void SetApplicationLanguage(string lang)
		{
			// Only the calling thread's cultures change; other threads keep theirs.
			Thread.CurrentThread.CurrentCulture = new CultureInfo(lang);
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang);
		}

		#endregion

		#region private methods

		private void UpSparesExecute()
		{
			// The limit is checked before adding 5. Starting from a multiple of 5, the value stays
			// between 0 and 95: 90 steps up to 95, and 95 does not step.
			if (this.Spares < 95) this.Spares += 5;
		}

		private void DownSparesExecute()
		{
			// For example, 5 steps down to 0, and 0 stays at 0.
			if (this.Spares > 0) this.Spares -= 5;
		}

		/// <summary>
		/// Each assignment runs the change handler, so a reset can save several times, once for
		/// each property that differs.
		/// </summary>
		private void DefaultPreviousPreferencesExecute()
		{
			Spares = 0;
			// Language and catalog both come from the operating system's installed UI culture, not
			// from the thread's current culture.
			SelectedLanguage = Language.GetLanguageFromCulture(System.Globalization.CultureInfo.InstalledUICulture.ToString());
			SelectedCatalog = Country.GetCountryFromCulture(System.Globalization.CultureInfo.InstalledUICulture.ToString());
			CompanyName = Resources_Preferences.txtDefaultCompanyName;
			SelectedGrpAddressScheme = GroupAddressScheme.Incremental;
			AdvancedParametersEnabled = ConfigSettings.IsIntegratorVersion;
		}

		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// SaveLogHelper builds a temporary zip. The user picks where a copy goes, and the finally
		/// block deletes the temporary zip whether the user saved, cancelled or an error occurred.
		/// </summary>
		private void ExportLogsExecute()
		{
			string zipFilePath = null;
			try
			{
				using (new WaitCursor())
				{
					zipFilePath = SaveLogHelper.ExportLogs();
					// Uses invariant formatting, so the default name looks like
					// ExportLogs_05_03_2024.zip whatever the culture.
					string defaultFileName = "ExportLogs" + DateTime.Today.ToString("_dd_MM_yyyy", System.Globalization.CultureInfo.InvariantCulture) + ".zip";
					Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
					{
						FileName = defaultFileName,
						AddExtension = true,
						CheckFileExists = false,
						Filter = "Zip file|*.zip",
						Title = Resources.Resources_Preferences.titleExportLogs,
						DefaultExt = ".zip"
					};

					bool? userClickedSave = saveFileDialog.ShowDialog();

					// GetValueOrDefault turns a null result into false, so only an explicit Save
					// copies the file.
					if (userClickedSave.GetValueOrDefault() == true)
					{
						// Passing true lets the copy overwrite a file the user chose to replace in
						// the dialog.
						System.IO.File.Copy(zipFilePath, saveFileDialog.FileName, true);
						_logger.Info($"Log files were successfully exported to: {saveFileDialog.FileName}");
					}
				}

			}
			catch (Exception e)
			{
				// Any failure, including one while building the zip, is logged and shown in an
				// error dialog instead of being rethrown.
				_logger.Error(e, "Error while exporting log files: {0}", e);
				string message = Resources.Resources_Preferences.msgErrorExportLogs;
				ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, (message), true, Resources.Resources_ProjectManagement.errorModalTitle, DialogButtons.OK, DialogIcon.Error, "", "");
			}
			finally
			{
				if (zipFilePath != null && System.IO.File.Exists(zipFilePath))
				{
					// A failed delete is only logged, so cleanup never hides the outcome of the
					// export.
					try
					{
						System.IO.File.Delete(zipFilePath);
					}
					catch (Exception e)
					{
						_logger.Error(e, "Unable to detele temporarty zip file: " + zipFilePath, e);
					}
				}
			}
		}
		#endregion
	}
}
