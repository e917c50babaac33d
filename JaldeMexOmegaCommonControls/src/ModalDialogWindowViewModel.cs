/*
 * Binding source for ModalDialogWindow: it holds the message text or hosted UserControl, header
 * and icon settings, the button list and an optional confirmation text. The CloseWindow command
 * receives the clicked DialogButtonItem. When a confirmation message is set, it first asks in a
 * nested Yes/No dialog. It then stores the button's result and raises RequestClose so the window
 * closes itself.
 */
using JaldeMex.Omega.Common.Toolkit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace JaldeMex.Omega.Common.Controls
{
    public class ModalDialogWindowViewModel
    {

        public string Title { get; set; }
        public string Description { get; set; }
        public UserControl Content { get; set; }
        public bool WithHeader { get; set; }
        public BitmapImage Icon { get; set; }

        public bool ShowIcon => Icon != null;

        /// <summary>
        /// Any content that is not a UserControl, plain text included, shows the description area.
        /// </summary>
        public bool ShowDescription => Content == null;

        public bool CloseButtonEnabled { get; set; } = true;

        public ICommand CloseWindow
        {
            get
            {
                return closeWindow ?? (closeWindow = new DelegateCommand<DialogButtonItem>(CloseWindowExecute));
            }
        }

        public DialogButtonResult DialogResult => dialogResult;

        public IEnumerable<DialogButtonItem> Buttons { get; set; }

        /// <summary>
        /// Buttons must be assigned before this is read; the window sets it in its constructor.
        /// </summary>
        public bool NormalButtonAreaVisibility => Buttons.Any();

        public string ConfirmationMessageBeforeClosing { get; }
        public string ConfirmationTitleMessageBeforeClose { get; }

        DialogButtonResult dialogResult;

        ICommand closeWindow;

        public ModalDialogWindowViewModel(object content, bool header = false, string title = "",
            string confirmationMessageBeforeClosing="", string confirmationTitleMessageBeforeClose="")
        {
            if (content is UserControl)
            {
                this.Content = (UserControl)content;
            }
            else if (content is string)
            {
                Description = (string)content;
            }
            Title = title;
            WithHeader = header;
            // Empty strings become null, so the check in CloseWindowExecute treats "" as no
            // confirmation and the defaults close without asking.
            ConfirmationMessageBeforeClosing = confirmationMessageBeforeClosing == string.Empty ? null : confirmationMessageBeforeClosing;
            ConfirmationTitleMessageBeforeClose = confirmationTitleMessageBeforeClose == string.Empty ? null : confirmationTitleMessageBeforeClose;
        }

        public event EventHandler RequestClose;

        private void CloseWindowExecute(DialogButtonItem item)
        {
            if (this.ConfirmationMessageBeforeClosing != null)
            {
                var messageBoxResult = ModalDialogWindow.ShowModalDialog(
                    Application.Current.MainWindow,
                    this.ConfirmationMessageBeforeClosing,
                    true,
                    this.ConfirmationTitleMessageBeforeClose,
                    DialogButtons.YesNo,
                    DialogIcon.SafetyMessage);
                // Any answer other than Yes, including Cancel from a failed nested dialog, leaves
                // the window open and the result unchanged.
                if (messageBoxResult == DialogButtonResult.Yes)
                {
                    Close(item);
                }
            }
            else
            {
                Close(item);
            }
        }

        private void Close(DialogButtonItem item)
        {
            // A null command parameter records Close; otherwise the clicked button's Result is
            // stored, so the No button of a YesNo dialog gives DialogButtonResult.No.
            dialogResult = item == null ? DialogButtonResult.Close : item.Result;
            RequestClose?.Invoke(this, EventArgs.Empty);
        }
    }
}
