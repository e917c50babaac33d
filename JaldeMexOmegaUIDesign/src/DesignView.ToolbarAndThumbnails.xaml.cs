/*
 * Exports a JPEG thumbnail of the current workspace into a report folder, checks the project's
 * stored application version, finishes or cancels a multi-item resize preview, opens help dialogs
 * and handles toolbar toggles and menus. The thumbnail path first probes the target file with
 * IsFileLocked, then captures Workspace.Content, lays it out in a Viewbox, renders it to a bitmap
 * and writes it as JPEG. ValidateSelectionResize and CancelSelectionResize end with the same
 * teardown: hide PreviewResize, clear its DataContext, leave SolutionMode and re-enable the
 * toolbar. Each help window is cached in a field that its Closed handler sets back to null, so a
 * second Help click brings the open window forward instead of creating another.
 */
using NLog;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Configuration;
using JaldeMex.Omega.UI.Design.Controls;
using JaldeMex.Omega.UI.Design.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace JaldeMex.Omega.UI.Design
{
    /// <summary>
    /// Description de DesignView.
    /// </summary>
    public partial class DesignView : UserControl, IDragDropAdornerSupport
    {
        #region Dependency Properties

        /// <summary>
        /// Registered as attached with Inherits, so a DesignOptions value set on this view flows
        /// down to descendant elements; the default is null.
        /// </summary>
        public static readonly DependencyProperty DesignOptionsProperty = DependencyProperty.RegisterAttached(
            nameof(DesignOptions),
            typeof(DesignOptions),
            typeof(DesignView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        #endregion

        #region Methods 


        #region GenerationThumbnail
        /// <summary>
        /// Get Thumbnail for report and add it in the selected report folder
        /// </summary>
        /// <param name="reportFolder">path report folder</param>
        /// <returns> True or False</returns>
        public bool GetThumbnailForReport(string reportFolder)
        {
            // NaN means the canvas has no explicit size, so no thumbnail is written and the caller
            // gets false.
            if (double.IsNaN(DesignCanvas.Width) || double.IsNaN(DesignCanvas.Height))
            {
                return false;
            }

            try
            {
                // The name is the project name, an underscore, the selected floor name and ".jpg",
                // e.g. "Shop_Ground.jpg", joined to the folder with a backslash.
                string fileName = project.ProjectName + "_" + designViewModel.SelectedFloor.Name + ".jpg";
                string filePath = reportFolder + "\\" + fileName;
                // The probe opens the file with OpenOrCreate, so it also creates an empty file
                // when none exists. If the file is locked, nothing is written but the method still
                // returns true.
                bool isUsed = IsFileLocked(filePath);

                if (!isUsed)
                {
                    UIElement uiElement = (UIElement)Workspace.Content;

                    // The capture skips a 5-unit margin at the top and left: a 800x600 render size
                    // gives the rect (5,5,795,595), which still reaches the right and bottom
                    // edges.
                    double height = uiElement.RenderSize.Height - 5;
                    double width = uiElement.RenderSize.Width - 5;
                    FrameworkElement renderImage = BitmapHelpers.CaptureVisual(uiElement, new Rect(5, 5, width, height));
                    if (renderImage == null)
                    {
                        return false;
                    }

                    renderImage.Width = width;
                    renderImage.Height = height;
                    // The Viewbox is measured and arranged off-screen at the capture size, because
                    // RenderTargetBitmap draws only what has been laid out.
                    Viewbox DesignViewbox = new Viewbox();
                    var size = new Size(renderImage.Width, renderImage.Height);
                    DesignViewbox.Child = renderImage;
                    DesignViewbox.Measure(size);
                    DesignViewbox.Arrange(new Rect(size));

                    // At 96 DPI one pixel equals one device-independent unit; the int cast
                    // truncates fractional sizes, e.g. 795.6 becomes 795.
                    RenderTargetBitmap renderBitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Default);
                    renderBitmap.Render(DesignViewbox);
                    // The bitmap already holds the pixels at this point, so laying the captured
                    // element out at zero size does not change the output.
                    renderImage.Measure(new Size());
                    renderImage.Arrange(new Rect());
                    renderImage.UpdateLayout();

                    JpegBitmapEncoder jpgEncoder = new JpegBitmapEncoder();
                    MemoryStream ms = new MemoryStream();
                    jpgEncoder.Frames.Add(BitmapFrame.Create(renderBitmap));
                    jpgEncoder.Save(ms);
                    // The JPEG is encoded in memory, reloaded through System.Drawing and saved
                    // again as JPEG; FileMode.Create overwrites the empty file the lock probe may
                    // have left.
                    using (System.Drawing.Image img = System.Drawing.Image.FromStream(ms))
                    {
                        using (System.IO.FileStream file = new System.IO.FileStream(filePath, System.IO.FileMode.Create))
                        {
                            img.Save(file, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                    }
                    ms.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from capture, encoding or writing, including ones passed up from
                // IsFileLocked, is logged to NLog and the console and turned into false.
                logger.Error("error on thumbnail creation" + ex.ToString());
                Console.Write("error on thumbnail creation" + ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// File.Open with only a mode requests read/write access with no sharing, so any handle
        /// another process holds makes it throw. Only IOException counts as locked. Other
        /// exceptions, such as UnauthorizedAccessException, reach the caller.
        /// </summary>
        public bool IsFileLocked(string filePath)
        {
            try
            {
                using (var stream = File.Open(filePath, FileMode.OpenOrCreate))
                {

                }
            }
            catch (IOException ex)
            {
                logger.Error("thumbnail file lock issue " + ex?.ToString());
                Console.Write("thumbnail file lock issue " + ex?.ToString());
                return true;
            }
            return false;
        }

        #endregion
        #region Project version
        private bool IsOldZoomVersion()
        {
            System.Version version;
            if (string.IsNullOrEmpty(project.ProjectApplicationVersion))
            {
                version = ConfigSettings.DefaultApplicationVersion;
            }
            else
            {
                version = new System.Version(project.ProjectApplicationVersion);
            }

            return version.CompareTo(ConfigSettings.DefaultApplicationVersion) == 0;
        }

        private bool IsMoreRecentThan12()
        {
            bool isMoreRecent = false;

            if (string.IsNullOrEmpty(project.ProjectApplicationVersion))
            {
                isMoreRecent = false;
            }
            else
            {
                if (!System.Version.TryParse(project.ProjectApplicationVersion, out System.Version projectVersion))
                {
                    isMoreRecent = false;
                }
                else
                {
                    System.Version defaultVersion = new System.Version("1.2.0.0");

                    if (projectVersion > defaultVersion)
                    {
                        isMoreRecent = true;
                    }
                }
            }

            return isMoreRecent;
        }

        #endregion
        #region ScenesSelection Resize

        /// <summary>
        /// Enregistre les modification apporter a la selection de multi produit pour les enrennagement et et selectionripheriques
        /// </summary>
        /// <remarks>
        /// si la fonction devoir etre executer sur une nouvelle etage il faut enable le bouton precedement desabler dans le handle visible
        /// </remarks>
        private void ValidateSelectionResize()
        {
            ((SelectionResizeViewModel)this.PreviewResize.DataContext).ApplyResize(this.designViewModel.SelectedFloor);
            // These steps run after ApplyResize because they clear the DataContext it was read
            // from.
            this.PreviewResize.Visibility = Visibility.Collapsed;
            this.PreviewResize.DataContext = null;
            this.DesignOptions.SolutionMode = false;
            this.EnableDisableMenuToolbar(true);
        }

        /// <summary>
        /// Supprime la selection aprés confirmation de l'utilisateur
        /// </summary>
        private void CancelSelectionResize()
        {
            // Asks for confirmation with a Yes/No warning dialog; empty strings are passed for the
            // OK and close texts.
            Window mainWindow = Application.Current.MainWindow;
            string dialogText = Resources_Design.txtSolutionCancel;
            bool isModal = true;
            string title = Resources_Design.txtSolutionCancelTitle;
            DialogButtons dialogButton = DialogButtons.YesNo;
            DialogIcon dialogType = DialogIcon.Warning;
            string okText = "";
            string closeText = "";
            DialogButtonResult dialogResult = ModalDialogWindow.ShowModalDialog(mainWindow, dialogText, isModal, title, dialogButton, dialogType, okText, closeText);

            // Only Yes deletes the items; No, or closing the dialog otherwise, keeps them.
            if (dialogResult != DialogButtonResult.Yes)
            {
                return;
            }

            // The items are read while PreviewResize still has its view model; the DataContext is
            // cleared only after they are deleted.
            List<SelectableItem> itemList = ((SelectionResizeViewModel)PreviewResize.DataContext).Items;

            designViewModel.DeleteItems(itemList, false);
            PreviewResize.Visibility = Visibility.Collapsed;
            PreviewResize.DataContext = null;
            DesignOptions.SolutionMode = false;
            EnableDisableMenuToolbar(true);
        }

        private void HandleSelectionResize(object sender, RoutedEventArgs e)
        {
            Point position;
            // During a resize drag, the mouse position relative to ContainerGrid drives
            // AutoScroll, so the view can scroll as the pointer moves.
            position = Mouse.GetPosition(ContainerGrid);
            AutoScroll(position.X, position.Y);
        }

        private void HandleSelectionMoved(object sender, RoutedEventArgs e)
        {
            // Only SelectionMovedEventArgs carries coordinates; events with any other argument
            // type are ignored.
            SelectionMovedEventArgs te = e as SelectionMovedEventArgs;
            if (te != null)
            {
                SetLastDropPosition(te.X, te.Y);
            }
        }

        private void OnDeleteSolutionClicked(object sender, RoutedEventArgs e)
        {
            this.CancelSelectionResize();
        }
        #endregion
        #region Help

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            if (DesignOptions.SceneMode)
            {
                // The help view takes three quarters of the main window's width and seven eighths
                // of its height, capped at 1200x1000: a 1600x900 window gives 1200 by 787.5.
                SceneHelp sceneHelp = new SceneHelp
                {
                    Width = Application.Current.MainWindow.ActualWidth - Application.Current.MainWindow.ActualWidth / 4,
                    Height = Application.Current.MainWindow.ActualHeight - Application.Current.MainWindow.ActualHeight / 8,
                    MaxWidth = 1200,
                    MaxHeight = 1000
                };
                // Only one scene help window exists at a time; the field is set back to null by
                // SceneHelpWindow_Closed.
                if (_sceneHelpWindow == null)
                {
                    _sceneHelpWindow = new ModalDialogWindow(Application.Current.MainWindow, sceneHelp,
                        true,
                        @Resources_Design.txtHelp,
                        DialogButtons.NoButtons,
                        DialogIcon.Close,
                        "",
                        "");
                    _sceneHelpWindow.Closed += SceneHelpWindow_Closed;
                    _sceneHelpWindow.ShowDialog(false);
                }
                else
                {
                    BringHelpWindowToFront(_sceneHelpWindow);
                }
            }
            else
            {
                DesignHelp catalogHelp = new DesignHelp
                {
                    Width = Application.Current.MainWindow.ActualWidth - Application.Current.MainWindow.ActualWidth / 4,
                    Height = Application.Current.MainWindow.ActualHeight - Application.Current.MainWindow.ActualHeight / 8,
                    MaxWidth = 1200,
                    MaxHeight = 1000
                };
                // Same single-window rule as the scene help, tracked separately in
                // _catalogHelpWindow.
                if (_catalogHelpWindow == null)
                {
                    _catalogHelpWindow = new ModalDialogWindow(Application.Current.MainWindow, catalogHelp,
                        true,
                        @Resources_Design.txtHelp,
                        DialogButtons.NoButtons,
                        DialogIcon.Close,
                        "",
                        "");
                    _catalogHelpWindow.Closed += CatalogHelpWindow_Closed;
                    _catalogHelpWindow.ShowDialog(false);
                }
                else
                {
                    BringHelpWindowToFront(_catalogHelpWindow);
                }
            }
        }

        internal static void BringHelpWindowToFront(ModalDialogWindow window)
        {
            window.Activate();
            // Setting Topmost on and then off raises the window above the others without leaving
            // it permanently on top.
            window.Topmost = true; // important
            window.Topmost = false; // important
            window.Focus();
        }

        private void SceneHelpWindow_Closed(object sender, EventArgs e)
        {
            // Unsubscribing and clearing the field lets the next Help click build a fresh window.
            _sceneHelpWindow.Closed -= SceneHelpWindow_Closed;
            _sceneHelpWindow = null;
        }

        private void CatalogHelpWindow_Closed(object sender, EventArgs e)
        {
            _catalogHelpWindow.Closed -= CatalogHelpWindow_Closed;
            _catalogHelpWindow = null;
        }
        #endregion
        #region <<<<<<<<<<<<<<<<<<<<<<<<<<<<<Selection Border MouseDown off screen click callback<<<<<<<<<<<<<<

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();    // logger

        /// <summary>
        /// permet de desactiver l'outil en cour d'utilisation en cliquant hors de l'interface
        /// uniquement pour les tool bar droite et gauche
        /// </summary>
        private void OnBorderMouseDown(object sender, MouseButtonEventArgs e)
        {
            // In solution mode a click on the outer border commits the resize rather than
            // cancelling it; otherwise every running tool is aborted.
            if (this.DesignOptions.SolutionMode)
            {
                this.ValidateSelectionResize();
            }
            else
            {
                this.AbortEverything();
            }
        }

        #endregion
        #region Scenes Parameters Toggle

        #region Catalog Overlay

        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            // The null check covers a click that arrives before the view model is assigned.
            designViewModel?.CategoriesChanged();
        }

        private void ToggleButton_OnUnchecked(object sender, RoutedEventArgs e)
        {
            // Expects the sender to be a CheckBox; categories are refreshed only while it is
            // visible.
            CheckBox checkBox = sender as CheckBox;
            if (checkBox.IsVisible)
                this.designViewModel?.CategoriesChanged();
        }

        #endregion

        #region Design Overlay

        private void ViewOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton button = sender as ToggleButton;
            // The menu is closed first and reopened below the button only when the button is now
            // checked, so unchecking simply leaves it closed.
            button.ContextMenu.IsOpen = false;

            if (button.IsChecked.Value)
            {
                button.ContextMenu.IsEnabled = true;
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.Placement = PlacementMode.Bottom;
                button.ContextMenu.IsOpen = true;
            }
        }

        private void LinkCatMenu_Closed(object sender, RoutedEventArgs e)
        {
            // Unchecks the filter button when its menu closes, so the button state follows the
            // menu.
            FilterButton.IsChecked = false;
        }

        private void ViewOptionsMenu_Closed(object sender, RoutedEventArgs e)
        {
            // Unchecks the view options button when its menu closes, so a later click opens the
            // menu again.
            ViewOptionsButton.IsChecked = false;
        }

        private void OnShowNamesChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // e.NewValue is cast to bool, so the property raising this event has to carry a bool
            // value.
            designViewModel.ShowNames((bool)e.NewValue);
           
        }

        
        #endregion

        #endregion
        #endregion
    }
}
