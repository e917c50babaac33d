/*
 * Shows a text message or a hosted UserControl as a dialog, with a button row built from a
 * DialogButtons choice and, for text, an optional icon. The constructor creates a
 * ModalDialogWindowViewModel as DataContext and hooks window events. When the view model's
 * CloseWindow command raises RequestClose, ReleaseResources copies the chosen result into Result,
 * detaches handlers and closes the window. The modal ShowDialog dims the owner's content with a
 * DialogAdorner while the dialog is open and then returns Result; the static ShowModalDialog
 * helpers do creation, display and reading in one call.
 */
using NLog;
using JaldeMex.Omega.Common.Controls.Resources;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace JaldeMex.Omega.Common.Controls
{
    /// <summary>
    /// Interaction logic for ModalDialogWindow.xaml
    /// </summary>
    public partial class ModalDialogWindow : Window
    {
        private bool _disableAltF4;

        /// <summary>
        /// Copied from the view model in ReleaseResources before Close, so it is set by the time a
        /// modal ShowDialog call returns.
        /// </summary>
        public DialogButtonResult Result { get; private set; }
        public ModalDialogWindowViewModel viewModel;

        public ModalDialogWindow(Window owner, object content, bool withHeader, string title, DialogButtons buttons = DialogButtons.None, DialogIcon icon = DialogIcon.None, string confirmMsg = "", string confirmTitle = "", bool closeButtonEnabled = true, bool escapeKeyEnabled = true, bool disableAltF4 = false)
        {
            InitializeComponent();
            // With no owner, the modal ShowDialog overload cannot reach Owner.Content; that
            // failure is caught there and reported as Cancel.
            if (owner != null)
                Owner = owner;

            _disableAltF4 = disableAltF4;
            viewModel = new ModalDialogWindowViewModel(content, withHeader, title, confirmMsg, confirmTitle);
            DataContext = viewModel;
            // The icon and the 700-pixel width cap apply only to text; a UserControl keeps its own
            // size.
            if (content is string)
            {
                viewModel.Icon = AddIcon(icon);
                MainGrid.MaxWidth = 700;
            }
            viewModel.CloseButtonEnabled = closeButtonEnabled;
            viewModel.Buttons = AddButton(buttons, escapeKeyEnabled);
            viewModel.RequestClose += OnRequestClose;
            DialogHeader.MouseLeftButtonDown += new MouseButtonEventHandler(DialogHeader_MouseLeftButtonDown);
            ContentRendered += ModalDialogWindow_ContentRendered;
            Unloaded += ModalDialogWindow_Unloaded;
            KeyDown += ModalDialogWindow_KeyDown;
            if (!withHeader)
            {
                CloseButton.Foreground = (Brush)TryFindResource("SEColor_DarkGrey");
            }
        }

        private void ModalDialogWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Alt+F4 arrives as Key.System with F4 in SystemKey; marking it handled suppresses the
            // window's default close.
            if (e.Key == Key.System && e.SystemKey == Key.F4 && _disableAltF4)
            {
                e.Handled = true;
            }
        }

        private void DialogHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        // giving the focus to the first normal button at the beginning
        private void ModalDialogWindow_ContentRendered(object sender, EventArgs e)
        {
            // The item template must make a Button the container's first visual child, since the
            // cast is unchecked; with no buttons, nothing gets focus.
            if (PartNormalButtons.Items != null
                && PartNormalButtons.Items.Count > 0)
                ((Button)VisualTreeHelper.GetChild(PartNormalButtons.ItemContainerGenerator.ContainerFromIndex(0), 0))?.Focus();
        }

        /// <summary>
        /// A call without arguments on a ModalDialogWindow resolves to this overload rather than
        /// Window.ShowDialog, with isModal true.
        /// </summary>
        public DialogButtonResult ShowDialog(bool isModal = true)
        {
            try
            {
                if (isModal)
                {
                    //Screen blackout
                    FrameworkElement adornedElement = Owner.Content as FrameworkElement;
                    // GetAdornerLayer returns null when no layer exists above the element; Add
                    // then throws, and the catch reports Cancel.
                    AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
                    DialogAdorner da = new DialogAdorner(adornedElement);

                    // add the dialog adorner on the window behind
                    adornerLayer.Add(da);

                    // The base qualifier is needed because an unqualified call would pick this
                    // overload again. The call blocks until ReleaseResources closes the window, so
                    // Result already holds the choice afterwards.
                    base.ShowDialog();

                    // remove the dialog adorner
                    adornerLayer.Remove(da);
                }
                else
                {
                    // Show returns at once, so the value returned below is not the eventual
                    // choice.
                    Show();
                }

                return Result;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return DialogButtonResult.Cancel;
            }
        }

        /// <summary>
        /// Uses the constructor defaults for the close button, Escape and Alt+F4, shows the dialog
        /// over the dimmed owner, and turns construction errors into Cancel as well.
        /// </summary>
        public static DialogButtonResult ShowModalDialog(Window owner, object content, bool withHeader = false, string title = "", DialogButtons buttons = DialogButtons.Ok, DialogIcon icon = DialogIcon.None, string confirmMsg = "", string confirmTitle = "")
        {
            try
            {
                ModalDialogWindow dialog = new ModalDialogWindow(owner, content, withHeader, title, buttons, icon, confirmMsg, confirmTitle);
                dialog.ShowDialog();
                return dialog.Result;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return DialogButtonResult.Cancel;
            }
        }

        /// <summary>
        /// Message-box style variant without an owner: it sets the window title, hides the close
        /// button, centres on screen, caps the size at 500 by 500 and shows a taskbar entry.
        /// </summary>
        public static DialogButtonResult ShowModalDialog(string windowTitle, string description, bool withHeader = false, string title = "", DialogButtons buttons = DialogButtons.Ok, DialogIcon icon = DialogIcon.None)
        {
            var window = new ModalDialogWindow(null, description, withHeader, title, buttons, icon)
            {
                DialogWindow = { Title = windowTitle },
                CloseButton = { Visibility = Visibility.Hidden },
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                MaxHeight = 500,
                MaxWidth = 500,
                ShowInTaskbar = true
            };
            ((Window)window).ShowDialog();
            // The Window cast above calls the base ShowDialog, skipping the adorner path that
            // needs an owner; Result was filled by ReleaseResources during that call.
            return window.Result;
        }

        /// <summary>
        /// UriSource has to be set between BeginInit and EndInit. None or any unlisted value
        /// returns null, which turns the view model's ShowIcon off.
        /// </summary>
        public static BitmapImage AddIcon(DialogIcon iconChoice)
        {
            BitmapImage iconCase = null;
            switch (iconChoice)
            {
                case DialogIcon.Checked:
                    iconCase = new BitmapImage();
                    iconCase.BeginInit();
                    iconCase.UriSource = new Uri("pack://application:,,,/JaldeMex.eConfigure.Common.Controls;component/Resources/Images/IconChecked.jpg");
                    iconCase.EndInit();
                    break;
                case DialogIcon.CriticalNotification:
                    iconCase = new BitmapImage();
                    iconCase.BeginInit();
                    iconCase.UriSource = new Uri("pack://application:,,,/JaldeMex.eConfigure.Common.Controls;component/Resources/Images/IconCritical.jpg");
                    iconCase.EndInit();
                    break;
                case DialogIcon.NonCriticalNotification:
                    iconCase = new BitmapImage();
                    iconCase.BeginInit();
                    iconCase.UriSource = new Uri("pack://application:,,,/JaldeMex.eConfigure.Common.Controls;component/Resources/Images/IconNonCritical.jpg");
                    iconCase.EndInit();
                    break;
                case DialogIcon.SafetyMessage:
                    iconCase = new BitmapImage();
                    iconCase.BeginInit();
                    iconCase.UriSource = new Uri("pack://application:,,,/JaldeMex.eConfigure.Common.Controls;component/Resources/Images/IconSafety.jpg");
                    iconCase.EndInit();
                    break;
            }
            return iconCase;
        }

        /// <summary>
        /// The affirmative button goes first; None or any unlisted value gives an empty list, which
        /// makes NormalButtonAreaVisibility false.
        /// </summary>
        public static List<DialogButtonItem> AddButton(DialogButtons buttons, bool escapeKeyEnabled)
        {
            List<DialogButtonItem> buttonList = new List<DialogButtonItem>();
            switch (buttons)
            {
                case DialogButtons.Ok:
                    buttonList.Add(new DialogButtonItem { Caption = Resources_Controls.btnOk, Result = DialogButtonResult.Ok });
                    break;
                case DialogButtons.OkCancel:
                    buttonList.Add(new DialogButtonItem { Caption = Resources_Controls.btnOk, Result = DialogButtonResult.Ok });
                    // Only the dismissing button gets IsCancel, and only when escapeKeyEnabled is
                    // true; Stop and OkDelete never set it.
                    buttonList.Add(new DialogButtonItem { Caption = Resources_Controls.btnCancel, Result = DialogButtonResult.Cancel, IsCancel = escapeKeyEnabled });
                    break;
                case DialogButtons.YesNo:
                    buttonList.Add(new DialogButtonItem { Caption = Resources_Controls.btnYes, Result = DialogButtonResult.Yes });
                    buttonList.Add(new DialogButtonItem { Caption = Resources_Controls.btnNo, Result = DialogButtonResult.No, IsCancel = escapeKeyEnabled });
                    break;
                case DialogButtons.YesNoCancel:
                    buttonList.Add(new DialogButtonItem { Caption = Resources_Controls.btnYes, Result = DialogButtonResult.Yes });
                    buttonList.Add(new DialogButtonItem { Caption = Resources_Controls.btnNo, Result = DialogButtonResult.No });
                    buttonList.Add(new DialogButtonItem { Caption = Resources_Controls.btnCancel, Result = DialogButtonResult.Cancel, IsCancel = escapeKeyEnabled });
                    break;
                case DialogButtons.Close:
                    buttonList.Add(new DialogButtonItem { Caption = Resources_Controls.btnClose, Result = DialogButtonResult.Close, IsCancel = escapeKeyEnabled });
                    break;
                case DialogButtons.Stop:
                    buttonList.Add(new DialogButtonItem { Caption = Resources_Controls.btnStop, Result = DialogButtonResult.Close });
                    break;
                case DialogButtons.OkDelete:
                    buttonList.Add(new DialogButtonItem { Caption = Resources_Controls.btnOk, Result = DialogButtonResult.Ok });
                    buttonList.Add(new DialogButtonItem { Caption = Resources_Controls.btnDelete, Result = DialogButtonResult.Delete });
                    break;
            }
            return buttonList;
        }

        public void OnRequestClose(object sender, EventArgs e)
        {
            ReleaseResources();
        }

        private void ModalDialogWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // viewModel is null once ReleaseResources has run, so an unload after a normal close
            // does nothing; an unload without a close request still copies Result and detaches
            // handlers here.
            if (viewModel != null)
            {
                ReleaseResources();
            }
        }

        private void ReleaseResources()
        {
            // Everything read from viewModel happens before it is nulled at the end, and Result is
            // set before Close so the blocked ShowDialog sees it on return.
            viewModel.RequestClose -= OnRequestClose;
            // A fresh delegate still removes the handler because delegates compare equal on target
            // and method.
            DialogHeader.MouseLeftButtonDown -= new MouseButtonEventHandler(DialogHeader_MouseLeftButtonDown);
            ContentRendered -= ModalDialogWindow_ContentRendered;
            Result = viewModel.DialogResult;

            Content = null;
            DataContext = null;
            Close();
            viewModel = null;
        }
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
    }
}
