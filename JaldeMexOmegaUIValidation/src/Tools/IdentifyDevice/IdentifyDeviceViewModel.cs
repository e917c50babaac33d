/*
 * The constructor loads the identification record saved for the current installation and builds
 * the three sub-tool view models from it, which then live as long as this view model. When nothing
 * is saved, each sub-tool starts empty and the line tool starts at "1.1". OpenTool,
 * OpenToolCommand and BackCommand only change SelectedViewModel, whose setter ends the bus tool's
 * listening. SaveCurrentData gathers each sub-tool's findings and the shown tool and writes them
 * back under the same blob id the constructor reads.
 */
using System.Windows.Input;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.ProjectManagement;
using JaldeMex.Omega.Services.ProjectManagement.UiState;
using JaldeMex.Omega.UI.Validation.Model;
using JaldeMex.Omega.UI.Validation.Tools.IdentifyDevice.Model;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Validation.Tools.IdentifyDevice
{
    /// <summary>
    /// The identification tool: a choice of three ways to find a device (programming mode on a
    /// line, telegrams on the bus, an individual address), the chosen one shown in SelectedViewModel.
    /// What each found is saved with the project and restored when the screen opens again.
    /// </summary>
    public class IdentifyDeviceViewModel : NotifyPropertyChangedBase
    {
        private readonly Installation installation;
        private readonly string projectName;
        private object selectedViewModel;
        private ICommand openToolCommand;
        private ICommand backCommand;

        public IdentifyDeviceViewModel()
        {
            installation = ProjectManagerService.CurrentProject.Installation;
            var data = (IdentifyDeviceDto)ProjectManagerService.GetBlob<IdentifyDeviceDto>(installation, BlobIdentifiers.GetValidationIdentifyDevBlobId());
            // A name from the saved record wins over the current project's, and SaveCurrentData
            // later compares against this captured value.
            projectName = data?.ProjectName ?? ProjectManagerService.CurrentProject.Project.ProjectName;

            // "1.1" is only the starting line when no record exists; a saved LineScanned replaces
            // it.
            ProgModeIdentificationViewModel = new ProgModeIdentificationViewModel(data?.LineScanned ?? "1.1", data?.ProgMoDevices);
            BusMessagesIdentificationViewModel = new BusMessagesIdentificationViewModel(installation, data?.BusMessagesDevices);
            IndividualAddressCheckViewModel = new IndividualAddressCheckViewModel(installation, data?.IndividualDevice);
        }

        public ProgModeIdentificationViewModel ProgModeIdentificationViewModel { get; }
        public BusMessagesIdentificationViewModel BusMessagesIdentificationViewModel { get; }
        public IndividualAddressCheckViewModel IndividualAddressCheckViewModel { get; }

        /// <summary>
        /// The sub-tool shown; null shows the choice of sub-tools. Leaving the bus messages tool
        /// stops its listening.
        /// </summary>
        public object SelectedViewModel
        {
            get => selectedViewModel;
            set
            {
                // This is a reference comparison on object, so every value except the bus tool
                // instance calls LeaveView, including null and a repeat of another tool, even when
                // the bus tool was not shown.
                if (value != BusMessagesIdentificationViewModel)
                {
                    BusMessagesIdentificationViewModel.LeaveView();
                }
                selectedViewModel = value;
                OnPropertyChanged(nameof(SelectedViewModel));
            }
        }

        /// <summary>
        /// Created on first use; opening through this command always passes fromWizard as false.
        /// </summary>
        public ICommand OpenToolCommand => openToolCommand ??= new DelegateCommand<DiagnosticToolType>(tool => OpenTool(tool));

        /// <summary>
        /// Setting null goes through the SelectedViewModel setter, so going back also stops the bus
        /// tool's listening.
        /// </summary>
        public ICommand BackCommand => backCommand ??= new DelegateCommand(() => SelectedViewModel = null);

        /// <summary>
        /// Shows the sub-tool; any other value shows the choice.
        /// </summary>
        public void OpenTool(DiagnosticToolType tool, bool fromWizard = false)
        {
            switch (tool)
            {
                case DiagnosticToolType.IdentificationLine:
                    // Only the line tool is told whether the wizard opened it; the flag is set
                    // before the switch, so it is already in place when the view is shown.
                    ProgModeIdentificationViewModel.OpenedFromWizard = fromWizard;
                    SelectedViewModel = ProgModeIdentificationViewModel;
                    break;
                case DiagnosticToolType.IdentificationBus:
                    SelectedViewModel = BusMessagesIdentificationViewModel;
                    break;
                case DiagnosticToolType.IdentificationIndividual:
                    SelectedViewModel = IndividualAddressCheckViewModel;
                    break;
                default:
                    // Identification, None and every other tool type fall here and show the choice
                    // of sub-tools.
                    SelectedViewModel = null;
                    break;
            }
        }

        /// <summary>
        /// Saves what the sub-tools found, unless another project was opened since.
        /// </summary>
        public void SaveCurrentData()
        {
            // Each call compares again, so a project switched while this screen was open leaves
            // the other project's record untouched.
            if (projectName != ProjectManagerService.CurrentProject.Project.ProjectName)
            {
                return;
            }

            var data = new IdentifyDeviceDto
            {
                ProjectName = projectName,
                SelectedTool = SelectedViewModel is ProgModeIdentificationViewModel ? DiagnosticToolType.IdentificationLine
                    : SelectedViewModel is BusMessagesIdentificationViewModel ? DiagnosticToolType.IdentificationBus
                    : SelectedViewModel is IndividualAddressCheckViewModel ? DiagnosticToolType.IdentificationIndividual
                    : DiagnosticToolType.Identification,
                LineScanned = ProgModeIdentificationViewModel.LineToScan,
                ProgMoDevices = ProgModeIdentificationViewModel.GetFoundDevices(),
                BusMessagesDevices = BusMessagesIdentificationViewModel.GetFoundDevices(),
                IndividualDevice = IndividualAddressCheckViewModel.Device
            };
            // The blob id matches the one read in the constructor, so the next instance for this
            // installation restores these values.
            ProjectManagerService.SaveBlob(installation, BlobIdentifiers.GetValidationIdentifyDevBlobId(), data);
        }
    }
}
