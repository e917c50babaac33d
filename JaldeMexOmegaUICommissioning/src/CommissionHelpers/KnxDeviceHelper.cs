/*
 * Drives commissioning, test configuration and unloading of bus devices for the commissioning
 * screen, and fills a device view model from a core bus device. CommissionDeviceAsync picks a KNX
 * (S-Mode) or Modbus configurator from the device's bus type and, for KNX, waits for an ETS launch
 * task and for the configurator to become ready. It then hands off to Commission or Unload. Both
 * report progress through TempProgress_ProgressChanged, which turns step names into UI text via
 * GetActionTextFromSirlan. With multiple commissioning, it recurses into the next device by
 * IndexForCommissioning. Every failure path ends in CommonFunctionsHelper.ApplyFailureOnDevice.
 */
using NLog;
using Welsaria.Omega.Core.Configuration.Modbus;
using Welsaria.Omega.Core.Configuration.SMode;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.Controllers;
using JaldeMex.Omega.Services.Standalone;
using JaldeMex.Omega.Services.Standalone.EtsManagement;
using JaldeMex.Omega.UI.Commissioning.Resources;
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using Welsaria.Omega.Core.Configuration.Ets;
using Application = System.Windows.Application;

namespace JaldeMex.Omega.UI.Commissioning.CommissionHelpers
{
    /// <summary>
    /// Helper class for KNX device commissioning operations.
    /// </summary>
    public static class KnxDeviceHelper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// ARGB hex color strings; they are turned into brushes with
        /// ColorConverter.ConvertFromString when a device's progress color is set.
        /// </summary>
        private const string ZallanexGrey = "#FF9FA0A4";
        private const string ZallanexGreen = "#FF4FA600";
        private const string ZallanexOrange = "#FFF4A100";
        private const string ZallanexRed = "#FFEB5B25";

        /// <summary>
        /// Commissions a device asynchronously.
        /// </summary>
        public static async Task CommissionDeviceAsync(CommissioningViewModel commissioningVM, DeviceViewModel device, Welsaria.Omega.Core.Model.Installation installation, bool withParameters, bool multipleCommissioning, bool forTesting, bool forUnload, bool clearProject = true, Task etsLaunch = null, bool justApp = false)
        {
            // Resets the device's UI state before the run. ActionText starts from the action
            // stored at 0, when the action collection is not empty.
            device.HyperlinkVisible = false;
            if (device.Actions.Count > 0)
            {
                device.ActionText = device.Actions[0];
            }

            device.ActionText2 = "";
            device.IsBeingCommissioned = true;
            // A fresh token source is created on each run. The readiness loop, the configurators
            // and WaitForNext all observe its token, so cancelling it stops whichever stage is
            // running.
            device.CancellationToken = new CancellationTokenSource();

            // The device is logged only when it has both a name and a reference; otherwise the run
            // continues silently.
            if (device.WelsariaDevice != null && device.WelsariaDevice.Name != null && device.WelsariaDevice.Reference != null)
            {
                logger.Info("CommissionDevice - device: " + device.WelsariaDevice.Name + "Reference: " + device.WelsariaDevice.Reference?.ToString());
            }
            SModeConfigurator smodeConfigurator = null;
            ModbusConfigurator modbusConfigurator = null;

            bool withIndividualAddress = false;

            // The bus type selects at most one configurator. KNX gets an SModeConfigurator and
            // Modbus gets a ModbusConfigurator. Any other bus type, such as IP controllers, leaves
            // both null and relies on ControllerData later.
            if (device.WelsariaDevice?.BusType == BusType.KNX)
            {
                // The individual address is only written when the device is still unaddressed and
                // the caller did not ask for the application only (justApp). An already addressed
                // KNX device keeps its address.
                if (!justApp && device.WelsariaDevice.BusState == BusDeviceBusState.Unaddressed)
                {
                    withIndividualAddress = true;
                }

                smodeConfigurator = new SModeConfigurator(device.WelsariaDevice);
            }
            else if (device.WelsariaDevice?.BusType == BusType.MODBUS)
            {
                modbusConfigurator = new ModbusConfigurator(device.WelsariaDevice);
            }

            // The ETS wait and readiness check apply only to real KNX runs; test runs and Modbus
            // devices skip straight to commissioning or unloading.
            if (!forTesting && smodeConfigurator != null)
            {
                if (etsLaunch != null)
                {
                    // Adds an interface-switch step under a key one above the current last key, so
                    // the action history stays ordered, and shows it while the ETS launch task is
                    // awaited.
                    device.Actions.Add(device.Actions.Last().Key + 1, Resources_Commissioning.txtInterfaceSwitch);
                    device.ActionText = Resources_Commissioning.txtInterfaceSwitch;

                    try
                    {
                        await etsLaunch;
                    }
                    catch (EtsLaunchFailedException)
                    {
                        // When ETS fails to launch, the error is appended as a new action and the
                        // device is marked failed. The early return skips commissioning and the
                        // multiple-commissioning chain for the rest of the selection.
                        device.Actions.Add(device.Actions.Last().Key + 1, Resources_Commissioning.error + ": " + Resources_Commissioning.msgErrorEtsLaunchFailed);
                        device.ActionText = device.Actions.Last().Value;
                        CommonFunctionsHelper.ApplyFailureOnDevice(device, smodeConfigurator);
                        return;
                    }
                }

                if (smodeConfigurator != null)
                {
                    bool isReady = false;
                    // Polls readiness up to 20 times, waiting 10 000 ms after each attempt that is
                    // not ready. Example: a configurator that never becomes ready costs 20
                    // attempts and 20 delays, about 200 seconds. Cancellation is only checked
                    // between attempts, not during a delay.
                    for (int i = 0; i < 20 && !isReady && !device.CancellationToken.Token.IsCancellationRequested; i++)
                    {
                        try
                        {
                            // An exception from IsReadyAsync is logged and counted as not ready,
                            // so a transient failure just consumes one attempt.
                            isReady = await smodeConfigurator.IsReadyAsync();
                        }
                        catch (Exception ex)
                        {
                            logger.Error("exception inside IsreadyAsync(): " + ex.ToString());
                        }

                        if (isReady) continue;
                        await Task.Delay(10000);
                    }

                    if (isReady)
                    {
                        logger.Info("((SModeConfigurator) conf).IsReady, as expected");
                    }
                    else
                    {
                        logger.Info("(SMode)Configurator is not ready, which was not expected");
                        // After all attempts fail (or cancellation ends the loop early), the
                        // device shows the ETS-not-ready status and is marked failed without
                        // commissioning.
                        CommonFunctionsHelper.UpdateActionText(device, Resources_Commissioning.statusErrorEtsNotReady, Resources_Commissioning.statusErrorEtsNotReady, "");
                        CommonFunctionsHelper.ApplyFailureOnDevice(device, smodeConfigurator);
                        return;
                    }
                }
            }

            // Unload path. With multiple commissioning it recurses into the device whose
            // IndexForCommissioning is one higher, again with forUnload true. The chain ends when
            // no such device exists or when a device sets FlagAllCommissioningCancelled.
            if (forUnload)
            {
                await Unload(commissioningVM, device, installation, smodeConfigurator, multipleCommissioning);
                if (multipleCommissioning && !device.FlagAllCommissioningCancelled)
                {
                    var deviceNext = commissioningVM.SelectedDevices.FirstOrDefault(x => x.IndexForCommissioning == device.IndexForCommissioning + 1);
                    if (deviceNext != null)
                    {
                        await CommissionDeviceAsync(commissioningVM, deviceNext, installation, withParameters, true, forTesting, true, clearProject);
                    }
                }
            }
            else
            {
                // Commission handles its own exceptions, so the chain below continues even after
                // this device fails, unless FlagAllCommissioningCancelled is set.
                await Commission(commissioningVM, device, installation, smodeConfigurator, modbusConfigurator, withIndividualAddress, withParameters, forTesting, multipleCommissioning, clearProject, etsLaunch);
                if (multipleCommissioning && !device.FlagAllCommissioningCancelled)
                {
                    var deviceNext = commissioningVM.SelectedDevices.FirstOrDefault(x => x.IndexForCommissioning == device.IndexForCommissioning + 1);
                    if (deviceNext != null)
                    {
                        // The next device becomes the selected one before it is processed, so the
                        // UI follows the chain.
                        commissioningVM.SelectedDeviceToCommission = deviceNext;
                        // A next device with controller data is commissioned directly through
                        // ControllerHelper rather than recursively. The chain then jumps to index
                        // + 2. Example: from index 3, index 4 is the controller and recursion
                        // resumes at index 5, whether or not the controller succeeded.
                        if (deviceNext.ControllerData != null)
                        {
                            if (await ControllerHelper.CommissionControllerAsync(deviceNext, installation))
                            {
                                commissioningVM.ApplyDeviceIsCommissioned(deviceNext);
                            }

                            var deviceNext2 = commissioningVM.SelectedDevices.FirstOrDefault(x => x.IndexForCommissioning == device.IndexForCommissioning + 2);
                            if (deviceNext2 != null)
                            {
                                commissioningVM.SelectedDeviceToCommission = deviceNext2;
                                await CommissionDeviceAsync(commissioningVM, deviceNext2, installation, withParameters, true, forTesting, false, clearProject, justApp: justApp);
                            }
                        }
                        else
                        {
                            // Recursion is awaited, so a whole selection is processed one device
                            // at a time, each finishing its successors before returning.
                            await CommissionDeviceAsync(commissioningVM, deviceNext, installation, withParameters, true, forTesting, false, clearProject, justApp: justApp);
                        }
                    }
                }
            }

            // Cleared only after the recursive chain returns. TempProgress_ProgressChanged ignores
            // reports once this flag is false.
            device.IsBeingCommissioned = false;
        }

        /// <summary>
        /// Performs the actual commissioning process.
        /// </summary>
        private static async Task Commission(CommissioningViewModel commissioningVM, DeviceViewModel device, Welsaria.Omega.Core.Model.Installation installation, SModeConfigurator smodeConfigurator, ModbusConfigurator modbusConfigurator, bool withIndividualAddress, bool withParameters, bool forTesting, bool multipleCommissioning, bool clearProject, Task etsLaunch = null)
        {
            try
            {
                // Progress<T> posts its callbacks to the synchronization context captured when it
                // is constructed. Controller devices get no handler because their progress is not
                // reported through this object.
                var progress = new Progress<Tuple<SModeConfigurator.ProgressStep, int>>();
                if (device.ControllerData == null)
                {
                    progress.ProgressChanged += (sender, e) => TempProgress_ProgressChanged(sender, e, device);
                }

                logger.Info("Sirlan API call : Configure operation started");
                // The branch order sets precedence: test mode first, then controller devices, then
                // KNX configuration, then Modbus. The test run passes true plus clearProject to
                // ConfigureForTestingAsync.
                if (forTesting)
                {
                    await smodeConfigurator.ConfigureForTestingAsync(device.CancellationToken.Token, progress, true, clearProject);
                }
                else if (device.ControllerData != null)
                {
                    if (await ControllerHelper.CommissionControllerAsync(device, installation))
                    {
                        commissioningVM.ApplyDeviceIsCommissioned(device);
                    }
                }
                else if (smodeConfigurator != null)
                {
                    // Runs the S-Mode configuration, writing the individual address and/or
                    // parameters as requested. The third argument is fixed to false.
                    await smodeConfigurator.ConfigureAsync(withIndividualAddress, withParameters, false, device.CancellationToken.Token, progress);
                }
                else if (modbusConfigurator != null)
                {
                    // For Modbus the method only awaits the device's WaitForNext with the run's
                    // token. The success handling below then treats it as commissioned.
                    await device.WaitForNext(device.CancellationToken.Token);
                }
                logger.Info("Sirlan API call : Configure operation ended");

                // Success handling is for non-controller devices only; a controller's success was
                // already applied inside the controller branch.
                if (device.ControllerData == null)
                {
                    if (forTesting)
                    {
                        // A successful test only colors the progress green and sets a status. It
                        // does not apply success to the configurator and does not mark the device
                        // commissioned.
                        var color = (Color)ColorConverter.ConvertFromString(ZallanexGreen);
                        device.ProgressColor = new SolidColorBrush(color);
                        device.ConfigurationStatus = "tested successfully";
                    }
                    else
                    {
                        // A real commission forces the progress to 100 and shows the commissioned
                        // text with the device address. It then applies success on whichever
                        // configurator was used.
                        device.Progress = 100;
                        CommonFunctionsHelper.UpdateActionText(device, string.Format(Resources_Commissioning.deviceCommissioned, device.Address), "", "");
                        if (smodeConfigurator != null)
                        {
                            smodeConfigurator.ApplySuccess();
                        }
                        else if (modbusConfigurator != null)
                        {
                            modbusConfigurator.ApplySuccess();
                        }

                        // An address-only run leaves the device marked as addressed but not
                        // commissioned, with a green bar and the configured status. Full runs go
                        // through the view model's commissioned handling instead.
                        if (device.AddressOnly)
                        {
                            device.IsAddressedButNotCommissioned = true;
                            var color = (Color)ColorConverter.ConvertFromString(ZallanexGreen);
                            device.ProgressColor = new SolidColorBrush(color);
                            device.ConfigurationStatus = Resources_Commissioning.configured;
                        }
                        else
                        {
                            commissioningVM.ApplyDeviceIsCommissioned(device);
                        }
                    }
                }
            }
            catch (CommunicationException ex)
            {
                // Each handler below passes UpdateActionText a short message and a longer one
                // carrying exception details. It then marks the device failed with the KNX
                // configurator. The more specific exception types are listed before the general
                // Exception handler, which takes anything not matched above.
                CommonFunctionsHelper.UpdateActionText(device,
                    "Exception while commissioning : The remote ETS service is unavailable. ETS should be restarted.",
                    "Exception while commissioning : The remote ETS service is unavailable. ETS should be restarted." + ex.ToString(), "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, smodeConfigurator);
            }
            catch (DeviceEditingLockedException ex)
            {
                CommonFunctionsHelper.UpdateActionText(device,
                    "Exception while commissioning : The device is locked in ETS. ETS should be restarted.",
                    "Exception while commissioning : The device is locked in ETS. ETS should be restarted. " + ex.ToString(), "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, smodeConfigurator);
            }
            catch (H2PNotFoundException ex)
            {
                CommonFunctionsHelper.UpdateActionText(device,
                    Resources_Commissioning.statusErrorH2pNotFound,
                    Resources_Commissioning.statusErrorH2pNotFound + " H2P : " + ex.H2P + " \n Error : " + ex.Message, "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, smodeConfigurator);
            }
            catch (DeviceNotFoundException ex)
            {
                CommonFunctionsHelper.UpdateActionText(device,
                    "Exception while commissioning : The device could not be found. This exception is unexpected and should not have happened.",
                    "Exception while commissioning : The device could not be found. This exception is unexpected and should not have happened." + ex.ToString(), "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, smodeConfigurator);
            }
            catch (FormatException ex)
            {
                CommonFunctionsHelper.UpdateActionText(device,
                    "Exception while commissioning : FormatException, The value to be set is not within the valid range of this parameter instance. This is not recoverable, the catalog of eConfigure and ETS do not match.",
                    "Exception while commissioning : FormatException, The value to be set is not within the valid range of this parameter instance. This is not recoverable, the catalog of eConfigure and ETS do not match. " + ex.ToString(), "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, smodeConfigurator);
            }
            catch (IndexOutOfRangeException ex)
            {
                CommonFunctionsHelper.UpdateActionText(device,
                    "Exception while commissioning : IndexOutOfRangeException, The value to be set is not within the valid range of this parameter instance. This is not recoverable, the catalog of eConfigure and ETS do not match.",
                    "Exception while commissioning : IndexOutOfRangeException, The value to be set is not within the valid range of this parameter instance. This is not recoverable, the catalog of eConfigure and ETS do not match." + ex.ToString(), "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, smodeConfigurator);
            }
            catch (InvalidOperationException ex)
            {
                CommonFunctionsHelper.UpdateActionText(device,
                    "Exception while commissioning : The configurator has pending operations. Wait for the configurator to finish or create a new one.",
                    "Exception while commissioning : The configurator has pending operations. Wait for the configurator to finish or create a new one. " + ex.ToString(), "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, smodeConfigurator);
            }
            catch (InvalidProjectException ex)
            {
                CommonFunctionsHelper.UpdateActionText(device,
                    "Exception while commissioning : The project is invalid. This is not recoverable, something is wrong with the way ETS was started.",
                    "Exception while commissioning : The project is invalid. This is not recoverable, something is wrong with the way ETS was started. " + ex.ToString(), "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, smodeConfigurator);
            }
            catch (BusInterfaceNotAvailableException ex)
            {
                // Unlike the other handlers, this one builds its detail text from the
                // unexpected-error resource. It also passes statusInterface2 as the third argument
                // to UpdateActionText instead of an empty string.
                CommonFunctionsHelper.UpdateActionText(device,
                    Resources_Commissioning.statusErrorInterfaceNotAvailable,
                    Resources_Commissioning.statusErrorUnexpectedError + " \n Error : " + ex.Message, Resources_Commissioning.statusInterface2);
                CommonFunctionsHelper.ApplyFailureOnDevice(device, smodeConfigurator);
            }
            catch (EtsDownloadCanceledException ex)
            {
                CommonFunctionsHelper.UpdateActionText(device,
                    Resources_Commissioning.statusErrorDownloadCancelled,
                    Resources_Commissioning.statusErrorDownloadCancelled + " \n Error : " + ex.Message, "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, smodeConfigurator);
            }
            catch (EtsDownloadFailedException ex)
            {
                CommonFunctionsHelper.UpdateActionText(device,
                    Resources_Commissioning.statusErrorDownloadFailed,
                    Resources_Commissioning.statusErrorDownloadFailed + " : " + ex.Message, "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, smodeConfigurator);
            }
            catch (OperationCanceledException ex)
            {
                CommonFunctionsHelper.UpdateActionText(device,
                    "Exception while commissioning : The download request was canceled locally.",
                    "Exception while commissioning : The download request was canceled locally. " + ex.ToString(), "");
                // For local cancellation and unexpected errors the failure falls back to the
                // Modbus configurator when there is no KNX one, so Modbus runs are also marked
                // failed.
                CommonFunctionsHelper.ApplyFailureOnDevice(device, smodeConfigurator ?? (object)modbusConfigurator);
            }
            catch (Exception ex)
            {
                CommonFunctionsHelper.UpdateActionText(device,
                    Resources_Commissioning.statusErrorUnexpectedError + " : " + ex.Message,
                    Resources_Commissioning.statusErrorUnexpectedException + "\n more info : " + ex.Message, "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, smodeConfigurator ?? (object)modbusConfigurator);
            }
        }

        /// <summary>
        /// Handles progress changes during commissioning.
        /// </summary>
        private static void TempProgress_ProgressChanged(object sender, Tuple<SModeConfigurator.ProgressStep, int> e, DeviceViewModel device)
        {
            // Reports arriving after IsBeingCommissioned was cleared are dropped, so a late
            // callback cannot overwrite the final status.
            if (device.IsBeingCommissioned)
            {
                // Progress is stored before the text is mapped because GetActionTextFromSirlan
                // reads device.Progress to decide whether the Configuration step is finished.
                device.Progress = e.Item2;
                if (e.Item1.ToString() != device.ActionText)
                {
                    var action = GetActionTextFromSirlan(device, e.Item1.ToString(), device.Progress);
                    // The text is only updated when the mapped text differs. Repeated reports for
                    // the same step then add nothing new.
                    if (device.ActionText != action)
                    {
                        CommonFunctionsHelper.UpdateActionText(device, action, "", "");
                    }
                }
            }
        }

        /// <summary>
        /// Unloads a device from the installation.
        /// </summary>
        public static async Task Unload(CommissioningViewModel commissioningVM, DeviceViewModel device, Welsaria.Omega.Core.Model.Installation installation, SModeConfigurator conf, bool multipleCommissioning, bool isAbort = false)
        {
            try
            {
                logger.Info("Sirlan API call : begin Unload operation");
                var progress = new Progress<Tuple<SModeConfigurator.ProgressStep, int>>();
                // An abort runs without a progress handler and, below, without marking the device
                // decommissioned, so only the unload call itself takes place.
                if (!isAbort)
                {
                    progress.ProgressChanged += (sender, e) => TempProgress_ProgressChanged(sender, e, device);
                }

                logger.Info("Sirlan API call : Unload operation started");
                // The unload uses the device's current cancellation token, so cancelling the run
                // also cancels the unload.
                await conf.UnloadAsync(true, device.CancellationToken.Token, progress);
                logger.Info("Sirlan API call : Unload operation ended");

                if (!isAbort)
                {
                    commissioningVM.ApplyDeviceIsDecommissioned(device);
                }
            }
            catch (CommunicationException ex)
            {
                // The handlers mirror those of Commission, each writing a short and a detailed
                // message, but they always pass null instead of a configurator to
                // ApplyFailureOnDevice. Some messages also differ, for example the H2P and bus
                // interface cases use fixed text here.
                CommonFunctionsHelper.UpdateActionText(device, "Exception while commissioning : The remote ETS service is unavailable. ETS should be restarted.", "Exception while commissioning : The remote ETS service is unavailable. ETS should be restarted. " + ex.ToString(), "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, null);
            }
            catch (DeviceEditingLockedException ex)
            {
                CommonFunctionsHelper.UpdateActionText(device, "Exception while commissioning : The device is locked in ETS. ETS should be restarted.", "Exception while commissioning : The device is locked in ETS. ETS should be restarted." + ex.ToString(), "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, null);
            }
            catch (H2PNotFoundException ex)
            {
                CommonFunctionsHelper.UpdateActionText(device, "Exception while commissioning : The H2P of the specified product is not found. This is not recoverable, the catalog of eConfigure and ETS do not match.", "Exception while commissioning : The H2P of the specified product is not found. This is not recoverable, the catalog of eConfigure and ETS do not match." + ex.ToString(), "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, null);
            }
            catch (DeviceNotFoundException ex)
            {
                CommonFunctionsHelper.UpdateActionText(device, "Exception while commissioning : The device could not be found. This exception is unexpected and should not have happened.", "Exception while commissioning : The device could not be found. This exception is unexpected and should not have happened." + ex.ToString(), "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, null);
            }
            catch (FormatException ex)
            {
                CommonFunctionsHelper.UpdateActionText(device, "Exception while commissioning : FormatException, The value to be set is not within the valid range of this parameter instance. This is not recoverable, the catalog of eConfigure and ETS do not match.", "Exception while commissioning : FormatException, The value to be set is not within the valid range of this parameter instance. This is not recoverable, the catalog of eConfigure and ETS do not match." + ex.ToString(), "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, null);
            }
            catch (IndexOutOfRangeException ex)
            {
                CommonFunctionsHelper.UpdateActionText(device, "Exception while commissioning : IndexOutOfRangeException, The value to be set is not within the valid range of this parameter instance. This is not recoverable, the catalog of eConfigure and ETS do not match.", "Exception while commissioning : IndexOutOfRangeException, The value to be set is not within the valid range of this parameter instance. This is not recoverable, the catalog of eConfigure and ETS do not match. " + ex.ToString(), "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, null);
            }
            catch (InvalidOperationException ex)
            {
                CommonFunctionsHelper.UpdateActionText(device, "Exception while commissioning : The configurator has pending operations. Wait for the configurator to finish or create a new one.", "Exception while commissioning : The configurator has pending operations. Wait for the configurator to finish or create a new one." + ex.ToString(), "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, null);
            }
            catch (InvalidProjectException ex)
            {
                CommonFunctionsHelper.UpdateActionText(device, "Exception while commissioning : The project is invalid. This is not recoverable, something is wrong with the way ETS was started.", "Exception while commissioning : The project is invalid. This is not recoverable, something is wrong with the way ETS was started." + ex.ToString(), "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, null);
            }
            catch (BusInterfaceNotAvailableException ex)
            {
                CommonFunctionsHelper.UpdateActionText(device, "Unexpected exception while commissioning : No bus interface available.", "Unexpected exception while commissioning : No bus interface available." + ex.ToString(), "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, null);
            }
            catch (EtsDownloadCanceledException ex)
            {
                CommonFunctionsHelper.UpdateActionText(device, "Unexpected exception while commissioning : The download request was canceled in ETS.", "Unexpected exception while commissioning : The download request was canceled in ETS." + ex.ToString(), "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, null);
            }
            catch (EtsDownloadFailedException ex)
            {
                CommonFunctionsHelper.UpdateActionText(device, "Unexpected exception while commissioning : The download request failed in ETS. A retry should be done, and if it fails again, ETS should be restarted.", "Unexpected exception while commissioning : The download request failed in ETS. A retry should be done, and if it fails again, ETS should be restarted." + ex.ToString(), "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, null);
            }
            catch (OperationCanceledException ex)
            {
                CommonFunctionsHelper.UpdateActionText(device, "Exception while commissioning : The download request was canceled locally.", "Exception while commissioning : The download request was canceled locally." + ex.ToString(), "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, null);
            }
            catch (Exception ex)
            {
                // Anything not matched above shows the generic unexpected commissioning message
                // with the full exception text appended.
                CommonFunctionsHelper.UpdateActionText(device, Resources_Commissioning.unexpectedCommissioningException, Resources_Commissioning.unexpectedCommissioningException + ex.ToString(), "");
                CommonFunctionsHelper.ApplyFailureOnDevice(device, null);
            }
        }

        /// <summary>
        /// Gets the action text from Sirlan for commissioning progress.
        /// </summary>
        private static string GetActionTextFromSirlan(DeviceViewModel device, string action, int progress)
        {
            // Maps step names reported by the configurator to UI text. Example: "ProgrammingMode"
            // asks the user to press the programming button, and "Configuration" shows the
            // commissioned text with the address once device.Progress is 100, otherwise the
            // being-commissioned text. Any other step name is shown unchanged.
            switch (action)
            {
                case "ProgrammingMode":
                    return Resources_Commissioning.pressProgrammingButton;
                case "Configuration":
                    if (device.Progress == 100)
                    {
                        return string.Format(Resources_Commissioning.deviceCommissioned, device.Address);
                    }
                    return Resources_Commissioning.deviceBeingCommissioned;
                default:
                    return action;
            }
        }

        /// <summary>
        /// Updates device properties from Sirlan Core.
        /// </summary>
        public static void UpdateProductFromCore(Welsaria.Omega.Core.Model.Installation installation, DeviceViewModel device, BusDevice productToAdd, ProductType productType, Domain domain)
        {
            try
            {
                // Only Load products are copied into the view model. Power products are only
                // logged, and any other product type leaves the device untouched.
                if (productType == ProductType.Load)
                {
                    device.WelsariaDevice = productToAdd;
                    device.DeviceModel = productToAdd.CatalogProduct;
                    device.LoadModel = productToAdd.Product;
                    device.DroppedLoadName = productToAdd.Name;
                    device.FloorNb = domain.Id;
                    device.Reference = productToAdd.Product.Id;
                    device.Label = LocalizationManager.Label(productToAdd.CatalogProduct);
                    device.ModelLabel = productToAdd.CatalogProduct.Model;
                    // Any bus state other than Unaddressed marks the device as addressed but not
                    // yet commissioned; this flag is never cleared here.
                    if (productToAdd.BusState != BusDeviceBusState.Unaddressed)
                    {
                        device.IsAddressedButNotCommissioned = true;
                    }

                    if (productToAdd.PhysicalDevice is SModeDevice smode)
                    {
                        // The KNX address is built from the line address text plus the individual
                        // address. For example, if AddressToString returns "1.2" and Ia is 7, the
                        // address becomes "1.2.7". A Modbus device without an address keeps its
                        // previous address.
                        device.Address = LineDesigner.AddressToString(smode.Line.Address) + "." + smode.Ia;
                    }
                    else if (productToAdd.PhysicalDevice is ModbusDevice modbus)
                    {
                        if (modbus.Address != null)
                        {
                            device.Address = modbus.Address.ToString();
                        }
                    }

                    device.Parent = domain;
                    // The parent label depends on the domain type: a room is prefixed with its
                    // parent's name, and an area with its grandparent's name when there is one.
                    // Storeys and buildings use their own name, and any other case keeps the
                    // previous ParentName.
                    if (domain.DomainType == DomainType.Room)
                    {
                        device.ParentName = domain.Parent.Name + " " + domain.Name;
                    }
                    else if (domain.DomainType == DomainType.Area && domain.Parent.Parent != null)
                    {
                        device.ParentName = domain.Parent.Parent.Name + " " + domain.Name;
                    }
                    else if (domain.DomainType == DomainType.Storey)
                    {
                        device.ParentName = domain.Name;
                    }
                    else if (domain.DomainType == DomainType.Building)
                    {
                        device.ParentName = domain.Name;
                    }

                    // When the bus device has a reference, its id overrides the model label set
                    // from the catalog product above.
                    if (device.WelsariaDevice.Reference != null)
                    {
                        device.ModelLabel = device.WelsariaDevice.Reference.Id;
                        if (device.WelsariaDevice.Reference.Image != null)
                        {
                            device.Icon = ProductImageHelper.LoadImage(device.WelsariaDevice.Reference);
                        }
                    }

                    // Icon lookup falls back in order: the device's own reference image, then the
                    // first catalog reference that has an image, then the catalog product's medium
                    // icon.
                    if (device.Icon == null)
                    {
                        if (device.DeviceModel.References.Any() && device.DeviceModel.References.FirstOrDefault()?.Image != null)
                        {
                            device.Icon = ProductImageHelper.LoadImage(device.DeviceModel.References.First());
                        }
                        else
                        {
                            device.Icon = ProductImageHelper.LoadImage(device.DeviceModel.Icon.ImageMedium);
                        }
                    }

                    // IP devices are treated as controllers. Loading their configuration fills
                    // ControllerData, which makes CommissionDeviceAsync route them through
                    // ControllerHelper, and their address is replaced by the controller's KNX
                    // address.
                    if (productToAdd.BusType == BusType.IP)
                    {
                        Controller conf;
                        try
                        {
                            conf = ControllerManager.Load(installation, false);
                        }
                        catch (ArgumentOutOfRangeException ex)
                        {
                            // An out-of-range controller type is logged and reported to the user
                            // in a modal warning on the main window. The configuration is then
                            // reloaded with the second argument set to true.
                            logger.Error("Controller type error : replacing the unknown type by Wiser for KNX / homeLYnk, asking the user to set it again " + ex.ToString());
                            ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources_Commissioning.txtErrorControllerType, true, Resources_Commissioning.error, DialogButtons.Ok, DialogIcon.Warning);
                            conf = ControllerManager.Load(installation, true);
                        }

                        device.ControllerData = conf;
                        device.Address = conf.KnxConfiguration.KnxAddress;
                    }
                }
                else if (productType == ProductType.Power)
                {
                    logger.Error("UpdateProductFromCore : trying to cast a Power device as a load, which is impossible");
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown with throw;, which keeps the original stack
                // trace for the caller.
                logger.Error(ex, "Error in UpdateProductFromCore: {0}", ex);
                throw;
            }
        }
    }
}
