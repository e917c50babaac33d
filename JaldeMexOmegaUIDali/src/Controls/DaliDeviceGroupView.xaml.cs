/*
 * Handles drops of DALI devices onto a group view. The device view model is read from the
 * "DaliDevice" data format and moved into the group's connected devices, then saved with the
 * group's Id; any failure puts it back and shows an error dialog.
 */
using JaldeMex.Omega.Common.Controls.Themes;
using NLog;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.UI.Dali.Resources;
using System;
using System.Windows;
using System.Windows.Controls;

namespace JaldeMex.Omega.UI.Dali.Controls
{
    /// <summary>
    /// Interaction logic for DaliDeviceGroupView.xaml
    /// </summary>
    public partial class DaliDeviceGroupView : UserControl
    {
        private readonly Logger logger = LogManager.GetCurrentClassLogger();

        public DaliDeviceGroupView()
        {
            ThemesHelper.InitializeDesignTimeResources(this);

            InitializeComponent();
        }

        private async void DaliDeviceDropZone_Drop(object sender, DragEventArgs e)
        {
            if (!(DataContext is DaliGroupViewModel daliDeviceGroupViewModel)) return;

            if (!(e.Data is DataObject data)) return;

            if (!(data.GetData("DaliDevice") is DaliDeviceViewModel daliDevice)) return;

            // IsDropping blocks a second drop of the same device while its save is still awaited,
            // and a drop onto the group that already holds the device is ignored.
            if (daliDevice.IsDropping || daliDevice.Container == daliDeviceGroupViewModel.DevicesConnected) return;

            try
            {
                daliDevice.IsDropping = true;
                // The move is shown before saving, and Container is updated only after Save
                // succeeds, so on failure it still names the original collection the catch block
                // puts the device back into.
                daliDevice.Container.Remove(daliDevice);
                daliDeviceGroupViewModel.DevicesConnected.Add(daliDevice);
                await daliDevice.Save(daliDeviceGroupViewModel.Id);
                daliDevice.Container = daliDeviceGroupViewModel.DevicesConnected;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                daliDeviceGroupViewModel.DevicesConnected.Remove(daliDevice);
                daliDevice.Container.Add(daliDevice);
                string message = "An error occured while saving device configuration! Please try again later.";
                ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow,
                                                  message,
                                                  true,
                                                  Resources_Panel.errTitleError,
                                                  DialogButtons.OK,
                                                  DialogIcon.Error);
            }
            finally
            {
                // Cleared in every case so the device can be dropped again after either success or
                // failure.
                daliDevice.IsDropping = false;
            }
        }
    }
}
