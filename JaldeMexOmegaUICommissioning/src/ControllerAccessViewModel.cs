/*
 * Exposes the controller's API access settings for binding and serves two embedded byte resources
 * as streams. When IsUsingDefaultSettings changes and no remote address is set, it fills in the
 * controller's Ethernet IP address and port 443.
 */
using System.IO;
using JaldeMex.Omega.Services.Controllers;
using JaldeMex.Omega.UI.Commissioning.Resources;

namespace JaldeMex.Omega.UI.Commissioning
{
    /// <summary>
    /// ViewModel for the ControllerAccessView control.
    /// </summary>
    public class ControllerAccessViewModel
    {
        readonly Controller controller;

        public ApiAccessSettings Settings { get; }

        /// <summary>
        /// Settings is the controller's own ApiAccessSettings instance, so edits made through
        /// bindings land directly on the controller.
        /// </summary>
        public ControllerAccessViewModel(Controller controller)
        {
            this.controller = controller;
            Settings = this.controller.ApiAccessSettings;
            Settings.PropertyChanged += ApiAccessSettings_PropertyChanged;
        }

        /// <summary>
        /// Static so the view can call it without an instance. Each call wraps the resource bytes
        /// in a new MemoryStream, which the caller disposes.
        /// </summary>
        public static Stream GetControllerUpdate()
        {
            return new MemoryStream(Resources_Commissioning.controllerUnlockUpdate);
        }

        public static Stream GetControllerUpdateSignature()
        {
            return new MemoryStream(Resources_Commissioning.controllerUnlockUpdateSignature);
        }

        private void ApiAccessSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The null check means an address that is already set is never overwritten. Assigning
            // the address and port cannot re-enter this branch, because those property names do
            // not match IsUsingDefaultSettings.
            if (e.PropertyName == nameof(Settings.IsUsingDefaultSettings) && Settings.RemoteAddress == null)
            {
                Settings.RemoteAddress = controller.EthernetConfiguration.IPAddress;
                Settings.RemotePort = 443;
            }
        }
    }
}
