using System;
using System.Collections.Generic;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.Events;
using JaldeMex.Omega.UI.Validation.Event;
using JaldeMex.Omega.UI.Validation.Model;

namespace JaldeMex.Omega.UI.Validation.Wizard.Model
{
    /// <summary>
    /// Bindable model of one diagnostic wizard step. Each setter raises a change notification only
    /// when the new value differs, so assigning the same value or the same list instance notifies
    /// nothing.
    /// </summary>
    public class WizardStep : NotifyPropertyChangedBase
    {
        #region bindable properties ------------------------------------------------------------------------
        private int id;
        private string header;
        private string action;
        private string result;
        private DiagnosticToolType tool;
        private AnswerType answerType;
        private bool isUserInteraction;

        private List<object> stepResults;
        private List<object> previousResults;
        /// <summary>
        /// Keyed by answer, so each answer leads to at most one following step.
        /// </summary>
        private Dictionary<AnswerType, WizardStep> nextSteps;
        private WizardStep nextStep;

        /// <summary>
        /// Token to subscribe to tool result events
        /// </summary>
        public Subscription<ToolResultEventMessage> ResultToken;

        /// <summary>
        /// Event raised when the step is selected
        /// </summary>
        public Action OnStepSelected;

        /// <summary>
        /// Event to return if there is another step available
        /// </summary>
        public Action<AnswerType> OnAnswerSelected;

        public int Id { get => id; set { if(id!= value) { id = value; OnPropertyChanged("Id"); } } }

        public string Header { get => header; set { if(header!= value) { header = value; OnPropertyChanged("Header"); } } }

        public string Action { get => action; set { if (action != value) { action = value; OnPropertyChanged("Action"); } } }

        public string Result { get => result; set { if (result != value) { result = value; OnPropertyChanged("Result"); } } }

        public DiagnosticToolType Tool { get => tool; set { if(tool!= value) { tool = value; OnPropertyChanged("Tool"); } } }

        /// <summary>
        /// Next step depends on this
        /// </summary>
        public AnswerType AnswerType { get => answerType; set { if(answerType!= value) { answerType = value; OnPropertyChanged("AnswerType"); } } }

        /// <summary>
        /// If is only user interaction, then the tool should not execute anything
        /// </summary>
        public bool IsUserInteration { get => isUserInteraction; set { if(isUserInteraction!= value) { isUserInteraction = value; OnPropertyChanged("IsUserInteration"); } } }

        /// <summary>
        /// User results for a step
        /// </summary>
        public List<object> StepResults { get => stepResults;
            set
            {
                // The comparison is by reference. Adding to or removing from the current list
                // raises no notification; only assigning another list instance does.
                if (stepResults != value)
                {
                    stepResults = value;
                    OnPropertyChanged("StepResults");
                }
            }
        }

        /// <summary>
        /// DOmain object will be passing the previous results with this property
        /// </summary>
        public List<object> PreviousResults
        {
            get => previousResults;
            set
            {
                if (previousResults != value)
                {
                    previousResults = value;
                    OnPropertyChanged("PreviousResults");
                }
            }
        }

        /// <summary>
        /// List of possible next steps
        /// </summary>
        public Dictionary<AnswerType, WizardStep> NextSteps { get => nextSteps;
            set
            {
                if (nextSteps != value)
                {
                    nextSteps = value;
                    OnPropertyChanged("NextSteps");
                }
            }
        }

        /// <summary>
        /// Next selected step
        /// </summary>
        public WizardStep NextStep { get => nextStep;
            set
            {
                if (nextStep != value)
                {
                    nextStep = value;
                    OnPropertyChanged("NextStep");
                }
            }
        }

        /// <summary>
        /// Lists prepared to store values during the processing
        /// </summary>
        public List<object> TemporaryList;


        #endregion

        /// <summary>
        /// NextSteps, PreviousResults and TemporaryList start empty, while StepResults and NextStep
        /// stay null until assigned, so readers of those two must allow for null.
        /// </summary>
        public WizardStep()
        {
            this.nextSteps = new Dictionary<AnswerType, WizardStep>();
            this.previousResults = new List<object>();
            this.TemporaryList = new List<object>();
        }
    }
}
