using System.Threading.Tasks;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Services.Standalone;
using JaldeMex.Omega.Services.Standalone.EtsManagement;
using JaldeMex.Omega.UI.Validation.Tools.IdentifyDevice;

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
        /// user picks one in the programming-mode identification's dialog; false only when the user
        /// cancels that choice.
        /// </summary>
        public static async Task<bool> GetOrInitializeInterfaceAsync()
        {
            EtsManager.Instance.KillAllETSProcesses();
            if (InterfaceHelper.SelectedInterface != null)
            {
                return true;
            }

            InterfaceHelper.SelectedInterface = await Task.Run(InterfaceHelper.SelectInterface);
            return InterfaceHelper.SelectedInterface != null || ProgModeIdentificationViewModel.ShowInterfaceSelectionModal() != DialogButtonResult.Cancel;
        }
    }
}
