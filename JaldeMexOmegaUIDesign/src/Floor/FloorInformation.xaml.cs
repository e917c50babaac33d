/*
 * A dialog for creating or editing a floor: the control builds a view model from the other floor
 * names, the floor being edited (or none for a new floor) and the project path, binds it as
 * DataContext, and moves focus to the name box. The view model loads a default plan image and
 * keeps name, description, plan bytes and a preview. Its commands replace the plan with an
 * imported image or PDF, or with a blank white one, and also write a small JPEG beside the project
 * file unless that file is locked. IDataErrorInfo checks fill a shared messages dictionary keyed
 * by field. Ok and Cancel set ButtonResult and then call CloseModal, which the host must assign
 * first.
 */
using JaldeMex.Omega.UI.Design.Domains;
using JaldeMex.Omega.UI.Design.Resources;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using JaldeMex.Omega.Common.Controls;
using System.Linq;
using System.Windows.Input;
using System;
using NLog;
using System.Drawing.Imaging;
using System.IO;
using JaldeMex.Omega.Common.Toolkit;
using System.Drawing;
using System.Windows.Media.Imaging;
using JaldeMex.Omega.Modules.Import;
using System.Windows.Threading;
using Image = System.Drawing.Image;
using Size = System.Drawing.Size;

namespace JaldeMex.Omega.UI.Design.Floor
{
	public partial class FloorInformation : UserControl
	{
		private FloorInformationViewModel viewModel;

		public FloorInformationViewModel ViewModel
		{
			get { return viewModel; }
			set { viewModel = value; }
		}

		public FloorInformation(string currentProjectPath, IEnumerable<string> floorNames, FloorViewModel item = null)
		{
			InitializeComponent();

            #region ViewModel
            ViewModel = new FloorInformationViewModel(floorNames, item, currentProjectPath);
			this.DataContext = ViewModel;
            #endregion

            //Set focus on textbox
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                // Queued at Input priority, so focus is requested after the constructor returns
                // rather than during construction.
                NameTextBox.Focus();
                Keyboard.Focus(NameTextBox);
            }));

			this.Unloaded += FloorInformation_Unloaded;
		}

		/// <summary>
		/// The constructor is the only place a view model is created, so after unloading this
		/// instance no longer has one.
		/// </summary>
		private void FloorInformation_Unloaded(object sender, RoutedEventArgs e)
		{
			ViewModel = null;
			this.DataContext = null;
		}
	}

	public class FloorInformationViewModel : NotifyPropertyChangedBase, System.ComponentModel.IDataErrorInfo
	{
		private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Names checked for duplicates by the Name validation; when null, that check is skipped.
		/// </summary>
		private readonly IEnumerable<string> floorNames;

		private string name;
		private string description;
		private byte[] plan;

		private BitmapImage planPreview;
        private Size floorSize = new Size(0, 0);
        /// <summary>
        /// Bytes of defaultFloorPlan.jpg, or null when that file exists in neither searched
        /// location.
        /// </summary>
        private readonly byte[] defaultPlan;
		/// <summary>
		/// Empty for a new floor. A name equal to it after trimming is never reported as a
		/// duplicate, so an edited floor may keep its own name.
		/// </summary>
		private readonly string editedFloorName;
		private readonly string currentProjectPath;

        /// <summary>
        /// Maps a field name ("Name" or "PlanPreview") to its current error text. It holds at most
        /// one entry per field.
        /// </summary>
        private readonly Dictionary<string, string> messages = new Dictionary<string, string>();

        public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
				OnPropertyChanged("Name");
			}
		}
		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
				OnPropertyChanged("Description");
			}
		}
		public byte[] Plan
		{
			get
			{
				return plan;
			}
			set
			{
				plan = value;
				OnPropertyChanged("Plan");
			}
		}

		/// <summary>
		/// Minimale size of floor in image
		/// </summary>
		public System.Drawing.Size MinimalFloorSize
		{
			get; internal set;
		}

		/// <summary>
		/// Actual size of current floor used in image
		/// </summary>
		public System.Drawing.Size CurrentFloorSize
		{
			get; internal set;
		}

		/// <summary>
		/// Size of floorplan image
		/// </summary>
		public System.Drawing.Size FloorSize
		{
			get { return floorSize; }
			set
			{
				if (floorSize != value)
				{
					floorSize = value;
					OnPropertyChanged("FloorSize");
				}
			}
		}

		public BitmapImage PlanPreview
		{
			get
			{
				return planPreview;
			}
			set
			{
				planPreview = value;
				OnPropertyChanged("PlanPreview");
			}
		}

		#region Commands

		private ICommand selectPlan;
		private ICommand removePlan;
		private ICommand ok;
		private ICommand cancel;

		public bool ValidatedInfo
		{
			get
			{
				// True only while no field has an error recorded.
				return messages.Count == 0;
			}
		}

		public ICommand SelectPlan
		{
			get
			{
				// Created on first access and cached, so bindings always get the same command
				// instance.
				return selectPlan ?? (selectPlan = new DelegateCommand(SelectPlanExecute));
			}
		}

		public ICommand RemovePlan
		{
			get
			{
				return removePlan ?? (removePlan = new DelegateCommand(RemovePlanExecute));
			}
		}

		public ICommand Ok
		{
			get
			{
				return ok ?? (ok = new DelegateCommand(OkExecute));
			}
		}

		public ICommand Cancel
		{
			get
			{
				return cancel ?? (cancel = new DelegateCommand(CancelExecute));
			}
		}
		#endregion

		/// <summary>
		/// Starts as Cancel, so a dialog closed without Ok reads as cancelled.
		/// </summary>
		public DialogButtonResult ButtonResult
		{
			get;
			set;
		}

		/// <summary>
		/// Called by both Ok and Cancel without a null check, so the host must set it before either
		/// command can run.
		/// </summary>
		public Action CloseModal { get; set; }

		public FloorInformationViewModel(IEnumerable<string> floorNames, FloorViewModel floorEdited, string currentProjectPath)
		{

			try
			{
				this.floorNames = floorNames;
				this.currentProjectPath = currentProjectPath;

				// The relative path is tried against the working directory first, then against the
				// folder of the executing assembly.
				var defaultFloorFile = Path.Combine(@"Floor/Images/", "defaultFloorPlan.jpg");

				if (!File.Exists(defaultFloorFile))
				{
					// we are searching the file in the executing assembly folder
					defaultFloorFile = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), defaultFloorFile);
					if (!File.Exists(defaultFloorFile))
					{
						logger.Error("defaultFloorFile is not found, nor in relative path, nor in assembly local folder");
						defaultFloorFile = null;
					}
				}
				Size defaultPlanSize;
				if (defaultFloorFile != null)
				{
					var defaultPlanImage = Image.FromFile(defaultFloorFile);
					defaultPlan = Import.ImageToByteArray(defaultPlanImage);
					defaultPlanSize = defaultPlanImage.Size;
				}
				else
				{
					defaultPlan = null;
					// Without a default file, a new floor starts at 0x0.
					defaultPlanSize = default(Size);
				}

				if (floorEdited != null)
				{
					editedFloorName = floorEdited.Name;
					Name = floorEdited.Name;
					Description = floorEdited.Description;
					// The edited floor's bitmap is turned back into bytes, and its pixel size
					// becomes CurrentFloorSize, the size used later by RemovePlan.
					Plan = floorEdited.Plan.GetBytesFromBitmapImage();
                    CurrentFloorSize = new Size(floorEdited.Plan.PixelWidth, floorEdited.Plan.PixelHeight);
				}
				else
				{
					editedFloorName = string.Empty;
					Name = string.Empty;
					Description = string.Empty;
					Plan = defaultPlan;
					CurrentFloorSize = defaultPlanSize;
				}

				// The preview is always rebuilt from Plan, and FloorSize is taken from its pixel
				// dimensions, whichever branch supplied Plan.
				PlanPreview = Import.ByteArrayToBitmapImage(Plan);
				FloorSize = new Size(PlanPreview.PixelWidth, PlanPreview.PixelHeight);

				ButtonResult = DialogButtonResult.Cancel;
			}
			catch (Exception e)
			{
				// Logged and rethrown, so a failed load means no view model is created at all.
				logger.Error(e, "error on FloorInformationVM {0}", e);
				throw;
			}
		}

		private void SelectPlanExecute()
		{
			try
			{
				var floorPlanFile = Import.SelectFloorPlan();
				// An empty path, as from a cancelled picker, leaves plan, preview and thumbnail as
				// they are.
				if (string.IsNullOrEmpty(floorPlanFile))
				{
					return;
				}
				else
				{
					System.Drawing.Image image;
					// The extension is lowercased, so ".PDF" also takes the PDF route.
					if (Path.GetExtension(floorPlanFile).ToLower() == ".pdf")
					{
                        // Conversion to bitmap with 1920x1080 (ratio 16/9) of PDF file
                        image = floorPlanFile.ConvertPdfToBitmap(1920, 1080);
                        // A failed conversion shows the PDF-specific error and leaves the current
                        // plan, preview and thumbnail unchanged.
                        if (image == null)
						{
							ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources_Design.msgErrorImportFloorPlanPdf, true, Resources_Design.errorModalTitle);
							return;
						}
					}
					else
					{
						image = System.Drawing.Image.FromFile(floorPlanFile);
					}

					// FloorSize is set before PlanPreview changes, so a PlanPreview check
					// triggered by that change reads the new size.
					FloorSize = image.Size;

					Plan = Import.ImageToByteArray(image);
					PlanPreview = Import.ByteArrayToBitmapImage(Plan);
                    SavePlanForThumbnail(Plan);
				}
			}
			catch (Exception e)
			{
				// Any other failure, such as an unreadable image file, is logged and shown as a
				// generic import error. Properties already assigned before the exception keep
				// their new values.
				logger.Error(e, "Error while importing a floor plan: {0}", e);
				var errorMessage = Resources_Design.msgErrorImportFloorPlan;
				ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, errorMessage, withHeader: true, title: Resources_Design.errorModalTitle, icon: DialogIcon.Error);
			}
		}

		private void RemovePlanExecute()
		{
			// CurrentFloorSize is assigned only in the constructor, so the blank plan matches the
			// original or default plan size, not the last imported one. For example, a floor
			// opened with an 800x600 plan always gets an 800x600 white plan here. Both dimensions
			// must be positive for the Bitmap constructor.
			var width = CurrentFloorSize.Width;
			var height = CurrentFloorSize.Height;

			Bitmap bmp = new Bitmap(width, height);
			using (Graphics graph = Graphics.FromImage(bmp))
			{
				Rectangle ImageSize = new Rectangle(0, 0, bmp.Width, bmp.Height);
				graph.FillRectangle(System.Drawing.Brushes.White, ImageSize);
			}

			FloorSize = bmp.Size;

			Plan = Import.ImageToByteArray(bmp);
			PlanPreview = Import.ByteArrayToBitmapImage(Plan);
            SavePlanForThumbnail(Plan);
		}

		/// <summary>
		/// Save file with jpg extension using with the same name as project and located to same folder
		/// </summary>
		/// <param name="floorPlan"></param>
		void SavePlanForThumbnail(byte[] floorPlan)
		{
            // reduced image size for optimal IO
            var thumbnailSize = new Size(254, 145);

            // The thumbnail is generated at a fixed 254x145 target.
            var planImage = Import.ResizeImage(Import.ByteArrayToImage(floorPlan), thumbnailSize);

            // The project file's extension is swapped, so "plans/site.proj" gives
            // "plans/site.jpg".
            var imagePath = Path.ChangeExtension(currentProjectPath, "jpg");
            // If the file is locked, the thumbnail is skipped silently and the plan change still
            // stands.
            if (!Import.IsFileLocked(imagePath))
                planImage.Save(imagePath, System.Drawing.Imaging.ImageFormat.Jpeg);

        }

        #region ICommands

        private void OkExecute()
		{
			ButtonResult = DialogButtonResult.OK;
			CloseModal();
		}

		private void CancelExecute()
		{
			ButtonResult = DialogButtonResult.Cancel;
			CloseModal();
		}

		#endregion

		#region Validation

		public string ErrorMessageName
		{
			get
			{
				if (!messages.ContainsKey("Name"))
				{
					return string.Empty;
				}
				else
				{
					return messages["Name"];
				}

			}
		}

		public string ErrorMessagePlanPreview
		{
			get
			{
				if (!messages.ContainsKey("PlanPreview"))
				{
					return string.Empty;
				}
				else
				{
					return messages["PlanPreview"];
				}

			}
		}

		#endregion

		#region IDataErrorInfo Membres

        public string Message
        {
            get
            {
                // Returns the text of one recorded error, or empty when there is none.
                if (messages != null && messages.Any())
                    return messages.FirstOrDefault().Value;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Null means no object-level error; errors are reported per field through the indexer.
        /// </summary>
        public string Error => null;

		/// <summary>
		/// Validate all dependency properties
		/// </summary>
		public string this[string columnName]
		{
			get
			{
				// Any column other than Name or PlanPreview returns empty, meaning valid.
				string result = string.Empty;

				#region name


				switch (columnName)
				{
					case "Name":

						// The old Name error is cleared first and re-added only if the name is
						// still invalid, so correcting the name removes the message.
						RemoveErrorMessage("Name");
						// A name made only of whitespace counts as empty.
						if (string.IsNullOrEmpty(name) || name.Trim() == string.Empty)
						{
							result = Resources_Design.msgErrorNameEmpty;
							AddErrorMessage("Name", result);
							return result;
						}

						if (floorNames != null)
						{
							foreach (string nameexisting in floorNames)
							{
								// The comparison is trimmed and case-sensitive. While editing
								// "Level 1", keeping " Level 1 " passes. Renaming it to "Level 2"
								// fails if floorNames contains "Level 2 ", but "level 2" would
								// pass.
								if (name.Trim() != editedFloorName.Trim() && nameexisting.Trim() == name.Trim())
								{
									result = Resources_Design.msgErrorFloorNameDuplication;
									AddErrorMessage("Name", result);
									return result;
								}
							}
						}

						break;

					case "PlanPreview":

						//check minimal size of PlanPreview
						if ((FloorSize.Width < MinimalFloorSize.Width) || (FloorSize.Height < MinimalFloorSize.Height))
						{
							// MinimalFloorSize stays 0x0 until it is set, and then every size
							// passes. With a minimum of 800x600, a 1920x500 plan fails on height
							// alone.
							result = string.Format(Resources_Design.txtMinimalFloorImageSize, MinimalFloorSize.Width, MinimalFloorSize.Height);
							AddErrorMessage("PlanPreview", result);
						}
						else
						{
							RemoveErrorMessage("PlanPreview");
						}

						break;
				}

				#endregion

				return result;
			}
		}

		public System.Collections.Generic.Dictionary<string, string> Messages
		{
			get
			{
				return messages;
			}
		}

		/// <summary>
		/// Add error to list and notify ui
		/// </summary>
		/// <param name="field">Field name</param>
		/// <param name="error">Error message</param>
		void AddErrorMessage(string field, string error)
		{
			// An existing entry is not replaced, so a field keeps its first message until it is
			// removed.
			if (!Messages.ContainsKey(field))
			{
				Messages.Add(field, error);
			}

			// Every dependent property is notified, so bindings on the summary, the per-field
			// texts and ValidatedInfo refresh together.
			OnPropertyChanged("Messages");
			OnPropertyChanged("Message");
			OnPropertyChanged("ValidatedInfo");
			OnPropertyChanged("ErrorMessageName");
			OnPropertyChanged("ErrorMessagePlanPreview");
		}

		/// <summary>
		/// Remove error to list and notify ui
		/// </summary>
		/// <param name="field">Field name</param>
		void RemoveErrorMessage(string field)
		{
			// Notification happens even when there was nothing to remove, so the bindings always
			// re-read the current state.
			if (Messages.ContainsKey(field))
			{
				Messages.Remove(field);
			}

			OnPropertyChanged("Messages");
			OnPropertyChanged("Message");
			OnPropertyChanged("ValidatedInfo");
			OnPropertyChanged("ErrorMessageName");
			OnPropertyChanged("ErrorMessagePlanPreview");
		}

		#endregion


	}
}
