using System;
using System.Windows;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.UI.Validation.Resources;
using Knx.Bus.Common.Exceptions;
using NLog;

namespace JaldeMex.Omega.UI.Validation.Helpers
{
    /// <summary>
    /// Tells the user why a bus operation of a diagnostic tool failed.
    /// </summary>
    public static class ExceptionHelper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shows the message for the exception (interface missing, connection lost, device not
        /// answering, anything else) and returns it.
        /// </summary>
        public static string HandleConnectionException(Exception exception)
        {
            logger.Error(exception, "Bus operation failed");
            string message;
            if (exception is ConnectorException)
            {
                message = Resources_Validation.txtErrorInterface;
            }
            else if (exception is ConnectionException)
            {
                message = Resources_Validation.txtErrorConnection;
            }
            else if (exception is NoResponseReceivedException)
            {
                message = Resources_Validation.txtErrorNoResponse;
            }
            else
            {
                message = string.Format(Resources_Validation.txtErrorBus, exception.Message);
            }

            ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, message, true, Resources_Validation.titleConnectionError, DialogButtons.OK, DialogIcon.Error);
            return message;
        }
    }
}
