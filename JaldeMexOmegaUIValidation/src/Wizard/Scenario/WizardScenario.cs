using JaldeMex.Omega.Services.Events;
using JaldeMex.Omega.UI.Validation.Event;
using JaldeMex.Omega.UI.Validation.Model;
using JaldeMex.Omega.UI.Validation.Wizard.Model;

namespace JaldeMex.Omega.UI.Validation.Wizard.Scenario
{
    /// <summary>
    /// A troubleshooting guide: steps joined by the answers the user gives, from StartingStep to
    /// a step with no next one.
    /// </summary>
    public abstract class WizardScenario
    {
        public WizardStep StartingStep { get; protected set; }

        /// <summary>
        /// A step asking for the answer type. Selecting it opens its tool (when it has one) and
        /// listens for that tool's results; an answer picks the next step from NextSteps, while
        /// a step answered with Next, Ok or Triggered keeps the NextStep it was given.
        /// </summary>
        protected static WizardStep CreateStep(int id, string header, string action, AnswerType answerType, DiagnosticToolType tool = DiagnosticToolType.None)
        {
            var step = new WizardStep { Id = id, Header = header, Action = action, AnswerType = answerType, Tool = tool, IsUserInteration = true };
            step.OnStepSelected = () =>
            {
                if (step.Tool == DiagnosticToolType.None)
                {
                    return;
                }
                EventAggregator.Instance.Publish(new OpenToolEventMessage { Tool = step.Tool });
                step.ResultToken = EventAggregator.Instance.Subscribe<ToolResultEventMessage>(message =>
                {
                    step.StepResults = message.Results;
                    step.Result = string.Format(Resources.Resources_Validation.wizResultFound, message.Results?.Count ?? 0);
                });
            };
            step.OnAnswerSelected = answer =>
            {
                if (step.NextSteps.TryGetValue(answer, out var next))
                {
                    step.NextStep = next;
                }
            };
            return step;
        }
    }
}
