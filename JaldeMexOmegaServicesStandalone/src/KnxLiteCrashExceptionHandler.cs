using System;
using System.Windows;
using System.Windows.Input;
using NLog;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Services.ProjectManagement;
using JaldeMex.Omega.Services.Resources;
using JaldeMex.Omega.Services.Standalone.EtsManagement;

namespace JaldeMex.Omega.Services.Standalone
{
    /// <summary>
    /// Last-chance handler for unhandled exceptions. It logs the error, then tries to recover by
    /// showing a dialog. If recovery itself throws, the application is shut down.
    /// </summary>
    public class KnxLiteCrashExceptionHandler
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public static void Standalone_HandleException(Exception exception)
        {
            if (exception != null)
            {
                logger.Error(exception, "An unhandled exception occurred: {0}", exception);
            }
            else
            {
                logger.Error("An unhandled exception occurred");
            }

            // Logging happens before the try, so the original error is recorded even when recovery
            // fails.
            try
            {
                // Only project-load failures keep the application running: the project is named to
                // the user, tagged as corrupted and closed. A null exception takes the generic
                // branch.
                if (exception is InvalidProjectException || exception is EmptyProjectException)
                {
                    // The project could not be loaded, it might be corrupted
                    ProjectMetadata project;
                    if (exception is InvalidProjectException)
                    {
                        project = ((InvalidProjectException)exception).ProjectMetadata;
                    }
                    else
                    {
                        project = ((EmptyProjectException)exception).ProjectMetadata;
                    }

                    string msg = string.Format(Resources_ErrorManagment.msgApplicationCrashDescription, project.Name);
                    // The dialog is modal, so tagging and closing wait until the user dismisses
                    // it.
                    ModalDialogWindow.ShowModalDialog(Resources_ErrorManagment.msgApplicationCrashWindowTitle,
                                                      msg,
                                                      true,
                                                      Resources_ErrorManagment.msgApplicationCrashHeader,
                                                      DialogButtons.Ok,
                                                      DialogIcon.Error);

                    // Tag project as corrupted
                    ProjectManagerService.TagProjectAsCorrupted(project);

                    // Close Project
                    ProjectManagerService.CloseProject();
                }
                else
                {
                    // Reset Mouse cursor because the exception might have been raised while the spinner was visible and the progress window closed
                    Mouse.OverrideCursor = Cursors.Arrow;

                    // The error is caused by something else, let the user know
                    ModalDialogWindow.ShowModalDialog(Resources_ErrorManagment.msgApplicationCrashWindowTitle,
                                                      Resources_ErrorManagment.msgUnhandledExceptionDescription,
                                                      true,
                                                      Resources_ErrorManagment.msgUnhandledExceptionHeader,
                                                      DialogButtons.Ok,
                                                      DialogIcon.Error);
                }

                // Reset Mouse cursor
                Mouse.OverrideCursor = null;
            }
            catch (Exception e)
            {
                // Anything thrown while recovering ends here: the user is warned, the ETS process
                // is killed and the application exits.
                logger.Error(e, "An unhandled exception occurred while trying to recover from a crash : {0}", e);

                // We tried the best we could, let the user know the issue is really bad
                ModalDialogWindow.ShowModalDialog(Resources_ErrorManagment.msgApplicationCrashWindowTitle,
                                                  Resources_ErrorManagment.msgApplicationCrashInCrashDescription,
                                                  true,
                                                  Resources_ErrorManagment.msgApplicationCrashInCrashHeader,
                                                  DialogButtons.Ok,
                                                  DialogIcon.Error);

                // Kill The ETS if still up
                EtsManager.Instance.KillETS();

                // Ok, we have to exit...
                Application.Current.Shutdown();
            }
        }
    }
}
