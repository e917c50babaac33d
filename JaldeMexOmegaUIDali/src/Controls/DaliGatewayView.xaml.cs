/*
 * Code-behind for a WPF control that lets the user drag a device onto the gateway. A drop moves
 * the device from its current collection into the gateway view model's DevicesToConnect, then
 * awaits the device's Save. If the save throws, the move is reversed and an error dialog is shown.
 */
using JaldeMex.Omega.Common.Controls.Themes;
using NLog;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.UI.Dali.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JaldeMex.Omega.UI.Dali.Controls
{
    /// <summary>
    /// Interaction logic for DaliGatewayView.xaml
    /// </summary>
    public partial class DaliGatewayView : UserControl
    {
        private readonly Logger logger = LogManager.GetCurrentClassLogger();

        public DaliGatewayView()
        {
            ThemesHelper.InitializeDesignTimeResources(this);
            InitializeComponent();
        }

        private async void DaliDeviceDropZone_Drop(object sender, DragEventArgs e)
        {
            // Returns silently unless the DataContext is the gateway view model and the drag
            // payload holds a "DaliDevice" entry.
            if (!(DataContext is DaliGatewayViewModel daliGateayViewModel) ||
                !(e.Data is DataObject data) ||
                !(data.GetData("DaliDevice") is DaliDeviceViewModel daliDevice))
            { return; }

            // IsDropping blocks a second drop of the same device while its save is still awaited,
            // and dropping a device onto the collection it already belongs to does nothing.
            if (daliDevice.IsDropping || daliDevice.Container == daliGateayViewModel.DevicesToConnect)
            { return; }

            try
            {
                daliDevice.IsDropping = true;
                daliDevice.Container.Remove(daliDevice);
                daliGateayViewModel.DevicesToConnect.Add(daliDevice);
                await daliDevice.Save(null);
                // Container is updated only after the save succeeds, so the catch block still sees
                // the old collection and can put the device back there.
                daliDevice.Container = daliGateayViewModel.DevicesToConnect;
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                daliGateayViewModel.DevicesToConnect.Remove(daliDevice);
                daliDevice.Container.Add(daliDevice);

                ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow,
                    "An error occured while saving device configuration! Please try again later.",
                    withHeader: true, Resources_Panel.errTitleError, buttons: DialogButtons.Ok, icon: DialogIcon.Error);
            }
            finally
            {
                // Cleared in finally so the device can be dropped again after either success or
                // failure.
                daliDevice.IsDropping = false;
            }
        }

		private void ScrollViewer_KeyDown(object sender, KeyEventArgs e)
		{
			// Logic copied from https://learn.microsoft.com/en-us/dotnet/desktop/wpf/graphics-multimedia/walkthrough-using-accelerator-keys-in-wpf
			// This is to prevent the ALT key pressed from taking the Focus to the top of the WPF window
			if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
			{				
				e.Handled = true;
			}
		}
	}
}
