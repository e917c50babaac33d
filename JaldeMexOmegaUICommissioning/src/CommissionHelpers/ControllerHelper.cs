/*
 * Commissions a controller from an installation model through its REST API and a few raw HTTPS
 * requests. CommissionControllerAsync drives one pass: it finds the controller on the network, may
 * change the admin password, waits for the API, may flash firmware, then writes date, mobile-app
 * options, host name, language, KNX group addresses, schedulers, Touch widgets, KNX and Modbus
 * settings, LAN settings, app visibility and user accounts, and reboots when the address changes.
 * Most steps write a success or error line to a CommissionReportHelper and set a shared error flag
 * instead of stopping. Password, type, timeout, cancellation and other escaping exceptions end the
 * run through ApplyFailureOnDevice. Group addresses with a low main group, and Modbus devices and
 * schedulers whose names carry the managed tag, are treated as written by this code: earlier ones
 * are deleted or patched before new ones are written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows.Media;
using JaldeMex.Omega.AppPreferences;
using JaldeMex.Omega.Common.Controls;
using Welsaria.Omega.Core.Configuration.Controller;
using Welsaria.Omega.Core.Configuration.Ets;
using Welsaria.Omega.Core.Configuration.SMode;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;
using JaldeMex.Omega.UI.Commissioning.Exceptions;
using JaldeMex.Omega.UI.Commissioning.Network;
using JaldeMex.Omega.Services.Controllers;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Windows;
using JaldeMex.Omega.Common.Controls.Parameters;
using JaldeMex.Omega.UI.Commissioning.Resources;
using JaldeMex.Omega.UI.Design.Bom.Report;
using NLog;

namespace JaldeMex.Omega.UI.Commissioning.CommissionHelpers
{
    /// <summary>
    /// All members are static. The credentials for the raw requests are stored in static properties
    /// of NSwag.HttpRequestMessageWithAuth, so they hold whatever the latest run last set.
    /// </summary>
    public static class ControllerHelper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// ManagedTag is a const, so it already has its value when this static list is built, even
        /// though it is declared further down. The list is passed as the Tags of every KNX group
        /// object created below.
        /// </summary>
        private static readonly List<string> ManagedTags = new List<string>{ ManagedTag };

        /// <summary>
        /// Firmware at or above 2.7.0 gets the API updater check and may merge into the existing
        /// Touch configuration. Below it, only a full replace of the Touch configuration is
        /// possible; for example 2.6.9 fails the check and 2.7.0 passes it.
        /// </summary>
        private static Version MinimalControllerVersionForTouchUpdate = new Version(2, 7, 0);

        #region Controller Commissioning

        private const string ZallanexGrey = "#FF9FA0A4";
        private const string ZallanexGreen = "#FF4FA600";
        /// <summary>
        /// Orange is set when a run starts and red by ApplyFailureOnDevice. Each hex string is
        /// parsed by ColorConverter into a Color, and a new SolidColorBrush is then made from it.
        /// </summary>
        private const string ZallanexOrange = "#FFF4A100";
        private const string ZallanexRed = "#FFEB5B25";

        /// <summary>
        /// Used as the password when the device has none stored. The same value is also sent as the
        /// user name for the raw requests and to the API updater.
        /// </summary>
        private const string DefaultPassword = "admin";

        /// <summary>
        /// Appended to Modbus device names and scheduler names. On later runs, items whose names
        /// carry it are the only ones patched or deleted.
        /// </summary>
        private const string ManagedTag = "managed_by_econfigure";

        /// <summary>
        /// Returns true only when the final switch reaches its success case. Early exits, such as
        /// an invalid or weak password, a controller that cannot be found, or a cancelled API wait,
        /// return false. So does every exception caught at the end. Device.ControllerData and its
        /// ApiAccessSettings are dereferenced without checks, so both must be set.
        /// </summary>
        public static async Task<bool> CommissionControllerAsync(DeviceViewModel device, Installation installation)
        {
            var result = false;
            // Collects failures of individual steps that do not end the run. Its only effect is at
            // the end: when it stays false, IsUsingDefaultSettings is updated.
            var errorUsingAPi = false;

            // Empties the previous report's blocks. The new report is only attached to the device
            // on the success path, so a failed run leaves this cleared report in place.
            CommonFunctionsHelper.ClearReportText(device);
            var report = new CommissionReportHelper();

            // A fresh source starts uncancelled. Its token is checked before the API wait, inside
            // the wait loop and while finding the network interface.
            device.CancellationToken = new CancellationTokenSource();
            device.IsBeingCommissioned = true;

            // When controller is commissioned we are also commissioning Knx and Modbus configuration
            device.IsControllerCommissioned =true;

            device.AddressOnly = false;
            // Progress climbs in fixed steps through the run (1, 5, 10, 15, 31, 32, 55 ... 95,
            // 100). Each value is set before the step it stands for.
            device.Progress = 1;

            var color = (Color)ColorConverter.ConvertFromString(ZallanexOrange);
            device.ProgressColor = new SolidColorBrush(color);
            device.ConfigurationStatus = Resources_Commissioning.pending;

            // The first TPUART bus device is the controller in the model. The configurator built
            // from it supplies the group addresses, widgets and Modbus devices that are written
            // below.
            var controllerDevice = installation.GetBusDevices(BusType.TPUART).FirstOrDefault();
            var conf = new ControllerConfigurator(controllerDevice);

            var password = DefaultPassword;

            // A null or empty stored password keeps DefaultPassword.
            if (!string.IsNullOrEmpty(device?.ControllerData?.Password))
            {
                password = device.ControllerData.Password;
            }

            try
            {
                #region Controller API

                // The controller serves a self-signed certificate: every call made through this
                // client (the REST API and the raw requests below) accepts it.
                HttpClientHandler handler = new HttpClientHandler
                {
                    ServerCertificateCustomValidationCallback = (s, certificate, chain, sslPolicyErrors) => true
                };
                // This one client carries the handler above. It is shared by the generated API
                // classes, the raw cloud, update and hardware requests, and the API updater.
                var httpClient = new HttpClient(handler);

                var api = new NSwag.Client(httpClient);
                // Every generated API class built on this client sends its calls relative to this
                // base URL.
                api.BaseUrl = device.ControllerData.ApiAccessSettings.ApiUrl;

                var networkApi = new NSwag.Api.NetworkApi(api);
                var deviceApi = new NSwag.Api.DeviceApi(api);
                var knxApi = new NSwag.Api.KnxApi(api);
                var modbusApi = new NSwag.Api.ModbusApi(api);
                var touchApi = new NSwag.Api.TouchApi(api);
                var appsApi = new NSwag.Api.AppsApi(api);
                var usersApi = new NSwag.Api.UsersApi(api);
                var schedulerApi = new NSwag.Api.SchedulerApi(api);

                // When the current password is marked invalid and no new one is being set, the run
                // stops before any network call. The ApplyFailureOnDevice colouring is not applied
                // here, but the finally block still clears the actions and the in-progress flag.
                if ((!device.ControllerData.PasswordIsValid) && (!device.ControllerData.PasswordIsChanging))
                {
                    // Invalid password an not trying to set a new password
                    var message = Resources_Commissioning.txtWeakControllerPassword;
                    CommonFunctionsHelper.UpdateActionText(device, message, message, "");
                    return false;
                }

                // These static credentials are read by the HttpRequestMessageWithAuth requests
                // below. The password is replaced at 268 if it gets changed.
                NSwag.HttpRequestMessageWithAuth.User = DefaultPassword;
                NSwag.HttpRequestMessageWithAuth.Password = password;

                try
                {
                    // Restarts the action list at key 0, so the UpdateActionText calls that follow
                    // number from 1 upward.
                    device.Actions.Clear();
                    device.Actions.Add(0, Resources_Commissioning.statusConnectionToController);
                    device.ActionText = device.Actions.Last().Value;
                    device.ActionText2 = string.Empty;

                    // The second argument tells the search whether to try the default access
                    // settings. A false result means the controller was not reached. Only the
                    // device is marked failed here, because no configurator is passed.
                    if (!await ChangeIpBeforeControllerCommissioning(deviceApi, device.ControllerData.ApiAccessSettings.IsUsingDefaultSettings, device.CancellationToken.Token, device))
                    {
                        CommonFunctionsHelper.UpdateActionText(device, Resources_Commissioning.ResetHL, "", "");
                        ApplyFailureOnDevice(null, device);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // A PasswordException gets the incorrect-password text. Any other exception
                    // shows its message after the connection error text, and up to two levels of
                    // inner exception messages are logged as well.
                    if (ex is PasswordException)
                    {
                        var message = Resources_Commissioning.txtIncorrectControllerPassword;
                        CommonFunctionsHelper.UpdateActionText(device, message, message, "");
                    }
                    else
                    {
                        var message = Resources_Commissioning.statusErrorConnectionToController + ": " + ex.Message;
                        CommonFunctionsHelper.UpdateActionText(device, message, message, "");
                        if (ex.InnerException != null)
                        {
                            logger.Error(ex.InnerException.Message);
                            if (ex.InnerException.InnerException != null)
                                logger.Error(ex.InnerException.InnerException.Message);
                        }
                    }

                    ApplyFailureOnDevice(null, device);
                    return false;
                }

                // Only runs when a new password was requested. An invalid new password ends the
                // run at 285. A failed patch is reported and the run goes on with the old
                // password.
                if (device.ControllerData.PasswordIsChanging)
                {
                    if (device.ControllerData.NewPasswordIsOk)
                    {
                        try
                        {
                            // The patch takes the current password and the new one. Only after it
                            // succeeds are the stored values switched over.
                            await deviceApi.DeviceUserAdminPatch(device.ControllerData.Password, device.ControllerData.PasswordNew);
                            report.ReportAddSuccess(Resources_Commissioning.txtAdminPasswordSet);

                            password = device.ControllerData.PasswordNew;
                            device.ControllerData.Password = device.ControllerData.PasswordNew;
                            // Clearing the new-password fields and PasswordIsChanging means a
                            // later run will not try the change again. Updating the static
                            // password at 268 makes every later raw request use the new one.
                            device.ControllerData.PasswordNew = string.Empty;
                            device.ControllerData.PasswordNewRepeat = string.Empty;
                            device.ControllerData.PasswordIsChanging = false;
                            NSwag.HttpRequestMessageWithAuth.Password = password;
                        }
                        catch (NSwag.ApiException ex)
                        {
                            logger.Error($"Error when changing admin password, status code: {ex.StatusCode}");
                            report.ReportAddError(Resources_Commissioning.txtAdminPasswordSet, "");
                            errorUsingAPi = true;
                        }
                        catch (Exception ex)
                        {
                            logger.Fatal(ex);
                            report.ReportAddError(Resources_Commissioning.txtAdminPasswordSet, "");
                            errorUsingAPi = true;
                        }
                    }
                    else
                    {
                        // Returns without ApplyFailureOnDevice, so the device keeps the pending
                        // status. The finally block still resets the in-progress flag.
                        var message = Resources_Commissioning.txtNewAdminPasswordNotValid;
                        CommonFunctionsHelper.UpdateActionText(device, message, message, "");
                        return false;
                    }
                }

                // Every exception that escapes a step below is mapped to a user message by the
                // catches at the end of this try.
                try // for torn down controllers
                {
                    device.Progress = 5;
                    CommonFunctionsHelper.UpdateActionText(device, Resources_Commissioning.SuccessfulConnection, "", "");

                    // A cancellation here throws OperationCanceledException, which is handled by
                    // the catch at 1145.
                    device.CancellationToken.Token.ThrowIfCancellationRequested();
                    NSwag.DeviceConfigAPI apiResponse = null;

                    device.Progress = 10;

                    try
                    {
                        // The first read of the API settings is kept in apiResponse. Near the end
                        // the same object is sent back with Enabled set from IsAccessLocked.
                        apiResponse = await deviceApi.DeviceConfigApiGetAsync();
                    }
                    catch (NSwag.ApiException ex)
                    {
                        // A 401 means the credentials were refused. Raising PasswordException
                        // sends control to the catch at 1117, which shows the incorrect-password
                        // message.
                        logger.Error(ex.ToString());

                        // rest api app not running
                        if (ex.StatusCode == 401)
                            throw new PasswordException("password error");

                        // Any other API error is taken to mean the API is still coming up, and the
                        // run polls it.
                        CommonFunctionsHelper.UpdateActionText(device, Resources_Commissioning.justReset, "", "");

                        // Wait for the api to be ready: the limits are checked and the wait
                        // done before each attempt, so failed attempts end too.
                        var retries = 0;
                        // Two limits bound the polling. Retries counts failures other than
                        // ApiException and ends the wait above 5. WaitLoops counts every attempt
                        // and ends it above 90. With a 500 ms delay per attempt, 91 attempts give
                        // about 45.5 s of delays before the TimeoutException. The exception filter
                        // lets that TimeoutException leave the loop, and it is caught at 1131.
                        var waitLoops = 0;
                        var statusCode = 0;
                        do
                        {
                            try
                            {
                                if (retries > 5)
                                    throw new TimeoutException("Api could not be used.");

                                // A cancel during the wait returns false without the failure
                                // colour. The finally block still runs.
                                if (device.CancellationToken.IsCancellationRequested)
                                    return false;

                                if (waitLoops > 90)
                                    throw new TimeoutException("Api could not be used.");

                                await Task.Delay(500);

                                waitLoops += 1;

                                apiResponse = await deviceApi.DeviceConfigApiGetAsync();

                                // Only a call that returns normally sets 200 and ends the loop. An
                                // ApiException stores its own status code and polling goes on,
                                // counted by waitLoops only.
                                statusCode = 200;
                            }
                            catch (NSwag.ApiException exception)
                            {
                                statusCode = exception.StatusCode;
                            }
                            catch (Exception waitException) when (!(waitException is TimeoutException))
                            {
                                retries += 1;
                                if (device.CancellationToken.IsCancellationRequested)
                                    return false;

                                logger.Info("Waiting for Api to be available " + waitException + "loop number " + retries);
                            }
                        } while (statusCode != 200);
                    }

                    try
                    {
                        // Enables the API config before the remaining calls. A refusal here is
                        // only logged. The stored state is written back at 1060.
                        await deviceApi.DeviceConfigApiSetAsync(new NSwag.DeviceConfigAPI{
                            Enabled = true
                        });
                    }
                    catch (NSwag.ApiException ex)
                    {
                        logger.Error($"Error when setting ApiSetResponse to previous state, status code: {ex.StatusCode}");
                    }

                    device.Progress = 15;
                    CommonFunctionsHelper.UpdateActionText(device, Resources_Commissioning.connectionSuccessful, "", "");

                    // api is available after last test
                    var controllerInfosFromApi = await deviceApi.DeviceInfoAsync();
                    // The version comes from the firmware string. A brand that does not match the
                    // configured controller type throws ControllerTypeException, handled at 1124.
                    var version = GetControllerVersion(controllerInfosFromApi);
                    if (!ControllerReference.IsTypeMatchingName(device.ControllerData.Type, controllerInfosFromApi.Brand))
                    {
                        throw new ControllerTypeException {Type = device.ControllerData.Type};
                    }

                    // Only for the brand string compared here with firmware below 2.8.0. The
                    // hardware revision read from the controller picks which image file is
                    // uploaded from the FirmwareImages folder beside the executing assembly.
                    if (controllerInfosFromApi.Brand == "Wiser for KNX" && version < new Version(2, 8, 0))
                    {
                        const string targetHlVersion = "2.8.0";
                        var httpAddress = device.ControllerData.ApiAccessSettings.ControllerIpAddress;
                        var firmwarePath = string.Empty;
                        var hardwareVersion = await GetHardwareVersion(httpClient, httpAddress);
                        logger.Info("Controller hardware version: " + hardwareVersion);
                        switch (hardwareVersion)
                        {
                            case "HW1":
                                firmwarePath = Path.Combine(CurrentExecutionDirectory(), @"FirmwareImages\w4k-20220926-imx28.img");
                                break;
                            case "HW2/3":
                                firmwarePath = Path.Combine(CurrentExecutionDirectory(), @"FirmwareImages\w4k-20220926.img");
                                break;
                            default:
                                // This throw sits outside the upgrade try block. An "unknown" or
                                // any other answer therefore ends the whole run through the
                                // general catch at 1152.
                                throw new Exception("Unsupported controller hardware version!");
                        }
                        // The 300 s deadline starts before the upload, so upload time and the
                        // fixed 30 s wait count against it.
                        var timeout = DateTime.Now + TimeSpan.FromSeconds(300);
                        string upgradeReport = Resources_Commissioning.txtReportFirmwareUpgrade;
                        try
                        {
                            CommonFunctionsHelper.UpdateActionText(device, $"{string.Format(Resources_Commissioning.statusControllerFirmwareUpgrade, targetHlVersion)}",
                                "", "");
                            logger.Info($"Upgrading controller firmware from file: {firmwarePath}");
                            await deviceApi.DeviceFirmwarePutAsync(firmwarePath);
                            await deviceApi.DeviceFirmwareUpgrade();
                            // After the fixed wait, the device info is polled every 5 s. Any
                            // failure while polling is swallowed, whether the controller is
                            // unreachable or reports the wrong version, and polling continues
                            // until the deadline.
                            await Task.Delay(30000);
                            bool success = false;
                            while (!success && DateTime.Now < timeout)
                            {
                                await Task.Delay(5000);
                                try
                                {
                                    controllerInfosFromApi = await deviceApi.DeviceInfoAsync();
                                    version = GetControllerVersion(controllerInfosFromApi);
                                    logger.Info($"Firmware version is: {controllerInfosFromApi.Firmware}");
                                    // The raw firmware string must equal "2.8.0" exactly. A value
                                    // with a suffix such as "2.8.0-x" would keep the loop going,
                                    // even though GetControllerVersion would read it as 2.8.0.
                                    if (controllerInfosFromApi.Firmware != targetHlVersion)
                                    {
                                        throw new Exception("The firmware version is not 2.8.0!");
                                    }
                                    logger.Info("Firmware upgrade completed successfully.");
                                    success = true;
                                }
                                catch(Exception)
                                {
                                }
                            }
                            if (!success)
                            {
                                throw new Exception("The firmware upgrade timed out!");
                            }
                            report.ReportAddSuccess(upgradeReport);
                        }
                        catch (Exception e)
                        {
                            // A failed upgrade is written to the report but does not set
                            // errorUsingAPi. The run continues with the version read last.
                            report.ReportAddError(upgradeReport, e.Message);
                        }
                    }
                    // Sets the first flag for firmware at or above 2.0.0 and the second for
                    // firmware at or above MinimalControllerVersionForTouchUpdate.
                    CheckFirmwareVersion(version, out bool firmwareMinimalVersion, out bool controllerFirmwareSupportsTouchUpdate);
                    if (!firmwareMinimalVersion)
                    {
                        // Firmware below 2.0.0 is only accepted when the preferences report an
                        // admin user. Anyone else gets the outdated-firmware message and the run
                        // fails.
                        if (!(bool)JaldeMex.Omega.AppPreferences.AppSettings.KonamiCode.Instance?.IsAdmin)
                        {
                            // Outdated firmware is only accepted for admins
                            var message = $"Unexpected exception while commissioning: {controllerInfosFromApi.Firmware} is an outdated firmware";
                            // Writes the action directly with the last key plus one, the same
                            // numbering UpdateActionText uses. The message is logged as an error.
                            device.Actions.Add(device.Actions.LastOrDefault().Key + 1, message);
                            device.ActionText = message;
                            logger.Error(message);

                            ApplyFailureOnDevice(null, device);

                            return false;
                        }
                    }

                    if (version >= MinimalControllerVersionForTouchUpdate)
                    {
                        // Built with the shared client, both API URLs, and the same user name and
                        // password as the raw requests.
                        var controllerApiUpdater = new ControllerApiUpdater(httpClient, device.ControllerData.ApiAccessSettings.ApiUrl, device.ControllerData.ApiAccessSettings.ApiUpdateUrl, DefaultPassword, password);
                        var apiVersion = await controllerApiUpdater.GetApiVersionAsync();

                        logger.Info($"Wiser for KNX API version is: {apiVersion}");

                        // Only API version 1.1.3 gets the bundled 1.2.0 update package and its
                        // signature. The outcome is logged but not added to the report, and it
                        // does not affect errorUsingAPi.
                        if (apiVersion == new Version("1.1.3"))
                        {
                            logger.Info("Updating Wiser for KNX API version to: 1.2.0");
                            var apiUpdateResult = await controllerApiUpdater.ApiUpdate(Resources_Commissioning.openapi_update_120,
                                "openapi-update-120.lmup", Resources_Commissioning.openapi_update_120_prod, "openapi-update-120.prod.sig");

                            if (apiUpdateResult.Item1)
                            {
                                logger.Info($"result: {apiUpdateResult.Item1} message: {apiUpdateResult.Item2}");
                            }
                            else
                            {
                                logger.Error($"result: {apiUpdateResult.Item1} message: {apiUpdateResult.Item2}");
                            }
                            // After a 1 s pause the API version is read again, only to log it.
                            await Task.Delay(1000);
                            apiVersion = await controllerApiUpdater.GetApiVersionAsync();
                            logger.Info($"Wiser for KNX API version is: {apiVersion}");
                        }
                    }

                    #region Patch Controller Time

                    // Set also date and time parameters
                    logger.Info("HL API call : date config");
                    // The timezone comes from the configuration. The time sent is the local time
                    // of the PC running this code.
                    var deviceDateApiTime = new NSwag.DeviceDateTime{
                        Timezone = device.ControllerData.DateTimeConfiguration.Zone,
                        Firstday = null,
                        Datetime = DateTime.Now
                    };

                    try
                    {
                        await deviceApi.DeviceDatetimeSetAsync(deviceDateApiTime);
                        report.ReportAddSuccess(Resources_Commissioning.txtDateSet);
                    }
                    catch (NSwag.ApiException ex)
                    {
                        logger.Error($"Error when setting datetime, status code: {ex.StatusCode}");
                        report.ReportAddError(Resources_Commissioning.txtDateSet, "");
                        errorUsingAPi = true;
                    }
                    catch (Exception ex)
                    {
                        logger.Fatal(ex);
                        report.ReportAddError(Resources_Commissioning.txtDateSet, "");
                        errorUsingAPi = true;
                    }

                    #endregion

                    #region Set Mobile App settings

                    // Both mobile-app blocks need the same condition. The cloud connector flag is
                    // set first. The type-3 API is then given the same flag for remote access,
                    // because local is passed as false.
                    if (device.ControllerData.MobileAppConfigurationAvailable && device.ControllerData.Type == EnumControllerType.Homelynk)
                    {
                        var hostAddress = device.ControllerData.ApiAccessSettings.ControllerIpAddress;

                        var cloudConnectivity = device.ControllerData.MobileAppConfiguration.CloudConnectivityEnabled;
                        string reportText = Resources_Commissioning.txtReportSetCloudConnectivity;
                        try
                        {
                            await SetCloudConnectivity(httpClient, hostAddress, cloudConnectivity);
                            await SetType3ApiConnectivity(httpClient, hostAddress, false, cloudConnectivity);
                            report.ReportAddSuccess(reportText);
                        }
                        catch (NSwag.ApiException ex)
                        {
                            logger.Error($"Error when enabling/disabling Cloud connector, status code: {ex.StatusCode}");
                            report.ReportAddError(reportText, "");
                            errorUsingAPi = true;
                        }
                        catch (Exception ex)
                        {
                            logger.Fatal(ex);
                            report.ReportAddError(reportText, ex.Message);
                            errorUsingAPi = true;
                        }
                    }

                    if (device.ControllerData.MobileAppConfigurationAvailable && device.ControllerData.Type == EnumControllerType.Homelynk)
                    {
                        var hostAddress = device.ControllerData.ApiAccessSettings.ControllerIpAddress;

                        var autoUpdatesEnabled = device.ControllerData.MobileAppConfiguration.AutomaticUpdatesEnabled;
                        var reportText = Resources_Commissioning.txtReportSetAutomatricUpdates;

                        try
                        {
                            // Firmware 2.8.0 or later gets the same auto-update flag for each of
                            // three applications in turn, and the first failure skips the rest.
                            // Older firmware gets a report error instead, with no request sent.
                            if (version >= new Version(2, 8, 0))
                            {
                                await SetAutomaticUpdates(httpClient, hostAddress, "cloud-connector", autoUpdatesEnabled);
                                await SetAutomaticUpdates(httpClient, hostAddress, "apit3", autoUpdatesEnabled);
                                await SetAutomaticUpdates(httpClient, hostAddress, "touch", autoUpdatesEnabled);
                                report.ReportAddSuccess(reportText);
                            }
                            else
                            {
                                report.ReportAddError(reportText, $"Controller firmware {version} does not support this feature!");
                                errorUsingAPi = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Fatal(ex);
                            report.ReportAddError(reportText, ex.Message);
                            errorUsingAPi = true;
                        }
                    }

                    #endregion

                    device.Progress = 31;

                    #region Changing name

                    if (!string.IsNullOrEmpty(device.ControllerData.Name))
                    {
                        // Trims the name and replaces each space with an underscore, then stores
                        // the result back in the model. For example " Main Panel " becomes
                        // "Main_Panel", and "A  B" becomes "A__B".
                        string generatedName = device.ControllerData.Name.Trim().Replace(" ", "_");
                        if (device.ControllerData.Name != generatedName)
                        {
                            device.ControllerData.Name = generatedName;
                        }
                        try
                        {
                            await deviceApi.DeviceHostnameAsync(generatedName);
                            report.ReportAddSuccess(Resources_Commissioning.txtNamingDevice);
                        }
                        catch (NSwag.ApiException ex)
                        {
                            logger.Error($"Error when setting name, status code: {ex.StatusCode}");
                            report.ReportAddError(Resources_Commissioning.txtNamingDevice, "");
                            errorUsingAPi = true;
                        }
                        catch (Exception ex)
                        {
                            logger.Fatal(ex);
                            report.ReportAddError(Resources_Commissioning.txtNamingDevice, "");
                            errorUsingAPi = true;
                        }
                    }

                    #endregion

                    device.Progress = 32;

                    NSwag.DeviceConfigGeneralLanguage language;
                    // The language text is parsed without regard to case. An unknown or empty
                    // value falls back to the _default member.
                    if (!Enum.TryParse(device.ControllerData.Language, true, out language))
                        language = NSwag.DeviceConfigGeneralLanguage._default;

                    // Autoadd is always sent as false, together with the parsed language.
                    var deviceGeneralSettings = new NSwag.DeviceConfigGeneral{
                        Autoadd = false,
                        Language = language
                    };

                    try
                    {
                        await deviceApi.DeviceConfigGeneralSetAsync(deviceGeneralSettings);
                        report.ReportAddSuccess(Resources_Commissioning.txtControllersettings);
                    }
                    catch (NSwag.ApiException ex)
                    {
                        logger.Error($"Error when setting language, status code: {ex.StatusCode}");
                        report.ReportAddError(Resources_Commissioning.txtControllersettings, "");
                        errorUsingAPi = true;
                    }
                    catch (Exception ex)
                    {
                        logger.Fatal(ex);
                        report.ReportAddError(Resources_Commissioning.txtControllersettings, "");
                        errorUsingAPi = true;
                    }

                    device.Progress = 55;

                    #region Set Group Address

                    // 55% till 60%
                    CommonFunctionsHelper.UpdateActionText(device, Resources_Commissioning.statusControllerGrpAdd, "", "");

                    // Keyed by integer group address. Group address, scheduler-customizing and
                    // scene calls index into it directly, so a missing address throws
                    // KeyNotFoundException, which the surrounding step catch records as a failure.
                    var groupAddressNames = ReportCreatorHelper.GetGroupAddressNames(installation);
                    try
                    {
                        // The order matters. Old managed addresses are removed, the device's
                        // address list is reset, and then GroupAddressesSet fills it with the
                        // addresses the controller accepted. Schedulers and scene widgets later
                        // look addresses up in that list.
                        await DeleteManagedGroupAddresses(knxApi);

                        device.ControllerGroupAddresses = new List<GroupAddress>();

                        var groupAddressesFromOmega = conf.GetGroupAddresses();

                        if (groupAddressesFromOmega != null)
                            await GroupAddressesSet(groupAddressesFromOmega, knxApi, device, groupAddressNames);

                        report.ReportAddSuccess(Resources_Commissioning.txtGroupAddressSet);
                    }
                    catch (NSwag.ApiException ex)
                    {
                        logger.Error($"Error when setting group address, status code: {ex.StatusCode}");
                        report.ReportAddError(Resources_Commissioning.txtGroupAddressSet, "");
                        errorUsingAPi = true;
                    }
                    catch (Exception ex)
                    {
                        logger.Fatal(ex);
                        report.ReportAddError(Resources_Commissioning.txtGroupAddressSet, "");
                        errorUsingAPi = true;
                    }

                    #endregion

                    device.Progress = 60;

                    #region Set Schedullers

                    CommonFunctionsHelper.UpdateActionText(device, Resources_Commissioning.statusControllerSchedulers, "", "");
                    try
                    {
                        // Old managed schedulers are deleted first. New ones are only made for
                        // addresses the group-address step added to ControllerGroupAddresses, so
                        // if that step failed, schedulers are skipped with a logged error each.
                        await DeleteManagedSchedulers(schedulerApi);
                        await SetSchedulersAsync(schedulerApi, knxApi, device, groupAddressNames);

                        report.ReportAddSuccess(Resources_Commissioning.txtSchedulerSet);
                    }
                    catch (NSwag.ApiException ex)
                    {
                        logger.Error($"Error when setting schedullers, status code: {ex.StatusCode}");
                        report.ReportAddError(Resources_Commissioning.txtSchedulerSet, "");
                        errorUsingAPi = true;
                    }
                    catch (Exception ex)
                    {
                        logger.Fatal(ex);
                        report.ReportAddError(Resources_Commissioning.txtSchedulerSet, "");
                        errorUsingAPi = true;
                    }

                    #endregion

                    device.Progress = 65;

                    #region Set widgets

                    // 65% till 70%
                    CommonFunctionsHelper.UpdateActionText(device, Resources_Commissioning.statusControllerWidgets, "", "");

                    // The loop runs once in the normal case. A second pass only happens after an
                    // update attempt gets a 404, and it then replaces the configuration instead.
                    var replaceTouchConfiguration = device.ControllerData.ApiAccessSettings.ReplaceTouchConfiguration;

                    var updateTouchConfiguration = true;

                    while (updateTouchConfiguration)
                    {
                        updateTouchConfiguration = false;

                        try
                        {
                            var floors = new List<NSwag.Floors>();
                            // Floors are rebuilt from empty on each pass, so a retry does not
                            // duplicate widgets.
                            var appConfig = await GetWidgetsFromInstallation(floors, conf, installation, knxApi, device, groupAddressNames);

                            if (replaceTouchConfiguration)
                            {
                                logger.Info($"Replacing controller Touch Configuration...");
                                await touchApi.AppsTouchConfigPutAsync(appConfig);
                                report.ReportAddSuccess(Resources_Commissioning.txtWidgetSet);
                            }
                            else if(controllerFirmwareSupportsTouchUpdate)
                            {
                                logger.Info($"Updating controller Touch Configuration...");
                                // In update mode, the configuration already on the controller is
                                // merged with the generated floors by TouchConfigHelper.Update.
                                // Only the floors of the generated config are used; its title,
                                // themes and settings are not sent.
                                var currentControllerconfiguration = await touchApi.AppsTouchConfigGetAsync();
                                floors = currentControllerconfiguration.Floors.ToList();
                                currentControllerconfiguration.Floors = TouchConfigHelper.Update(floors, appConfig.Floors);
                                await touchApi.AppsTouchConfigPutAsync(currentControllerconfiguration);
                                report.ReportAddSuccess(Resources_Commissioning.txtWidgetSet);
                            }
                            else
                            {
                                logger.Error($"Current controller firmware does not support Touch Configuration update!");
                                var message = string.Format(Resources_Commissioning.errorUpgradeControllerFirmware, MinimalControllerVersionForTouchUpdate);
                                report.ReportAddError(Resources_Commissioning.txtWidgetSet, message);
                                errorUsingAPi = true;
                            }
                        }
                        catch (NSwag.ApiException ex)
                        {
                            // A 404 during an update is taken to mean no Touch configuration
                            // exists yet. The loop is repeated as a replace. Any other API error,
                            // or a 404 while replacing, is recorded as a failure.
                            if (controllerFirmwareSupportsTouchUpdate &&
                                !replaceTouchConfiguration &&
                                ex.StatusCode == 404)
                            {
                                logger.Info("Touch configuration seems not yet created. We will try to replace the touch configuration.");
                                replaceTouchConfiguration = true;
                                updateTouchConfiguration = true;
                                continue;
                            }

                            logger.Error($"Error when setting widgets, status code: {ex.StatusCode}");
                            report.ReportAddError(Resources_Commissioning.txtWidgetSet, "");
                            errorUsingAPi = true;
                        }
                        catch (Exception ex)
                        {
                            logger.Fatal(ex);
                            report.ReportAddError(Resources_Commissioning.txtWidgetSet, "");
                            errorUsingAPi = true;
                        }
                    }
                    #endregion

                    device.Progress = 70;

                    #region Set KNX + GA configuration

                    // 70% till 75%
                    CommonFunctionsHelper.UpdateActionText(device, Resources_Commissioning.statusControllerKnx, "", "");

                    // Enables KNX IP with the fixed multicast address and the individual address
                    // from the configuration. Cpath is empty and the cmode member _0 is sent.
                    var knxConnectionSettings = new NSwag.KnxConnectionSettings{
                        Mcast = "224.0.23.12",
                        Knxip = true,
                        Cpath = string.Empty,
                        Eibaddr = device.ControllerData.KnxConfiguration.KnxAddress,
                        Cmode = NSwag.KnxConnectionSettingsCmode._0
                    };

                    try
                    {
                        await knxApi.KnxConnectionSetAsync(knxConnectionSettings);
                        report.ReportAddSuccess(Resources_Commissioning.txtKnxConnection);
                    }
                    catch (NSwag.ApiException ex)
                    {
                        logger.Error($"Error when setting KNX network parameters, status code: {ex.StatusCode}");
                        report.ReportAddError(Resources_Commissioning.txtKnxConnection, "");
                        errorUsingAPi = true;
                    }
                    catch (Exception ex)
                    {
                        logger.Fatal(ex);
                        report.ReportAddError(Resources_Commissioning.txtKnxConnection, "");
                        errorUsingAPi = true;
                    }

                    #endregion

                    device.Progress = 75;

                    #region Set Modbus configuration and devices

                    // This is for both the modbus configurations and modbus devices
                    // 75% till 85%
                    CommonFunctionsHelper.UpdateActionText(device, Resources_Commissioning.statusControllerModbus, "", "");

                    var modbusDevices = conf.GetModbusDevices().ToList();

                    // The Modbus line is enabled only when the model has at least one Modbus
                    // device. Baudrate is a direct cast of Bitrate, so the numeric values of the
                    // two enums have to line up.
                    var modbusConfig = new NSwag.ModbusRtuSettings{
                        Duplex = device.ControllerData.ModbusConfiguration.DuplexMode,
                        Enabled = modbusDevices.Count > 0,
                        Parity = device.ControllerData.ModbusConfiguration.Parity,
                        Baudrate = (NSwag.ModbusRtuSettingsBaudrate)device.ControllerData.ModbusConfiguration.Bitrate
                    };

                    try
                    {
                        await modbusApi.ModbusRtuSetAsync(modbusConfig);
                        report.ReportAddSuccess(Resources_Commissioning.txtModbusConnection);
                    }
                    catch (NSwag.ApiException ex)
                    {
                        logger.Error($"Error when setting KNX modubus parameters, status code: {ex.StatusCode}");
                        report.ReportAddError(Resources_Commissioning.txtModbusConnection, "");
                        errorUsingAPi = true;
                    }
                    catch (Exception ex)
                    {
                        logger.Fatal(ex);
                        report.ReportAddError(Resources_Commissioning.txtModbusConnection, "");
                        errorUsingAPi = true;
                    }

                    try
                    {
                        var currentControllerModbusDevices = await modbusApi.ModbusDevicesListAsync();

                        // Reconciles the controller's tagged devices with the model. The id is
                        // parsed from the text after the last '#'. A model device with that id
                        // gets its name, slave, poll interval and protocol patched (its profile is
                        // not patched). A tagged device with no match in the model is deleted. For
                        // example, a controller device named "Meter <tag> #7" with no model device
                        // 7 is removed.
                        foreach (var controllerModbusDevice in currentControllerModbusDevices.Where(c => c.Name.Contains(ManagedTag)))
                        {
                            var deviceId = GetModbusDeviceIdFromName(controllerModbusDevice);
                            if (!deviceId.HasValue)
                                continue;

                            var modbusDevice = modbusDevices.Find(c => c.DeviceId == deviceId);
                            if (modbusDevice != null)
                            {
                                // Update the other modbus device properties
                                await modbusApi.ModbusDevicePatchAsync(new NSwag.ModbusDevice{
                                    Name = GetModbusDeviceName(modbusDevice),
                                    Slave = modbusDevice.Slave,
                                    Pollinterval = modbusDevice.Pollinterval,
                                    Proto = modbusDevice.Proto == "rtu" ? NSwag.ModbusDeviceCreateProto.Rtu : NSwag.ModbusDeviceCreateProto.Tcp
                                }, controllerModbusDevice.Id.Value);
                            }
                            else
                            {
                                await modbusApi.ModbusDeviceDelAsync(controllerModbusDevice.Id.Value);
                            }
                        }

                        foreach (var modbusDevice in modbusDevices)
                        {
                            // The check uses the list read before the patch and delete loop, and
                            // looks at every device on it, tagged or not. Only model devices whose
                            // id is not on that list are posted; an id of 0 is passed with each
                            // post.
                            if (currentControllerModbusDevices.Any(c => GetModbusDeviceIdFromName(c) == modbusDevice.DeviceId))
                                continue;

                            await modbusApi.ModbusDevicePostAsync(new NSwag.ModbusDevice{
                                Profile = GetModbusDeviceProfile(modbusDevice).ToString(),
                                Name = GetModbusDeviceName(modbusDevice),
                                Slave = modbusDevice.Slave,
                                Pollinterval = modbusDevice.Pollinterval,
                                Proto = modbusDevice.Proto == "rtu" ? NSwag.ModbusDeviceCreateProto.Rtu : NSwag.ModbusDeviceCreateProto.Tcp
                            }, 0);
                        }
                        report.ReportAddSuccess(Resources_Commissioning.txtModbusDevicesSet);
                    }
                    catch (NSwag.ApiException ex)
                    {
                        logger.Error($"Error when setting KNX modubus devices, status code: {ex.StatusCode}");
                        report.ReportAddError(Resources_Commissioning.txtModbusDevicesSet, "");
                        errorUsingAPi = true;
                    }
                    catch (Exception ex)
                    {
                        logger.Fatal(ex);
                        report.ReportAddError(Resources_Commissioning.txtModbusDevicesSet, "");
                        errorUsingAPi = true;
                    }

                    #endregion

                    device.Progress = 85;

                    #region Set Host Configuration

                    // Read before the new LAN settings are written, so the old address can be
                    // compared at 1028.
                    var netlanSettings = await networkApi.NetworkLanGetAsync();

                    var hlNetworkConfig = ConfigureHlNetwork(device.ControllerData);

                    try
                    {
                        await networkApi.NetworkLanSetAsync(hlNetworkConfig);
                        report.ReportAddSuccess(Resources_Commissioning.txtNetworkSettings);
                    }
                    catch (NSwag.ApiException ex)
                    {
                        logger.Error($"Error when setting IP parameters, status code: {ex.StatusCode}");
                        report.ReportAddError(Resources_Commissioning.txtNetworkSettings, "");
                        errorUsingAPi = true;
                    }
                    catch (Exception ex)
                    {
                        logger.Fatal(ex);
                        report.ReportAddError(Resources_Commissioning.txtNetworkSettings, "");
                        errorUsingAPi = true;
                    }

                    #endregion

                    device.Progress = 87;

                    #region Activate Applications

                    // Applications whose name contains "touch" are shown and all others are
                    // hidden. The whole list is then posted back in one call.
                    var appList = await appsApi.AppsGetAsync();
                    foreach (var app in appList)
                    {
                        if (app.Name.Contains("touch"))
                            app.Hidden = false;
                        else
                            app.Hidden = true;
                    }

                    try
                    {
                        await appsApi.AppsPostAsync(appList);
                        report.ReportAddSuccess(Resources_Commissioning.txtActivateApps);
                    }
                    catch (NSwag.ApiException ex)
                    {
                        logger.Error($"Error when hiding icons, status code: {ex.StatusCode}");
                        report.ReportAddError(Resources_Commissioning.txtActivateApps, "");
                        errorUsingAPi = true;
                    }
                    catch (Exception ex)
                    {
                        logger.Fatal(ex);
                        report.ReportAddError(Resources_Commissioning.txtActivateApps, "");
                        errorUsingAPi = true;
                    }

                    #endregion

                    #region Set Accounts for W4K

                    device.Progress = 90;

                    // Only accounts whose Messages collection is empty are created, and each gets
                    // the same access level for trends, schedulers and visualization. A 409 means
                    // the login exists already. When several accounts fail, only the last error
                    // message reaches the report.
                    if (device.ControllerData?.UserAccounts != null && device.ControllerData.UserAccounts.Any() && device.ControllerData != null)
                    {
                        var creationError = false;
                        var accountErrorMessage = string.Empty;
                        foreach (var account in device.ControllerData.UserAccounts)
                        {
                            if (account.Messages.Count == 0)
                            {
                                var user = new NSwag.User
                                {
                                    Password = account.Password,
                                    Login = account.UserName,
                                    Access_trends = NSwag.UserAccessType._2,
                                    Access_schedulers = NSwag.UserAccessType._2,
                                    Name = account.UserName,
                                    Access_vis = NSwag.UserAccessType._2,
                                };

                                try
                                {
                                    await usersApi.UserPostAsync(user);
                                }
                                catch(NSwag.ApiException ex)
                                {
                                    if (ex.StatusCode == 409)
                                    {
                                        // http duplicateStatus
                                        logger.Error($"User account: {account.UserName}");

                                        creationError = true;
                                        accountErrorMessage = $"User account \"{account.UserName}\" already exists!";
                                        continue;
                                    }

                                    // Any other refusal is an error too, not a success.
                                    logger.Error($"User account: {account.UserName} {ex}");
                                    creationError = true;
                                    accountErrorMessage = $"User account \"{account.UserName}\": {ex.Message}";
                                }
                                catch (Exception ex)
                                {
                                    logger.Error(Resources_Commissioning.txtUpgradeFW + ex.ToString());

                                    creationError = true;
                                    accountErrorMessage = Resources_Commissioning.txtUpgradeFW;
                                    continue;
                                }
                            }
                        }

                        // All accounts share one report line: an error if any creation failed,
                        // success otherwise.
                        if (device.ControllerData.UserAccounts.Count > 0 && creationError)
                        {
                            report.ReportAddError(Resources_Commissioning.txtUserAccount, accountErrorMessage);
                        }
                        else if (device.ControllerData.UserAccounts.Count > 0)
                        {
                            report.ReportAddSuccess(Resources_Commissioning.txtUserAccount);
                        }
                    }
                    #endregion

                    #region End of configuration functions: securitymode

                    device.Progress = 95;
                    logger.Info("Welsaria API call : Configure operation ended");

                    // The configurator is told of success even when some steps above set
                    // errorUsingAPi.
                    conf.ApplySuccess();

                    #endregion

                    #region Changing Controller Ip
                    // Check if we need to reboot
                    var currentIpAddress = device.ControllerData.EthernetConfiguration.IPAddress;
                    var controllerRebootNeeded = device.ControllerData.ApiAccessSettings.IsUsingDefaultSettings ||
                                                currentIpAddress != netlanSettings.Ipaddr;
                    if (controllerRebootNeeded)
                    {
                        CommonFunctionsHelper.UpdateActionText(device, Resources_Commissioning.statusControllerIpChangedReboot, "", "");

                        try
                        {
                            await deviceApi.DeviceRebootAsync();
                            report.ReportAddSuccess(Resources_Commissioning.txtChangeIP);
                        }
                        catch(NSwag.ApiException ex)
                        {
                            logger.Error($"Error when rebooting device, status code: {ex.StatusCode}");
                            report.ReportAddError(Resources_Commissioning.txtChangeIP, "");
                            errorUsingAPi = true;
                        }
                        catch(Exception ex)
                        {
                            logger.Fatal(ex);
                            report.ReportAddError(Resources_Commissioning.txtChangeIP, "");
                            errorUsingAPi = true;
                        }
                    }
                    #endregion
                    // Sends back the settings object read at the start, with Enabled set to the
                    // inverse of IsAccessLocked. Failures are only logged.
                    if (apiResponse != null)
                    {
                        // Do the same for API availability
                        apiResponse.Enabled = !device.ControllerData.ApiAccessSettings.IsAccessLocked;

                        try // must not check status code after reboot
                        {
                            await deviceApi.DeviceConfigApiSetAsync(apiResponse);
                        }
                        catch (NSwag.ApiException ex)
                        {
                            logger.Error($"Error when setting ApiSetResponse to previous state, status code: {ex.StatusCode}");
                        }
                        catch (Exception ex)
                        {
                            logger.Fatal(ex);
                        }
                    }

                    #endregion

                    device.Progress = 100;
                    device.ActionText = string.Empty;

                    // Check if the controller is MH, SH or FH
                    report.ReportAddInformation(string.Empty);
                    // Each named controller type adds its own success line, plus a reboot hint
                    // when needed, then jumps to the None case. That case adds the common notes,
                    // attaches the report and sets the result. Any other type value throws
                    // ArgumentOutOfRangeException, caught at 1152, after everything has already
                    // been written.
                    switch (device.ControllerData.Type)
                    {
                        case EnumControllerType.Homelynk:
                            // HomeLynk
                            report.ReportAddInformation($"{Resources_Commissioning.HLCommissioningSuccessful}");
                            if (controllerRebootNeeded) report.ReportAddInformation(Resources_Commissioning.txtCheckIpAndWaitReboot);
                            goto case EnumControllerType.None;
                        case EnumControllerType.Spacelynk:
                            report.ReportAddInformation($"{Resources_Commissioning.SLCommissioningSuccessful}");
                            if (controllerRebootNeeded) report.ReportAddInformation(Resources_Commissioning.txtCheckIpAndWaitReboot);
                            goto case EnumControllerType.None;
                        case EnumControllerType.Fellerlynk:
                        {
                            report.ReportAddInformation($"{Resources_Commissioning.FLCommissioningSuccessful}");
                            if (controllerRebootNeeded)
                                report.ReportAddInformation(Resources_Commissioning
                                    .txtCheckIpAndWaitReboot);
                            goto case EnumControllerType.None;
                        }
                        case EnumControllerType.None:
                            report.ReportAddInformation(Resources_Commissioning.txtChangePasword);
                            report.ReportAddInformation(Resources_Commissioning.txtCustomDataWarning);
                            // This is the only place the report is attached to the device. The
                            // failure paths leave the report that was cleared at 156.
                            CommonFunctionsHelper.UpdateReportText(device, report.Report);

                            // this is for controller who get a new IP address after reboot
                            if (!errorUsingAPi)
                            {
                                // Only when no step failed, IsUsingDefaultSettings is set to the
                                // IsAccessLocked value, which decides how the next run tries to
                                // reach the controller.
                                device.ControllerData.ApiAccessSettings.IsUsingDefaultSettings = device.ControllerData.ApiAccessSettings.IsAccessLocked;
                            }

                            result = true;

                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                catch (PasswordException)
                {
                    var message = Resources_Commissioning.txtIncorrectControllerPassword;
                    CommonFunctionsHelper.UpdateActionText(device, message, message, "");
                    ApplyFailureOnDevice(conf, device);
                    result = false;
                }
                catch (ControllerTypeException)
                {
                    var message = string.Format(Resources_Commissioning.wrongControllerType, device.ControllerData.Type);
                    CommonFunctionsHelper.UpdateActionText(device, message, message, "");
                    ApplyFailureOnDevice(conf, device);
                    result = false;
                }
                catch (TimeoutException e)
                {
                    var message = "Error Timeout : " + e.Message;
                    CommonFunctionsHelper.UpdateActionText(device, message, message, "");
                    ApplyFailureOnDevice(conf, device);
                    result = false;
                }
                catch (DeviceNotFoundException onfException)
                {
                    var message = Resources_Commissioning.statusErrorDeviceNotFound + " : " + onfException.Message;
                    CommonFunctionsHelper.UpdateActionText(device, message, message, "");
                    ApplyFailureOnDevice(conf, device);
                    result = false;
                }
                catch (OperationCanceledException ocException)
                {
                    var message = Resources_Commissioning.statusErrorDownloadCancelled;
                    CommonFunctionsHelper.UpdateActionText(device, message, message + " : " + ocException.Message, "");
                    ApplyFailureOnDevice(conf, device);
                    result = false;
                }
                catch (Exception e)
                {
                    var message = Resources_Commissioning.statusErrorUnexpectedException + " : " + e.Message;
                    CommonFunctionsHelper.UpdateActionText(device, message, message, "");
                    ApplyFailureOnDevice(conf, device);
                    result = false;
                }
            }
            finally
            {
                // Runs on every exit, including the early returns, so the action list and the
                // in-progress flag are always reset.
                device.Actions.Clear();
                device.IsBeingCommissioned = false;
            }

            return result;
        }

        /// <summary>
        /// The parameter order is the reverse of CommonFunctionsHelper.ApplyFailureOnDevice. Only
        /// the SMode and controller configurators are handled; any other object is ignored.
        /// </summary>
        private static void ApplyFailureOnDevice(object conf = null, DeviceViewModel device = null)
        {
            if (conf != null)
            {
                if (conf is SModeConfigurator)
                    ((SModeConfigurator)conf).ApplyFailure();
                else if (conf is ControllerConfigurator)
                    ((ControllerConfigurator)conf).ApplyFailure();
            }

            if (device != null)
            {
                var color = (Color)ColorConverter.ConvertFromString(ZallanexRed);
                device.ProgressColor = new SolidColorBrush(color);
                device.ConfigurationStatus = Resources_Commissioning.failed;
                device.IsBeingCommissioned = false;
            }
        }

        private static string CurrentExecutionDirectory()
        {
            // CodeBase is a file URI. Its path is unescaped so encoded characters such as %20 turn
            // back into spaces before the folder is taken from it.
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
        }

        private static string GetModbusDeviceName(ControllerModbusDevice modbusDevice)
        {
            // For example, name "Meter" with DeviceId 7 gives "Meter <tag> #7".
            // GetModbusDeviceIdFromName reads the 7 back from the part after the last '#'.
            return $"{modbusDevice.Name} {ManagedTag} #{modbusDevice.DeviceId}";
        }

        private static int? GetModbusDeviceIdFromName(NSwag.ModbusDevice modbusDevice)
        {
            // A name without '#' is parsed whole, and text that is not a number gives null.
            // Callers skip such devices in the patch loop.
            if (int.TryParse(modbusDevice.Name.Split('#').LastOrDefault(), out var deviceId))
                return deviceId;
            return null;
        }

        private static NSwag.ModbusDeviceCreateProfile GetModbusDeviceProfile(ControllerModbusDevice modbusDevice)
        {
            // Searches the generated enum for the member whose EnumMember attribute value equals
            // the model's profile text. Members without that attribute are passed over. An unknown
            // profile throws, which fails the whole Modbus devices step.
            var member = typeof(NSwag.ModbusDeviceCreateProfile).GetMembers().FirstOrDefault(c =>
            {
                var attributes = c.GetCustomAttributes(typeof(EnumMemberAttribute), false);
                return attributes.Length != 0 && ((EnumMemberAttribute)attributes[0]).Value == modbusDevice.Profile;
            });

            if (member == null)
                throw new Exception("Unsupported Modbus profile: " + modbusDevice.Profile);

            return (NSwag.ModbusDeviceCreateProfile)Enum.Parse(typeof(NSwag.ModbusDeviceCreateProfile), member.Name);
        }

        private static Version GetControllerVersion(NSwag.DeviceInfo infos)
        {
            try
            {
                var firmware = infos.Firmware;
                // Anything from the first '-' on is dropped before parsing. For example "2.7.1-rc"
                // gives 2.7.1. A string with fewer than three numeric parts throws inside the try,
                // is logged, and gives 0.0.0, which fails the 2.0.0 minimum.
                if (firmware.Contains('-'))
                {
                    firmware = firmware.Substring(0, firmware.IndexOf('-'));
                }
                var split = firmware.Split('.');
                var major = int.Parse(split[0]);
                var minor = int.Parse(split[1]);
                var revision = int.Parse(split[2]);
                return new Version(major, minor, revision);
            }
            catch (Exception ex)
            {
                logger.Error($"exception while parsing firmware version: '{infos.Firmware}'\r\n{ex}");
            }
            return new Version(0, 0, 0);
        }

        private static void CheckFirmwareVersion(Version firmwareVersion, out bool firmwareMinimalVersion, out bool controllerFirmwareSupportsTouchUpdate)
        {
            firmwareMinimalVersion = false;
            var minimalVersion = new Version(2, 0, 0);
            if (firmwareVersion >= minimalVersion)
            {
                firmwareMinimalVersion = true;
            }
            controllerFirmwareSupportsTouchUpdate = firmwareVersion >= MinimalControllerVersionForTouchUpdate;
        }

        private static NSwag.KnxDt KnxDataTypeToKnxDt(KnxDataType kdt)
        {
            // Each model data type maps to one member of the generated enum. Any type not listed
            // here falls to the same member as the 1-bit type.
            switch (kdt)
            {
                case KnxDataType.W4KKnxDataTypes_DT_1BIT:
                    return NSwag.KnxDt._0;
                case KnxDataType.W4KKnxDataTypes_DT_1BITCONTROLLED:
                    return NSwag.KnxDt._1;
                case KnxDataType.W4KKnxDataTypes_DT_4BITSIGNEDMAGNITUDE:
                    return NSwag.KnxDt._2;
                case KnxDataType.W4KKnxDataTypes_DT_8BITSIGNEDMAGNITUDE:
                    return NSwag.KnxDt._3;
                case KnxDataType.W4KKnxDataTypes_DT_8BITUNSIGNEDMAGNITUDE:
                    return NSwag.KnxDt._4;
                case KnxDataType.W4KKnxDataTypes_DT_VALUE_1_UCOUNT:
                    return NSwag.KnxDt._5;
                case KnxDataType.W4KKnxDataTypes_DT_VALUE_1_UCOUNT_8BIT:
                    return NSwag.KnxDt._6;
                case KnxDataType.W4KKnxDataTypes_DT_VALUE_2_UCOUNT:
                    return NSwag.KnxDt._7;
                case KnxDataType.W4KKnxDataTypes_DT_VALUE_2_UCOUNT_8BIT:
                    return NSwag.KnxDt._8;
                case KnxDataType.W4KKnxDataTypes_DT_VALUE_TEMP:
                    return NSwag.KnxDt._9;
                case KnxDataType.W4KKnxDataTypes_DT_VALUE_TEMPD:
                    return NSwag.KnxDt._10;
                case KnxDataType.W4KKnxDataTypes_DT_VALUE_TEMPF:
                    return NSwag.KnxDt._11;
                case KnxDataType.W4KKnxDataTypes_DT_VALUE_TEMPF_8BIT:
                    return NSwag.KnxDt._12;
                case KnxDataType.W4KKnxDataTypes_DT_VALUE_LUX:
                    return NSwag.KnxDt._13;
                case KnxDataType.W4KKnxDataTypes_DT_VALUE_WSP:
                    return NSwag.KnxDt._14;
                case KnxDataType.W4KKnxDataTypes_DT_VALUE_PRESSURE:
                    return NSwag.KnxDt._15;
                case KnxDataType.W4KKnxDataTypes_DT_VALUE_PRESSURE_8BIT:
                    return NSwag.KnxDt._16;
                case KnxDataType.W4KKnxDataTypes_DT_VALUE_TIME1:
                    return NSwag.KnxDt._17;
                case KnxDataType.W4KKnxDataTypes_DT_VALUE_TIME2:
                    return NSwag.KnxDt._18;
                case KnxDataType.W4KKnxDataTypes_DT_VALUE_TIME3:
                    return NSwag.KnxDt._19;
                case KnxDataType.W4KKnxDataTypes_DT_VALUE_AMPLITUDE:
                    return NSwag.KnxDt._20;
                case KnxDataType.W4KKnxDataTypes_DT_SCALING:
                    return NSwag.KnxDt._21;
                case KnxDataType.W4KKnxDataTypes_DT_ANGLE:
                    return NSwag.KnxDt._22;
                case KnxDataType.W4KKnxDataTypes_DT_PERCENT_U8:
                    return NSwag.KnxDt._23;
                case KnxDataType.W4KKnxDataTypes_DT_DECIPERCENT_U8:
                    return NSwag.KnxDt._24;
                case KnxDataType.W4KKnxDataTypes_DT_PERCENT_V8:
                    return NSwag.KnxDt._25;
                case KnxDataType.W4KKnxDataTypes_DT_PERCENT_V16:
                    return NSwag.KnxDt._26;
                case KnxDataType.W4KKnxDataTypes_DT_PERCENT_V32:
                    return NSwag.KnxDt._27;
                case KnxDataType.W4KKnxDataTypes_DT_REL_SIGNED:
                    return NSwag.KnxDt._28;
                case KnxDataType.W4KKnxDataTypes_DT_DEG_KELVIN:
                    return NSwag.KnxDt._29;
                case KnxDataType.W4KKnxDataTypes_DT_DEG_KELVIN_REL16:
                    return NSwag.KnxDt._30;
                case KnxDataType.W4KKnxDataTypes_DT_DEG_KELVIN_REL32:
                    return NSwag.KnxDt._31;
                case KnxDataType.W4KKnxDataTypes_DT_DEG_KELVIN_REL_SIGNED:
                    return NSwag.KnxDt._32;
                case KnxDataType.W4KKnxDataTypes_DT_KELVIN_PER_PERCENT:
                    return NSwag.KnxDt._33;
                case KnxDataType.W4KKnxDataTypes_DT_PERCENT_PER_SECOND:
                    return NSwag.KnxDt._34;
                case KnxDataType.W4KKnxDataTypes_DT_DELTA_HOURS:
                    return NSwag.KnxDt._35;
                case KnxDataType.W4KKnxDataTypes_DT_DELTA_MINUTES:
                    return NSwag.KnxDt._36;
                case KnxDataType.W4KKnxDataTypes_DT_DELTA_SECONDS:
                    return NSwag.KnxDt._37;
                case KnxDataType.W4KKnxDataTypes_DT_STEPS_PER_SECOND:
                    return NSwag.KnxDt._38;
                default:
                    return NSwag.KnxDt._0;
            }
        }

        /// <summary>
        /// Waits in two phases of at most 121 polls about 1 s apart: first until the API stops
        /// answering, then until it answers again. A phase that uses up all polls leaves retries at
        /// 121 and throws TimeoutException. A cancel returns quietly without an error.
        /// </summary>
        private static async Task WaitForControllerToReboot(NSwag.Api.DeviceApi testApi, CancellationToken cancelToken)
        {
            var retries = 0;

            logger.Info("Controller is shutting down, waiting for it to be offline.");
            do
            {
                await Task.Delay(1000);
                if (cancelToken.IsCancellationRequested)
                    return;

                // sometimes it answers quickly still
                if (!await IsControllerReady())
                    break;

                if (cancelToken.IsCancellationRequested)
                    return;

                retries++;
            } while (retries <= 120);

            if (retries > 120)
            {
                logger.Error("Controller never shut down");
                throw new TimeoutException("Controller never shut down.");
            }

            logger.Info("Controller is rebooting, waiting for it to be available.");
            retries = 0;
            do
            {
                await Task.Delay(1000);
                if (cancelToken.IsCancellationRequested)
                    return;

                if (await IsControllerReady())
                    break;

                if (cancelToken.IsCancellationRequested)
                    return;

                retries++;
            } while (retries <= 120);

            if (retries > 120)
            {
                logger.Error("Controller never became available");
                throw new TimeoutException("Controller never became available.");
            }

            // Only an ApiException counts as not ready. Other exceptions from the call, such as a
            // failed connection, are not caught here and leave the method.
            async Task<bool> IsControllerReady()
            {
                try
                {
                    await testApi.DeviceConfigApiGetAsync();
                    return true;
                }
                catch (NSwag.ApiException)
                {
                    return false;
                }
            }
        }

        private static async Task CustomizeAddressForScheduler(GroupAddress groupAddress, NSwag.Api.KnxApi knxApi, IDictionary<int, string> groupAddressNames)
        {
            // Replaces the object at this address with the fixed data type, an empty unit and a
            // five-entry value list, keyed "0" to "4". The name comes from the shared address-name
            // dictionary.
            var knxObjCreate = new NSwag.KnxGrpObj{
                Address = Strings.GaToString(groupAddress.Address),
                Datatype = NSwag.KnxDt._19,
                Units = "",
                Name = groupAddressNames[groupAddress.Address],
                Tags = ManagedTags,
                Enums = new NSwag.Enums()
            };
            knxObjCreate.Enums.AdditionalProperties.Add("0", "auto");
            knxObjCreate.Enums.AdditionalProperties.Add("1", "comfort");
            knxObjCreate.Enums.AdditionalProperties.Add("2", "standby");
            knxObjCreate.Enums.AdditionalProperties.Add("3", "eco");
            knxObjCreate.Enums.AdditionalProperties.Add("4", "protection");

            try
            {
                await knxApi.KnxGrpPutAsync(knxObjCreate, knxObjCreate.Address);
            }
            catch (NSwag.ApiException ex)
            {
                // A failed put is only logged, so the scheduler is still created at 1478.
                if (ex.StatusCode != 200)
                {
                    logger.Error("Something wrong happened when Customizing grp Address for scheduller " + knxObjCreate.Address + ".");
                    Console.WriteLine("Something wrong happened when Customizing grp Address for scheduller " + knxObjCreate.Address + ".");
                }
            }
        }

        /// <summary>
        /// Matches the names given in SetSchedulersAsync, which end with "_" followed by the tag.
        /// </summary>
        private static bool IsManagedByEconfigure(NSwag.Scheduler scheduler) => scheduler.Name.EndsWith(ManagedTag);

        /// <summary>
        /// The main group is the number before the first '/'. For example "12/3/4" is managed and
        /// deleted, while "13/0/1" is kept. A non-numeric main group throws FormatException.
        /// </summary>
        private static bool IsManagedByEconfigure(NSwag.KnxGrpObj address) => int.Parse(address.Address.Split('/')[0]) < 13;

        private static async Task DeleteManagedSchedulers(NSwag.Api.SchedulerApi schedulerApi)
        {
            var schedulers = await schedulerApi.SchedulerListAsync();

            // All matching deletions run at once, and WhenAll waits for every one of them. The
            // first failure is rethrown to the scheduler step.
            var tasks = schedulers.Where(c => IsManagedByEconfigure(c)).Select(scheduler => schedulerApi.SchedulerDelAsync(scheduler.Id.Value));

            await Task.WhenAll(tasks);
        }


        private static async Task SetSchedulersAsync(NSwag.Api.SchedulerApi schedulerApi, NSwag.Api.KnxApi knxApi, DeviceViewModel device, IDictionary<int, string> groupAddressNames)
        {
            // Each OPC bus device uses the first group address of its first function. It gets a
            // scheduler only when that address was saved in the group-address step. Addresses with
            // datapoint id "HM" get the value list from CustomizeAddressForScheduler first.
            var busDevices = device.Parent.Installation.GetBusDevices(BusType.OPC);
            foreach (var busDevice in busDevices)
            {
                var ga = ((BusFunction)busDevice.GetFunctions().First()).GetGroupAddresses(false).FirstOrDefault();

                if (ga != null)
                {
                    var grpaddrInDevice = device.ControllerGroupAddresses.FirstOrDefault(c => c.Address == ga.Address);
                    if (grpaddrInDevice != null)
                    {
                        if (grpaddrInDevice.DatapointId == "HM")
                        {
                            await CustomizeAddressForScheduler(grpaddrInDevice, knxApi, groupAddressNames);
                        }

                        // Each scheduler is active all year, from 1 January to 31 December. It
                        // targets the address in string form and is named after the bus device
                        // plus the tag.
                        var scheduler = new NSwag.Scheduler{
                            Object = Strings.GaToString(grpaddrInDevice.Address),
                            Active = true,
                            End_day = 31,
                            Start_day = 1,
                            Sortorder = null,
                            Start_month = 1,
                            Name = busDevice.Name + "_" + ManagedTag,
                            End_month = 12
                        };

                        try
                        {
                            await schedulerApi.SchedulerPostAsync(scheduler);
                        }
                        catch (NSwag.ApiException)
                        {
                            logger.Error("Something wrong happened when posting virtual device " + busDevice.Name + ".");
                        }
                    }
                    else
                    {
                        logger.Error("Group address corresponding to virtual device " + busDevice.Name + " not found.");
                    }
                }
            }

        }

        private static async Task DeleteManagedGroupAddresses(NSwag.Api.KnxApi knxApi)
        {
            var groupAddresses = await knxApi.KnxGrpsListAsync();

            foreach (var address in groupAddresses)
            {
                // Delete only the addresses with a main group below 13.
                // These addresses are managed during commission.
                if (IsManagedByEconfigure(address))
                {
                    await knxApi.KnxGrpDelAsync(address.Address);
                }
            }
        }

        /// <summary>
        /// Builds one object per model address, saves them all in one batch, and then records the
        /// model address for each item the controller returns. First throws if the controller
        /// returns an address that is not in the input.
        /// </summary>
        private static async Task GroupAddressesSet(IEnumerable<ControllerGroupAddress> groupAddressesFromOmega, NSwag.Api.KnxApi knxApi, DeviceViewModel device, IDictionary<int, string> groupAddressNames)
        {
            var groupAddressesToSave = new List<NSwag.KnxGrpObj>();

            foreach (var grpAddrOmegaObject in groupAddressesFromOmega)
            {
                var omegaGa = grpAddrOmegaObject.GroupAddress;
                var knxObjCreate = new NSwag.KnxGrpObj{
                    Address = Strings.GaToString(omegaGa.Address),
                    Datatype = KnxDataTypeToKnxDt(grpAddrOmegaObject.DataType),
                    Units = grpAddrOmegaObject.Unit,
                    Name = groupAddressNames[omegaGa.Address],
                    Tags = ManagedTags
                };

                // For the TIME3 type, a scene value list is only added when the channel
                // datapoint's DPT starts with "17." and the address is linked to a scene.
                if (grpAddrOmegaObject.DataType == KnxDataType.W4KKnxDataTypes_DT_VALUE_TIME3)
                {
                    var dpt = omegaGa.Function.Channel.Type.Datapoints.FirstOrDefault(d => d.Id == omegaGa.DatapointId).MainCC.DPT;
                    if (dpt != null && dpt.StartsWith("17.") && omegaGa.Link.LinkType == LinkType.Scene)
                    {
                        CustomizeSceneGroupAddress(omegaGa, knxObjCreate);
                    }
                }

                groupAddressesToSave.Add(knxObjCreate);
            }

            if (groupAddressesToSave.Count > 0)
            {
                var result = await knxApi.KnxGrpsSaveAsync(groupAddressesToSave);
                foreach (var item in result)
                {
                    var address = Strings.StringToGa(item.Address);
                    var omegaGa = groupAddressesFromOmega.First(c => c.GroupAddress.Address == address);
                    device.ControllerGroupAddresses.Add(omegaGa.GroupAddress);
                }
            }

        }

        // Only scenes addresses can be set with scene values
        private static async Task SetSceneGroupAddress(GroupAddress ga, NSwag.Api.KnxApi knxApi, DeviceViewModel device, IDictionary<int, string> groupAddressNames)
        {
            // Skips addresses that the group-address step or an earlier scene already created. A
            // successful post adds the address to the list, so a later scene with the same address
            // is skipped too.
            if (device.ControllerGroupAddresses.FirstOrDefault(grp => grp.Address == ga.Address) != null)
            {
                // This one is already created
                return;
            }

            var knxobjcreate = new NSwag.KnxGrpObj{
                Address = Strings.GaToString(ga.Address),
                Datatype = NSwag.KnxDt._19,
                Units = "",
                Name = groupAddressNames[ga.Address],
                Tags = ManagedTags
            };

            CustomizeSceneGroupAddress(ga, knxobjcreate);

            try
            {
                await knxApi.KnxGrpPostAsync(knxobjcreate);
                device.ControllerGroupAddresses.Add(ga);
                Console.WriteLine("grp address for scene: " + knxobjcreate.Address);
            }
            catch (NSwag.ApiException)
            {
                logger.Error("error in grp address for scene: " + knxobjcreate.Address);
                Console.WriteLine("error in grp address for scene: " + knxobjcreate.Address);
            }
        }

        private static void CustomizeSceneGroupAddress(GroupAddress ga, NSwag.KnxGrpObj createdGa)
        {
            // Replaces any existing value list with a single entry. The key is the engine's scene
            // number minus one, so scene number 1 becomes key "0", labelled with the scene name.
            createdGa.Enums = new NSwag.Enums();
            var engine = (KnxSceneEngine)SceneDesigner.CreateEngine(ga.Link.Scene);
            createdGa.Enums.AdditionalProperties[(engine.GetNumber() - 1).ToString()] = ga.Link.Scene.Name;
        }

        private static void SetTermostatMinMax(NSwag.Widgets widgetForHL)
        {
            // Only thermostat widget types get bounds, and existing keys are kept.
            // CreateWidgetForApi always builds an empty settings dictionary, so these widgets
            // always get 7 and 40 here.
            if (widgetForHL.Type == "se-thermostat" || widgetForHL.Type == "se-thermostat-vdc")
            {
                if (!widgetForHL.Settings.ContainsKey("setpoint-min"))
                    widgetForHL.Settings.Add("setpoint-min", 7);
                if (!widgetForHL.Settings.ContainsKey("setpoint-max"))
                    widgetForHL.Settings.Add("setpoint-max", 40);
            }
        }

        private static async Task<NSwag.TouchAppConfig> GetWidgetsFromInstallation(List<NSwag.Floors> floors,
            ControllerConfigurator config,
            Installation installation,
            NSwag.Api.KnxApi knxApi,
            DeviceViewModel device,
            IDictionary<int, string> groupAddressNames)
        {
            // Every widget is placed by its domain. A room uses itself and its parent floor, a
            // room group uses its parent room and grandparent floor, and anything else is a floor
            // with room 0 and the common-area name. A custom parameter for the widget, when found,
            // overrides the room number and name. Scene widgets are added after all the others.
            var widgetsFromOmega = config.GetWidgets(true);

            var settings = new NSwag.Settings{
                Theme = -1,
                Main_screen = true,
                Dropdown_rooms_menu = false
            };

            var themes = GetThemes();

            var customParameterHelper = new DeviceCustomParameterHelper();

            foreach (var widget in widgetsFromOmega)
            {
                var domain = widget.Domain;

                int roomNb;
                string roomName, floorName;
                int floorNb;

                if (domain.DomainType == DomainType.Room)
                {
                    roomNb = domain.Id;
                    roomName = domain.Name;
                    floorNb = domain.Parent.Id;
                    floorName = domain.Parent.Name;
                }
                else if (domain.DomainType == DomainType.GroupRooms)
                {
                    roomNb = domain.Parent.Id;
                    roomName = domain.Parent.Name;
                    floorNb = domain.Parent.Parent.Id;
                    floorName = domain.Parent.Parent.Name;
                }
                else
                {
                    roomNb = 0;
                    roomName = Resources_Commissioning.commonArea;
                    floorNb = domain.Id;
                    floorName = domain.Name;
                }

                int objectRoomNb;
                string objectRoomName;
                if (customParameterHelper.GetParameter(widget.Source.ItemId, widget.Source.WidgetGroupId, out objectRoomNb, out objectRoomName)
               )
                {
                    roomNb = objectRoomNb;
                    roomName = objectRoomName;
                }

                var apiWidget = CreateWidgetForApi(widget);
                SetTermostatMinMax(apiWidget);
                AddWidgetToRoom(floors, apiWidget, roomName, roomNb, floorName, floorNb);
            }
            await AddWidgetScene(floors, knxApi, device, installation, groupAddressNames);

            // Theme -1, the fixed three themes and version 2 are sent with every generated
            // configuration.
            return new NSwag.TouchAppConfig
            {
                Floors = floors,
                Title = "eConfigure",
                Themes = themes,
                Version = 2f,
                Settings = settings
            };
        }

        private static async Task AddWidgetScene(List<NSwag.Floors> floors,
            NSwag.Api.KnxApi knxApi,
            DeviceViewModel device,
            Installation installation,
            IDictionary<int, string> groupAddressNames)
        {
            var scenes = installation.GetScenes();

            foreach (var scene in scenes)
            {
                var sceneGaDec = scene.Link.GetGroupAddresses(false);
                // Grouping and flattening again keeps all addresses, so this is the first address
                // returned by the scene link. A scene without an address gets no widget.
                var grpAddr = sceneGaDec.GroupBy(ga => ga.Address).SelectMany(r => r).FirstOrDefault();
                var listOfGrpAddresses = new Dictionary<string, string>();

                if (grpAddr != null)
                {
                    await SetSceneGroupAddress(grpAddr, knxApi, device, groupAddressNames);
                    listOfGrpAddresses.Add("scene", Strings.GaToString(grpAddr.Address));
                }

                var engine = SceneDesigner.ApplyKnxEngine(scene);
                // The widget stores the zero-based scene number, the same offset
                // CustomizeSceneGroupAddress uses for its value key.
                var sceneNb = engine.GetNumber() - 1;

                if (listOfGrpAddresses.Any())
                {
                    var widgetByScene = CreateWidgetForApiFromScene(scene.Name, scene.Id, listOfGrpAddresses, sceneNb);
                    // A null domain, including the case flagged by GetSceneDomain, puts the widget
                    // in the common area of the common floor. A room group gets its grandparent's
                    // name as floor name but its own id as floor number. Every scene widget is
                    // given room number 0.
                    Domain domain = GetSceneDomain(scene);

                    if (domain == null)
                    {
                        AddWidgetToRoom(floors, widgetByScene, Resources_Commissioning.commonArea, 0, Resources_Commissioning.commonFloor, 0);
                    }
                    else if (domain.DomainType == DomainType.Floor)
                    {
                        AddWidgetToRoom(floors, widgetByScene, Resources_Commissioning.commonArea, 0, domain.Name, domain.Id);
                    }
                    else if (domain.DomainType == DomainType.GroupRooms)
                    {
                        AddWidgetToRoom(floors, widgetByScene, domain.Name, 0, domain.Parent.Parent.Name, domain.Id);
                    }
                    else if (domain.DomainType == DomainType.Room)
                    {
                        AddWidgetToRoom(floors, widgetByScene, domain.Name, 0, domain.Parent.Name, domain.Id);
                    }
                }
            }
        }

        private static Domain GetSceneDomain(Scene scene)
        {

            // Starts from the first channel's device domain. A later channel in a different domain
            // replaces it. If that domain's parent is an area group or area part, the domain
            // itself is used and its name recorded, and a name already recorded flags the scene so
            // that null is returned. Otherwise the parent domain is used. The last domain assigned
            // is returned.
            Domain domain = null;
            var roomNames = new HashSet<string>();
            var isFacadeScene = false;

            if (scene.Link != null)
            {
                var i = 0;
                foreach (var function in scene.Link.GetFunctions(FunctionType.Channel))
                {
                    i++;
                    //here devices could be used inside the scene from a different area that in which it was placed.
                    //we get the domain from the first device as we don't allow the scenes to use such cases
                    if (domain == null || function.Device.Domain.Name != domain.Name)
                    {
                        domain = function.Device.Domain;

                        if (i > 1)
                        {
                            if (function.Device.Domain.Parent != null)
                            {
                                if (function.Device.Domain.Parent.DomainType == DomainType.AreaGroup ||
                                    function.Device.Domain.Parent.DomainType == DomainType.AreaPart)
                                {
                                    domain = function.Device.Domain;
                                    var roomName = domain.Name;
                                    if (roomNames.Contains(roomName))
                                    {
                                        //facade case
                                        isFacadeScene = true;
                                    }
                                    roomNames.Add(roomName);

                                }
                                else // in building 
                                {
                                    domain = function.Device.Domain.Parent;
                                    var roomName = domain.Parent.Name;
                                }
                            }
                        }
                    }
                }
            }

            if (isFacadeScene)
            {
                return null;
            }
            return domain;
        }

        private static List<NSwag.Themes> GetThemes()
        {
            // The same three themes, with paths "1" to "3", are sent every time.
            return new List<NSwag.Themes>
            {
                new NSwag.Themes{
                    Name = "Red",
                    Path = "1"
                },
                new NSwag.Themes{
                    Name = "Black",
                    Path = "2"
                },
                new NSwag.Themes{
                    Name = "Blue",
                    Path = "3"
                }
            };
        }

        private static NSwag.Widgets CreateWidgetForApiFromScene(string name, int sceneId, Dictionary<string, string> objects, int sceneNb)
        {
            var uuid = GenerateUUID();
            // Scene widgets always list the "General" system. The "ecid" property carries the
            // model scene id so the widget can be traced back to the scene.
            var systemcontrolled = new List<string>{"General"};
            var settings = new Dictionary<string, object>();
            settings.Add("scene-1-value", sceneNb);
            settings.Add("scene-1-name", name);
            var widget = new NSwag.Widgets{
                Title = name,
                Settings = settings,
                Systems = systemcontrolled,
                Uid = uuid,
                Type = "se-scene",
                Objects = objects,
                AdditionalProperties = {{"ecid", sceneId}}
            };
            return widget;
        }

        private static NSwag.Widgets CreateWidgetForApi(ControllerWidget widget)
        {
            var uuid = GenerateUUID();
            var title = widget.Name;
            var systemcontrolled = GetSystemListFromString(widget.Systems);
            var type = widget.Type;
            // Object addresses are turned into strings, and systems are split on spaces. Settings
            // start empty, and the "ecid" property holds the model source id.
            var objects = GetDictionaryForHL(widget.Objects);
            var settings = new Dictionary<string, object>();
            var widgetForHl = new NSwag.Widgets{
                Title = title,
                Settings = settings,
                Systems = systemcontrolled,
                Uid = uuid,
                Type = type,
                Objects = objects,
                AdditionalProperties = {{"ecid", widget.Source.Id}}
            };
            return widgetForHl;
        }

        private static void AddWidgetToRoom(List<NSwag.Floors> floors, NSwag.Widgets widget, string roomName, int roomNb,
            string floorName, int floorNb)
        {
            // Floors are matched by title and rooms by title within a floor. A floor and room
            // object is built on every call but only used when new, so for an existing floor the
            // floor number passed here is ignored. Any exception is logged and the widget is
            // dropped.
            try
            {
                var room = new NSwag.Rooms{
                    Title = roomName,
                    Floor = floorNb,
                    Widgets = new List<NSwag.Widgets>()
                };
                room.AdditionalProperties.Add("ecid", roomNb);
                var floor = new NSwag.Floors{
                    Rooms = new List<NSwag.Rooms>(),
                    Title = floorName
                };
                floor.AdditionalProperties.Add("ecid", floorNb);
                // Check if the floor was already created by another widget
                if (floors.Exists(f => f.Title == floorName))
                {
                    var existingFloor = floors.FirstOrDefault(f => f.Title == floorName);
                    if (existingFloor != null)
                    {
                        var existingRooms = existingFloor.Rooms;
                        if (existingRooms.Any(r => r.Title == roomName))
                        {
                            var existingRoom = existingRooms.FirstOrDefault(r => r.Title == roomName);
                            if (existingRoom != null)
                            {
                                existingRoom.Widgets.Add(widget);
                            }
                        }
                        else
                        {
                            // floor already exist, room doesn't
                            room.Widgets.Add(widget);
                            existingRooms.Add(room);
                        }
                    }
                }
                else
                {
                    // if the floor wasn't created, we need to create the room
                    room.Widgets.Add(widget);
                    floor.Rooms.Add(room);
                    floors.Add(floor);
                }
            }
            catch (Exception e)
            {
                logger.Error($"Error in AddWidgetToRoom\r\n{e}");
                Console.WriteLine($"Error in AddWidgetToRoom\r\n{e}");
            }
        }

        private static Dictionary<string, string> GetDictionaryForHL(IDictionary<string, int> objects)
        {
            // Keeps each key and converts each integer group address to its string form with
            // Strings.GaToString.
            return objects.ToDictionary(item => item.Key, item => Strings.GaToString(item.Value));
        }

        private static List<string> GetSystemListFromString(string systems)
        {
            // Splits on single spaces, so two spaces in a row give an empty entry. A null string
            // gives an empty list.
            if (systems != null)
                return systems.Split(' ').ToList();
            return new List<string>();
        }

        private static string GenerateUUID()
        {
            // A new GUID with its dashes removed, which gives 32 hex characters.
            return Guid.NewGuid().ToString().Replace("-", "");
        }

        private static async Task<bool> PingHomeLynk(string address, CancellationToken cancelToken)
        {
            var isConnectedToHL = false;
            var pingIterator = 0;

            // Only a ping that returns counts toward the limit of five. A ping that throws is
            // retried after 750 ms without counting, until one returns or the token is cancelled.
            while (!isConnectedToHL && pingIterator < 5)
            {
                if (cancelToken.IsCancellationRequested)
                    break;

                try
                {
                    isConnectedToHL = await PingPong.PingHost(address);
                    pingIterator++;
                }
                catch (Exception)
                {
                    await Task.Delay(750);
                }
            }

            return isConnectedToHL;
        }

        private static bool UserIsInAdministrators()
        {
            var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        private static async Task<bool> ChangeIpBeforeControllerCommissioning(NSwag.Api.DeviceApi testApi, bool tryDefaultSettings, CancellationToken token, DeviceViewModel device)
        {
            // The administrator check only decides what is logged. The search for the controller's
            // interface runs either way.
            if (UserIsInAdministrators())
            {
                Console.WriteLine("User is administrator");
                logger.Info("User is administrator");
            }
            else
            {
                Console.WriteLine("User is not administrator");
                logger.Info("User is not administrator");
            }

            return await NetworkConfigurator.TryFindControllerNetworkInterface(testApi, tryDefaultSettings, token, device);
        }

        private static NSwag.NetworkLanSettings ConfigureHlNetwork(Controller controllerData)
        {
            var ethernetConfiguration = controllerData.EthernetConfiguration;

            // Anything other than StaticIP, DHCP included, is sent as the _0 member. MTU is left
            // null.
            var protocol = NSwag.NetworkLanSettingsProto._0;
            if (ethernetConfiguration.Protocol == EthernetProtocol.Dhcp)
            {
                protocol = NSwag.NetworkLanSettingsProto._0;
            }
            else if (ethernetConfiguration.Protocol == EthernetProtocol.StaticIP)
            {
                protocol = NSwag.NetworkLanSettingsProto._1;
            }

            var networkConfig = new NSwag.NetworkLanSettings{
                Ipaddr = ethernetConfiguration.IPAddress,
                Dns_alt = ethernetConfiguration.Dns2,
                Mtu = null,
                Dns = ethernetConfiguration.Dns1,
                Gateway = ethernetConfiguration.GatewayIP,
                Proto = protocol,
                Netmask = ethernetConfiguration.NetworkMask
            };

            return networkConfig;
        }

        /// <summary>
        /// Being async void, callers cannot await it or see its errors, so exceptions are caught
        /// here and shown in a modal dialog on the main window.
        /// </summary>
        public static async void ResetUserNetworkValuesExecute()
        {
            try
            {
                await NetworkConfigurator.ResetNetworkConfiguration(CancellationToken.None);
            }
            catch (Exception ex)
            {
                logger.Error("Error when resetting user's network configuration " + ex.Message);
                ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources_Commissioning.NetWorkConfError, false, string.Empty,
                                                   DialogButtons.Ok, DialogIcon.Error);
            }
        }

        private static async Task SetCloudConnectivity(HttpClient httpClient, string ipAddress, bool enable)
        {
            // The referrer has no slash before the query and the request URL has one. On a 200
            // answer, the JSON "value" must equal the requested flag, or the call throws. A 404 is
            // reported as the app not being installed.
            var referrerUrl = new Uri("https://" + ipAddress + "/apps/data/cloud-connector/api?a=set_enabled&value=" + enable.ToString().ToLower());
            var url = new Uri("https://" + ipAddress + "/apps/data/cloud-connector/api/?a=set_enabled&value=" + enable.ToString().ToLower());
            var request = new NSwag.HttpRequestMessageWithAuth();
            try
            {
                request.RequestUri = url;
                request.Method = new HttpMethod("GET");
                request.Headers.Referrer = referrerUrl;
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                HttpResponseMessage response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);

                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        var responseString = await response.Content.ReadAsStringAsync();
                        dynamic json = JObject.Parse(responseString);
                        if (json.value != enable)
                        {
                            throw new Exception("The controller sent invalid response: " + responseString);
                        }
                        break;
                    case HttpStatusCode.NotFound:
                        throw new Exception("'Cloud connector' application does not seem to be installed on the controller!");
                    default:
                        throw new Exception($"The controller responded with invalid status code: {response.StatusCode}");
                }
            }
            finally
            {
                request?.Dispose();
            }
        }

        private static async Task SetType3ApiConnectivity(HttpClient httpClient, string ipAddress, bool local, bool enable)
        {
            logger.Info($"set APIT3: local={local} enable={enable}");
            var referrerUrl = new Uri("https://" + ipAddress + "/apps/data/apit3/");
            var url = new Uri("https://" + ipAddress + "/apps/data/apit3/api/connector/config.lp");
            var request = new NSwag.HttpRequestMessageWithAuth();
            try
            {
                request.RequestUri = url;
                request.Method = new HttpMethod("PUT");
                request.Headers.Referrer = referrerUrl;
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                // For example, local false and enable true send {"name": "enabled_remote","value":
                // true }. Only 204 counts as success.
                string name = local ? "enabled_local" : "enabled_remote";
                string value = enable.ToString().ToLower();

                request.Content = new StringContent("{\"name\": \"" + name + "\",\"value\": " + value + " }");
                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");

                HttpResponseMessage response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);

                switch (response.StatusCode)
                {
                    case HttpStatusCode.NoContent:
                        break;
                    case HttpStatusCode.NotFound:
                        throw new Exception("'KNX IoT 3rd Party API' application does not seem to be installed on the controller!");
                    default:
                        throw new Exception($"The controller responded with invalid status code: {response.StatusCode}");
                }
            }
            finally
            {
                request?.Dispose();
            }
        }

        private static async Task SetAutomaticUpdates(HttpClient httpClient, string ipAddress, string application, bool enable)
        {
            logger.Info($"set automatic updates: application={application} enable={enable}");
            var referrerUrl = new Uri("https://" + ipAddress + "/apps/");
            var url = new Uri("https://" + ipAddress + "/apps/request.lp");
            var data = new Dictionary<string, string>();
            data.Add("id", application);
            data.Add("action", "setautoupdate");
            // The "set" field is only sent when enabling, so disabling sends just id and action. A
            // 200 answer must carry a true "success" flag.
            if (enable) data.Add("set", "1");

            var request = new NSwag.HttpRequestMessageWithAuth();
            try
            {
                request.RequestUri = url;
                request.Content = new FormUrlEncodedContent(data);
                request.Method = new HttpMethod("POST");
                request.Headers.Referrer = referrerUrl;
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                HttpResponseMessage response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);

                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        var responseString = await response.Content.ReadAsStringAsync();
                        dynamic json = JObject.Parse(responseString);
                        if (!(bool)json.success)
                        {
                            throw new Exception("The controller sent invalid response: " + responseString);
                        }

                        break;
                    case HttpStatusCode.NotFound:
                        throw new Exception("The '" + application + "' application does not seem to be installed on the controller!");
                    default:
                        throw new Exception($"The controller responded with invalid status code: {response.StatusCode}");
                }
            }
            finally
            {
                request?.Dispose();
            }
        }

        private static async Task<string> GetHardwareVersion(HttpClient httpClient, string ipAddress)
        {
            var referrerUrl = new Uri("https://" + ipAddress + "/flashsys");
            var url = new Uri("https://" + ipAddress + "/flashsys/sysinfo/main");
            var request = new NSwag.HttpRequestMessageWithAuth();
            try
            {
                request.RequestUri = url;
                request.Method = new HttpMethod("POST");
                request.Headers.Referrer = referrerUrl;
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // The header is added along with the referrer, JSON accept and POST method. On a
                // 200 answer, the body is searched for two fixed marker texts that give "HW1" or
                // "HW2/3", and any other body gives "unknown". A non-200 status throws.
                request.Headers.Add("X-Requested-With", "XMLHttpRequest");
                HttpResponseMessage response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseString = await response.Content.ReadAsStringAsync();
                    if (responseString.Contains("Freescale MXS (Device Tree)"))
                        return "HW1";
                    if (responseString.Contains("Freescale i.MX6 Ultralite (Device Tree)"))
                        return "HW2/3";
                    return "unknown";
                }
                else
                {
                    throw new Exception($"The controller responded with invalid status code: {response.StatusCode}");
                }
            }
            finally
            {
                request?.Dispose();
            }
        }

        #endregion
    }
}
