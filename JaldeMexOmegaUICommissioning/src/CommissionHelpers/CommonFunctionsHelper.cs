/*
 * Static helpers that update a DeviceViewModel's commissioning state in the UI. They clear or
 * replace its report document, add a message to its numbered action history, show it as the
 * current action and log it, and mark a device as failed. The failure path first calls
 * ApplyFailure on the configurator passed in, if it is one of the three known types. It then
 * colours the progress bar red, sets the failed status text and clears the commissioning flag.
 */
using Welsaria.Omega.Core.Configuration.Controller;
using Welsaria.Omega.Core.Configuration.Modbus;
using Welsaria.Omega.Core.Configuration.SMode;
using NLog;
using JaldeMex.Omega.UI.Commissioning.Resources;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace JaldeMex.Omega.UI.Commissioning.CommissionHelpers
{
    public class CommonFunctionsHelper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// ARGB hex string, parsed into a Color when a failure is applied.
        /// </summary>
        private const string ZallanexRed = "#FFEB5B25";

        public static void ClearReportText(DeviceViewModel device)
        {
            device.Report?.Blocks.Clear();
        }

        public static void UpdateReportText(DeviceViewModel device, FlowDocument report)
        {
            device.Report = report;
        }

        public static void UpdateActionText(DeviceViewModel device, string info, string error = "", string additionalInfo = "")
        {
            // The new key is the last entry's key plus one; on an empty collection LastOrDefault
            // yields a default pair, so numbering starts at the key type's default plus one.
            device.Actions.Add(device.Actions.LastOrDefault().Key + 1, info);
            device.ActionText = device.Actions.Last().Value;
            // The hyperlink and second text line are shown only when additional info is supplied,
            // and both are reset when it is not.
            if (additionalInfo == string.Empty)
            {
                device.HyperlinkVisible = false;
                device.ActionText2 = string.Empty;
            }
            else
            {
                device.HyperlinkVisible = true;
                device.ActionText2 = additionalInfo;
            }
            // When error text is given, only the error is logged; the info text is still displayed
            // as the action.
            if (error == string.Empty)
            {
                logger.Info(info);
            }
            else
            {
                logger.Error(error);
            }
        }

        public static void ApplyFailureOnDevice(DeviceViewModel device, object conf = null)
        {

            // A null configurator, or an object of any other type, skips the configurator step
            // without error.
            if (conf != null)
            {
                //determine the type of object put in argument to handle the tasks by type
                if (conf is SModeConfigurator)
                {
                    ((SModeConfigurator)conf).ApplyFailure();
                }
                else if (conf is ControllerConfigurator)
                {
                    ((ControllerConfigurator)conf).ApplyFailure();
                }
                else if (conf is ModbusConfigurator)
                {
                    ((ModbusConfigurator)conf).ApplyFailure();
                }
            }
            // A null device still lets the configurator's failure be applied above, but leaves the
            // UI unchanged.
            if (device != null)
            {
                var color = (Color)ColorConverter.ConvertFromString(ZallanexRed);
                device.ProgressColor = new SolidColorBrush(color);
                device.ConfigurationStatus = Resources_Commissioning.failed;
                device.IsBeingCommissioned = false;
            }
        }

    }
}
