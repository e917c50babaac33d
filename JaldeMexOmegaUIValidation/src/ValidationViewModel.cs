/*
 * Tracks which diagnostic tool the validation screen shows and stores that choice per
 * installation. The constructor subscribes to tool-open messages, creates the three tool view
 * models and the wizard, then restores the last tool from a stored blob. Dispose writes each
 * tool's data and the current tool back, then unsubscribes. A tool is chosen either through the
 * view's command, where choosing the open tool again closes it, or through wizard messages, which
 * also reset the chosen identification page or start a bus scan. The shown tool is held twice: as
 * the SelectedViewModel object and as the selectedTool enum.
 */
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.Events;
using JaldeMex.Omega.Services.ProjectManagement;
using UiState = JaldeMex.Omega.Services.ProjectManagement.UiState;
using JaldeMex.Omega.Services.Standalone;
using JaldeMex.Omega.Services.Standalone.NetworkInterfaces;
using JaldeMex.Omega.UI.Validation.Event;
using JaldeMex.Omega.UI.Validation.Model;
using JaldeMex.Omega.UI.Validation.Tools.IdentifyDevice;
using JaldeMex.Omega.UI.Validation.Tools.ScanBusDevices;
using JaldeMex.Omega.UI.Validation.Tools.ScanBusMessages;
using JaldeMex.Omega.UI.Validation.Wizard;
using JaldeMex.Omega.UI.Validation.Wizard.Model;
using System;
using System.Windows;
using System.Windows.Input;
using ModalDialogWindow = JaldeMex.Omega.Common.Controls.ModalDialogWindow;

namespace JaldeMex.Omega.UI.Validation;

internal class ValidationViewModel : NotifyPropertyChangedBase, IDisposable
{
    /// <summary>
    /// Read once in the constructor, so loading and saving the blob both use this same
    /// installation.
    /// </summary>
    private readonly Welsaria.Omega.Core.Model.Installation installation;
    /// <summary>
    /// Kept so that Dispose can remove the OpenTool subscription made in the constructor.
    /// </summary>
    private readonly Subscription<OpenToolEventMessage> toolSelectionToken;
    private object selectedViewModel;
    /// <summary>
    /// Name of the project the stored state belongs to. SaveDataToBlob compares it with the current
    /// project's name before writing anything.
    /// </summary>
    private string projectName;

    /// <summary>
    /// The tool view model the view displays. Null means no tool is open. Every set raises a change
    /// notification, even when the value is unchanged.
    /// </summary>
    public object SelectedViewModel
    {
        get => selectedViewModel;
        set
        {
            selectedViewModel = value;
            OnPropertyChanged(nameof(SelectedViewModel));
        }
    }

    /// <summary>
    /// Created on first use. The command parameter is the DiagnosticToolType to open, and it is
    /// passed on to SelectTool.
    /// </summary>
    public ICommand SelectToolCommand =>
        selectToolCommand ??=
            new DelegateCommand<DiagnosticToolType>(SelectedToolExecute);

    private readonly ScanBusDevicesViewModel scanBusDevicesViewModel;
    private readonly IdentifyDeviceViewModel identifyDeviceViewModel;
    private readonly ScanBusMessagesViewModel scanBusMessagesViewModel;
    private WizardControlViewModel wizardControlViewModel;

    public WizardControlViewModel WizardControlViewModel
    {
        get => wizardControlViewModel;
        set
        {
            wizardControlViewModel = value;
            OnPropertyChanged(nameof(WizardControlViewModel));
        }
    }

    private ICommand selectToolCommand;
    /// <summary>
    /// Last tool chosen through SelectTool. It is compared with the next choice so that choosing
    /// the same tool twice closes it.
    /// </summary>
    private DiagnosticToolType selectedTool;
    private ICommand selectInterface;

    public ICommand SelectInterface => selectInterface ??=
        new DelegateCommand(SelectInterfaceExecute);

    private void SelectInterfaceExecute()
    {
        ShowInterfaceSelectionModal();
    }

    /// <summary>
    /// ShowDialog blocks until the modal's button handler closes it. The chosen interface is
    /// applied only when the result is OK or Next.
    /// </summary>
    private static void ShowInterfaceSelectionModal()
    {
        var interfaceModal = new InterfaceModal();

        // Create modal
        var modalDialog = new ModalDialogWindow(Application.Current.MainWindow, interfaceModal,
            true, Validation.Resources.Resources_Validation.titleSelectInterface);

        // ShowDialog returns only after this handler has run.
        interfaceModal.interfaceModalViewModel.OnButtonClicked += modalDialog.OnRequestClose;
        modalDialog.ShowDialog(true);

        if (interfaceModal.interfaceModalViewModel.DialogResult == Common.Controls.DialogButtonResult.OK || interfaceModal.interfaceModalViewModel.DialogResult == Common.Controls.DialogButtonResult.Next)
        {
            InterfaceHelper.SelectedInterface = interfaceModal.interfaceModalViewModel.SelectedInterface;
        }
    }

    /// <summary>
    /// Runs from the view's Unloaded handler. It saves first, then removes the subscription.
    /// </summary>
    public void Dispose()
    {
        SaveDataToBlob();
        EventAggregator.Instance.UnSubscribe(toolSelectionToken);
    }

    /// <summary>
    /// The installation must be read, and all three tool view models created, before
    /// RetrieveDataFromBlob runs, because it reads the blob for that installation and assigns one
    /// of those view models.
    /// </summary>
    public ValidationViewModel()
    {
        installation = ProjectManagerService.CurrentProject.Installation;

        toolSelectionToken = EventAggregator.Instance.Subscribe<OpenToolEventMessage>(OpenTool);
        scanBusDevicesViewModel = new ScanBusDevicesViewModel();
        identifyDeviceViewModel = new IdentifyDeviceViewModel();
        scanBusMessagesViewModel = new ScanBusMessagesViewModel();
        WizardControlViewModel = new WizardControlViewModel();

        RetrieveDataFromBlob();
    }

    /// <summary>
    /// Derives the enum to save from the object on display, not from selectedTool. An
    /// identification sub-page makes the value more specific; for example, IdentifyDeviceViewModel
    /// showing ProgModeIdentificationViewModel gives IdentificationLine. Any other object,
    /// including null, gives None.
    /// </summary>
    private DiagnosticToolType GetEnumFromViewModel()
    {
        var tool = DiagnosticToolType.None;
        if (selectedViewModel is ScanBusMessagesViewModel)
        {
            tool = DiagnosticToolType.BusMonitoring;
        }

        if (selectedViewModel is ScanBusDevicesViewModel)
        {
            tool = DiagnosticToolType.ScanLine;
        }

        if (selectedViewModel is IdentifyDeviceViewModel identifyDevice)
        {
            tool = DiagnosticToolType.Identification;
            if (identifyDevice.SelectedViewModel is BusMessagesIdentificationViewModel)
            {
                tool = DiagnosticToolType.IdentificationBus;
            }

            if (identifyDevice.SelectedViewModel is IndividualAddressCheckViewModel)
            {
                tool = DiagnosticToolType.IdentificationIndividual;
            }

            if (identifyDevice.SelectedViewModel is ProgModeIdentificationViewModel)
            {
                tool = DiagnosticToolType.IdentificationLine;
            }
        }

        return tool;
    }

    private void RetrieveDataFromBlob()
    {
        var dto = ProjectManagerService.GetBlob<ValidationDto>(installation,
            UiState.BlobIdentifiers.GetValidationSelectedToolBlobId());

        // No stored state yet, so the state is tied to the project that is open now.
        if (dto == null) //new project
        {
            projectName = ProjectManagerService.CurrentProject.Project.ProjectName;
            return;
        }

        var validationDto = (ValidationDto)dto;
        projectName = validationDto.ProjectName;

        // Every identification value shows the same view model. The exact value is passed on so
        // that it reopens the matching sub-page. Any value not listed here throws.
        switch (validationDto.Tool)
        {
            case DiagnosticToolType.ScanLine:
                SelectedViewModel = scanBusDevicesViewModel;
                break;
            case DiagnosticToolType.Identification:
            case DiagnosticToolType.IdentificationLine:
            case DiagnosticToolType.IdentificationIndividual:
            case DiagnosticToolType.IdentificationBus:
                SelectedViewModel = identifyDeviceViewModel;
                identifyDeviceViewModel.OpenTool(validationDto.Tool);
                break;
            case DiagnosticToolType.BusMonitoring:
                SelectedViewModel = scanBusMessagesViewModel;
                break;
            case DiagnosticToolType.None:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Does nothing when no project is open. It also does nothing if the open project's name
    /// differs from projectName, so this view's state is not written once another project has
    /// become current.
    /// </summary>
    private void SaveDataToBlob()
    {
        if (ProjectManagerService.CurrentProject == null)
        {
            return;
        }

        if (ProjectManagerService.CurrentProject.Project == null ||
            ProjectManagerService.CurrentProject.Project.ProjectName != projectName)
        {
            return;
        }

        // Each tool stores its own data before the chosen tool is recorded.
        identifyDeviceViewModel.SaveCurrentData();
        scanBusDevicesViewModel.SaveCurrentData();
        scanBusMessagesViewModel.SaveCurrentData();

        var dto = new ValidationDto
        {
            ProjectName = ProjectManagerService.CurrentProject.Project.ProjectName,
            Tool = GetEnumFromViewModel()
        };

        ProjectManagerService.SaveBlob(installation,
            UiState.BlobIdentifiers.GetValidationSelectedToolBlobId(), dto);
    }

    private void SelectedToolExecute(DiagnosticToolType tool)
    {
        SelectTool(tool);
    }

    /// <summary>
    /// Choosing the current tool again closes it: ScanLine then ScanLine shows
    /// scanBusDevicesViewModel, then sets it to null and sets selectedTool to None. fromWizard is
    /// true only when the call comes from a wizard message.
    /// </summary>
    private void SelectTool(DiagnosticToolType tool, bool fromWizard = false)
    {
        if (selectedTool == tool)
        {
            SelectedViewModel = null;
            selectedTool = DiagnosticToolType.None;
            return;
        }

        switch (tool)
        {
            case DiagnosticToolType.None:
                SelectedViewModel = null;
                break;
            case DiagnosticToolType.ScanLine:
                SelectedViewModel = scanBusDevicesViewModel;
                break;
            // Clearing the sub-page leaves the identification view with no specific check open.
            case DiagnosticToolType.Identification:
                SelectedViewModel = identifyDeviceViewModel;
                identifyDeviceViewModel.SelectedViewModel = null;
                break;
            case DiagnosticToolType.IdentificationLine:
                SelectedViewModel = identifyDeviceViewModel;
                identifyDeviceViewModel.OpenTool(tool, fromWizard);
                break;
            case DiagnosticToolType.IdentificationIndividual:
                SelectedViewModel = identifyDeviceViewModel;
                identifyDeviceViewModel.OpenTool(tool, fromWizard);
                break;
            case DiagnosticToolType.IdentificationBus:
                SelectedViewModel = identifyDeviceViewModel;
                identifyDeviceViewModel.OpenTool(tool, fromWizard);
                break;
            case DiagnosticToolType.BusMonitoring:
                // Tells the bus monitor whether the wizard opened it.
                scanBusMessagesViewModel.OpenedFromWizard = fromWizard;
                SelectedViewModel = scanBusMessagesViewModel;
                break;
            default:
                // An unlisted value throws here, before selectedTool is updated, so both the view
                // model and the enum stay as they were.
                throw new ArgumentOutOfRangeException();
        }

        selectedTool = tool;
    }

    /// <summary>
    /// Handles OpenToolEventMessage from the wizard. The resets and the scan start below run even
    /// when SelectTool has just closed the tool because it was already open.
    /// </summary>
    private void OpenTool(OpenToolEventMessage message)
    {
        SelectTool(message.Tool, true);

        if (message.Tool == DiagnosticToolType.IdentificationLine)
        {
            // Each identification value resets its own sub-page's state through CleanOnBack.
            identifyDeviceViewModel.ProgModeIdentificationViewModel.CleanOnBack();
        }

        if (message.Tool == DiagnosticToolType.IdentificationBus)
        {
            identifyDeviceViewModel.BusMessagesIdentificationViewModel.CleanOnBack();
        }
        
        if (message.Tool == DiagnosticToolType.IdentificationIndividual)
        {
            identifyDeviceViewModel.IndividualAddressCheckViewModel.CleanOnBack();
        }

        // The bus scan starts only if the scan view model reports that it can start.
        if (message.Tool == DiagnosticToolType.BusMonitoring && scanBusMessagesViewModel.StartScanCanExecute())
        {
            scanBusMessagesViewModel.StartScanBusWork();
        }
    }
}
