using System.Threading.Tasks;
using System.Windows;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Services.Standalone;
using JaldeMex.Omega.Services.Standalone.EtsManagement;
using JaldeMex.Omega.Services.Standalone.NetworkInterfaces;
using JaldeMex.Omega.UI.Validation.Resources;

namespace JaldeMex.Omega.UI.Validation.Helpers
{
    /// <summary>
    /// The bus interface the identification tools use, chosen as the programming-mode
    /// identification chooses it.
    /// </summary>
    public static class InterfaceSelectionHelper
    {
        /// <summary>
        /// ETS is ended first. With no interface selected, the only one found is taken, else the
        /// user picks one; false only when the user cancels that choice.
        /// </summary>
        public static async Task<bool> GetOrInitializeInterfaceAsync()
        {
            EtsManager.Instance.KillAllETSProcesses();
            if (InterfaceHelper.SelectedInterface != null)
            {
                return true;
            }

            InterfaceHelper.SelectedInterface = await Task.Run(InterfaceHelper.SelectInterface);
            return InterfaceHelper.SelectedInterface != null || ShowInterfaceSelectionModal() != DialogButtonResult.Cancel;
        }

        private static DialogButtonResult ShowInterfaceSelectionModal()
        {
            InterfaceModal modal = new InterfaceModal();
            ModalDialogWindow dialog = new ModalDialogWindow(Application.Current.MainWindow, modal, true, Resources_Validation.titleSelectInterface);
            modal.interfaceModalViewModel.OnButtonClicked += dialog.OnRequestClose;
            dialog.ShowDialog(true);

            DialogButtonResult result = modal.interfaceModalViewModel.DialogResult;
            if (result == DialogButtonResult.OK || result == DialogButtonResult.Next)
            {
                InterfaceHelper.SelectedInterface = modal.interfaceModalViewModel.SelectedInterface;
            }

            return result;
        }
    }
}
