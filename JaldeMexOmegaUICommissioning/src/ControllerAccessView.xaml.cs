/*
 * Code-behind for a control bound to a ControllerAccessViewModel. It limits a port text box to
 * whole numbers from 1 to 65535. It also lets the user save two embedded resources, an update file
 * and its signature, through two save dialogs shown one after the other.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JaldeMex.Omega.UI.Commissioning.Resources;

namespace JaldeMex.Omega.UI.Commissioning
{
    /// <summary>
    /// Interaction logic for ControllerAccessView.xaml
    /// </summary>
    public partial class ControllerAccessView : UserControl
    {
        private readonly ControllerAccessViewModel vm;

        public ControllerAccessView(ControllerAccessViewModel vm)
        {
            InitializeComponent();
            this.vm = vm;
            DataContext = vm;
        }

        /// <summary>
        /// Builds the text as it would be once the typed characters replace the current selection,
        /// then cancels the input unless that text parses as 1 to 65535. For example, "6553" plus a
        /// typed "6" gives 65536, which is rejected.
        /// </summary>
        private void Port_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var box = (TextBox)sender;
            var text = box.Text.Remove(box.SelectionStart, box.SelectionLength).Insert(box.SelectionStart, e.Text);
            e.Handled = !(int.TryParse(text, out var value) && value > 0 && value <= 65535);
        }

        /// <summary>
        /// The second dialog is shown after the first copy finishes, and it appears even if the
        /// first dialog was cancelled. File.Create overwrites any existing file at the chosen path.
        /// </summary>
        private async void GetControllerUpdate_Click(object sender, RoutedEventArgs e)
        {
            var fileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = Resources_Commissioning.txtControllerUpdateFileType + " (*.lmup)|*.lmup",
                FileName = "unlock_update.lmup"
            };

            if (fileDialog.ShowDialog() == true)
            {
                // Each resource comes back as a fresh stream, which is disposed here together with
                // the target file.
                using (var file = File.Create(fileDialog.FileName))
                using (var update = ControllerAccessViewModel.GetControllerUpdate())
                {
                    await update.CopyToAsync(file);
                }
            }

            e.Handled = true;

            fileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = Resources_Commissioning.txtControllerUpdateFileType + " (*.sig)|*.sig",
                FileName = "unlock_update_signature.sig"
            };

            if (fileDialog.ShowDialog() == true)
            {
                using (var file = File.Create(fileDialog.FileName))
                using (var update = ControllerAccessViewModel.GetControllerUpdateSignature())
                {
                    await update.CopyToAsync(file);
                }
            }

            e.Handled = true;
        }
    }
}
