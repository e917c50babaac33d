/*
 * Runs three checks from DesignAndPanelStatusCheckingManager over an installation: faulty devices,
 * communication links and parameters out of range. Each finding becomes a tuple and goes into
 * ErrorMessages or WarningMessages according to its Critical flag. DesignAndPanelsCheckDone gates
 * HasError, HasWarning and IsDesignAndPanelStatusOk, which all read false until a check finishes.
 * Link findings carry a remove action that deletes the link and then reruns the whole check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NLog;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.Commissioning;
using JaldeMex.Omega.UI.Commissioning.Resources;
using Welsaria.Omega.Core.Model;
using JaldeMex.Omega.Common.Controls.OmegaProduct;
using Tuple = System.Tuple;

namespace JaldeMex.Omega.UI.Commissioning
{
    public class DesignAndPanelStatusViewModel : NotifyPropertyChangedBase
    {
        private readonly Installation installation;

        /// <summary>
        /// Item1 names the subject, Item2 is the message text and Item3 is an optional action,
        /// which is null for device and parameter findings.
        /// </summary>
        public ObservableCollection<Tuple<string, string, MessageAction>> ErrorMessages { get; }

        public ObservableCollection<Tuple<string, string, MessageAction>> WarningMessages { get; }


        private string errorMessagesCountLabel;
        public string ErrorMessagesCountLabel
        {
            get { return errorMessagesCountLabel; }
            // Also notifies IsDesignAndPanelStatusOk. Changes to the collections' Count raise no
            // notification on this view model, so the label update is what prompts a re-read of
            // the status.
            private set
            {
                if (errorMessagesCountLabel != value)
                {
                    errorMessagesCountLabel = value;
                    OnPropertyChanged(nameof(ErrorMessagesCountLabel));
                    OnPropertyChanged(nameof(IsDesignAndPanelStatusOk));
                }
            }
        }


        private string warningMessagesCountLabel;
        public string WarningMessagesCountLabel
        {
            get { return warningMessagesCountLabel; }
            private set
            {
                if (warningMessagesCountLabel != value)
                {
                    warningMessagesCountLabel = value;
                    OnPropertyChanged(nameof(WarningMessagesCountLabel));
                    OnPropertyChanged(nameof(IsDesignAndPanelStatusOk));
                }
            }
        }

        public bool HasWarning
        {
            // False before a check completes, even if the collection still holds entries.
            get { return DesignAndPanelsCheckDone && WarningMessages != null && WarningMessages.Count > 0; }
        }

        public bool HasError
        {
            get { return DesignAndPanelsCheckDone && ErrorMessages != null && ErrorMessages.Count > 0; }
        }

        public bool IsDesignAndPanelStatusOk
        {
            get
            {
                if (!DesignAndPanelsCheckDone) //Check not Done
                {
                    return false;
                }
                // && binds tighter than ||, so this is true when either collection is null or when
                // both are empty. The constructor makes both collections non-null.
                return (ErrorMessages == null || WarningMessages == null || ErrorMessages.Count == 0 && WarningMessages.Count == 0);
            }
        }


        private bool designAndPanelsCheckDone;
        public bool DesignAndPanelsCheckDone
        {
            get { return designAndPanelsCheckDone; }
            // A single change notifies all three derived flags, since each of them reads this
            // field.
            set
            {
                if (designAndPanelsCheckDone != value)
                {
                    designAndPanelsCheckDone = value;
                    OnPropertyChanged(nameof(DesignAndPanelsCheckDone));
                    OnPropertyChanged(nameof(HasWarning));
                    OnPropertyChanged(nameof(HasError));
                    OnPropertyChanged(nameof(IsDesignAndPanelStatusOk));
                }
            }
        }

        private readonly Logger logger = LogManager.GetCurrentClassLogger();

        public DesignAndPanelStatusViewModel(Installation installation)
        {
            this.installation = installation;
            this.designAndPanelsCheckDone = false;
            this.ErrorMessages = new ObservableCollection<Tuple<string, string, MessageAction>>();
            this.WarningMessages = new ObservableCollection<Tuple<string, string, MessageAction>>();
        }

        public void CheckDesignAndPanels()
        {
            try
            {
                using (new WaitCursor())
                {
                    // Reset first so the derived flags read false while the collections are being
                    // rebuilt.
                    DesignAndPanelsCheckDone = false;

                    this.ErrorMessages.Clear();
                    this.WarningMessages.Clear();

                    IList<Tuple<AbstractDevice, DesignAndPanelError>> faultyDevices = DesignAndPanelStatusCheckingManager.CheckDesignAndPanelsDevices(installation);
                    // Only the device result is null-checked. A null link or parameter list would
                    // throw and end up in the catch below.
                    if (faultyDevices != null)
                    {
                        foreach (var element in faultyDevices)
                        {
                            // A device "Lamp1" in a domain of type T named "Hall" gives "Lamp1 - T
                            // Hall".
                            string value = element.Item1.Name + " - " + element.Item1.Domain.DomainType.ToString() + " " + element.Item1.Domain.Name;
                            // Any error type not listed here falls back to the generic
                            // unexpected-error message.
                            string errormessage = element.Item2.ErrorType switch
                            {
                                DesignAndPanelError.DesignAndPanelErrorType.UnlinkedLoad => Resources_Commissioning.unlinkedLoadError,
                                DesignAndPanelError.DesignAndPanelErrorType.UnlinkedDevice => Resources_Commissioning.unlinkedDeviceWarning,
                                DesignAndPanelError.DesignAndPanelErrorType.UnconnectedLoad => Resources_Commissioning.unconnectedLoadError,
                                _ => Resources_Commissioning.unexpectedDesignOrPanelError,
                            };
                            if (element.Item2.Critical)
                            {
                                this.ErrorMessages.Add(new Tuple<string, string, MessageAction>(value, errormessage, null));
                            }
                            else
                            {
                                this.WarningMessages.Add(new Tuple<string, string, MessageAction>(value, errormessage, null));
                            }
                        }
                    }

                    IList<Tuple<IFunction, Link, DesignAndPanelError>> coreFunctionLinkCompatibilities
                        = DesignAndPanelStatusCheckingManager.CheckDesignAndPanelsLinks(installation);
                    // Only COMMUNICATION links produce messages. Findings on links of any other
                    // type are dropped.
                    foreach (var link in coreFunctionLinkCompatibilities)
                    {
                        if (link.Item2.LinkType == LinkType.COMMUNICATION)
                        {
                            // Link "L1" in domain type T named "D" with a function on device "Dev"
                            // gives "L1 - T D - Dev". With no function, it gives "L1 - T D".
                            string functionInfo = (link.Item1 != null) ? " - " + link.Item1.Device.Name : string.Empty;
                            string value = string.Format("{0} - {1} {2}{3}", link.Item2.Name, link.Item2.Domain.DomainType, link.Item2.Domain.Name, functionInfo);

                            string errormessage = link.Item3.ErrorType switch
                            {
                                DesignAndPanelError.DesignAndPanelErrorType.IncompatibleLink => Resources_Commissioning.incompatibleLinkError,
                                DesignAndPanelError.DesignAndPanelErrorType.IncompleteLink => Resources_Commissioning.incompleteLinkError,
                                _ => Resources_Commissioning.unexpectedDesignOrPanelError,
                            };
                            // The link itself is the action's parameter, which
                            // LinkDeleteCommandExecute later type-checks and deletes.
                            var removeAction = new MessageAction(Resources_Commissioning.txtRemoveLink, new DelegateCommand<object>(LinkDeleteCommandExecute), link.Item2);

                            if (link.Item3.Critical)
                            {
                                this.ErrorMessages.Add(new Tuple<string, string, MessageAction>(value, errormessage, removeAction));
                            }
                            else
                            {
                                this.WarningMessages.Add(new Tuple<string, string, MessageAction>(value, errormessage, removeAction));
                            }
                        }
                    }

                    IList<Tuple<Domain, BusDevice, IFunction, BusParameter, object, object, DesignAndPanelError>> faultyLdParameters = DesignAndPanelStatusCheckingManager.CheckParamaters(installation);
                    foreach (var element in faultyLdParameters)
                    {
                        string domainName = element.Item1.Name;
                        string busDeviceName = element.Item2.Name;
                        string ldName = element.Item3.Name;
                        // The IsBasic flag from the parameter's definition is passed in to choose
                        // the label.
                        string paramName = ProductParameterHelper.GetParameterLabel(element.Item4, element.Item4.Definition.IsBasic);
                        object rangeMin = element.Item5;
                        object rangeMax = element.Item6;
                        string paramValue = domainName + " - " + busDeviceName + " - " + ldName + " - " + paramName;
                        // Item5 and Item6 are the range bounds, formatted into the range message
                        // as its two placeholders.
                        string errormessage =
                            string.Format(JaldeMex.Omega.Common.Controls.Resources.Resources_Controls.txtErrorRangeParam, rangeMin, rangeMax);
                        if (element.Item7.Critical)
                        {
                            this.ErrorMessages.Add(new Tuple<string, string, MessageAction>(paramValue, errormessage, null));
                        }
                        else
                        {
                            this.WarningMessages.Add(new Tuple<string, string, MessageAction>(paramValue, errormessage, null));
                        }
                    }


                    // The labels are only reached on success. After an exception they keep their
                    // previous text, while the collections may be partly filled.
                    ErrorMessagesCountLabel = string.Format(Resources_Commissioning.designAndPanelStatusErrorCountLabel, this.ErrorMessages.Count);
                    WarningMessagesCountLabel = string.Format(Resources_Commissioning.designAndPanelStatusWarningCountLabel, this.WarningMessages.Count);

                    DesignAndPanelsCheckDone = true;
                }

            }
            catch (Exception e)
            {
                // The failure is logged and the user sees a modal error dialog owned by the main
                // window, so the exception does not propagate to callers.
                logger.Error(e, "Error while checking design and panels: {0}", e);
                Common.Controls.ModalDialogWindow.ShowModalDialog(System.Windows.Application.Current.MainWindow, Resources_Commissioning.msgErrorCheckDesignAndPanels,
                                        true, Resources_Commissioning.titleErrorCheckDesignAndPanels,
                                        Common.Controls.DialogButtons.OK,
                                        Common.Controls.DialogIcon.Error);
            }
            finally
            {
                // Runs after a failure too, so HasError and HasWarning then reflect whatever
                // messages were added before the exception.
                this.DesignAndPanelsCheckDone = true;
            }

        }

        private void LinkDeleteCommandExecute(object parameter)
        {
            // Both deleting the link and rerunning the check rebuild the collections from scratch.
            // Since CheckDesignAndPanels handles its own errors, only failures from Delete reach
            // this catch, and those are logged without a dialog. A parameter that is not a Link is
            // ignored.
            try
            {
                if (parameter is Link link)
                {
                    link.Delete();
                    CheckDesignAndPanels();
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Error while removing Link: {0}", e);
            }
        }
    }
}
