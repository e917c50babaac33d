/*
 * The constructor builds the seven steps with CreateStep and joins them through NextStep and
 * NextSteps, then starts at the scan step. For example, answering Yes at step 2 leads to step 4,
 * where Prog leads to step 5 and then to step 7. Steps 3 and 7 get no next step, so the guide ends
 * there.
 */
using JaldeMex.Omega.UI.Validation.Model;
using JaldeMex.Omega.UI.Validation.Resources;
using JaldeMex.Omega.UI.Validation.Wizard.Model;

namespace JaldeMex.Omega.UI.Validation.Wizard.Scenario
{
    /// <summary>
    /// Linked devices do not react: scan their line; when some are missing, check their wiring;
    /// otherwise identify the device (programming button or a telegram it sends) and compare it
    /// with the project.
    /// </summary>
    public class LinksIssuesScenario : WizardScenario
    {
        public LinksIssuesScenario()
        {
            string header = Resources_Validation.wizLinksHeader;
            // Only steps 1, 5 and 6 name a tool, so only selecting those opens a tool and
            // subscribes to its results.
            var scanLine = CreateStep(1, header, Resources_Validation.wizScanLineAction, AnswerType.Next, DiagnosticToolType.ScanLine);
            var allFound = CreateStep(2, header, Resources_Validation.wizAllFoundAction, AnswerType.YesNo);
            var wiring = CreateStep(3, header, Resources_Validation.wizWiringAction, AnswerType.Ok);
            var identify = CreateStep(4, header, Resources_Validation.wizIdentifyAction, AnswerType.ProgBusTools);
            var progMode = CreateStep(5, header, Resources_Validation.wizProgModeAction, AnswerType.Triggered, DiagnosticToolType.IdentificationLine);
            var busMessages = CreateStep(6, header, Resources_Validation.wizBusAction, AnswerType.Triggered, DiagnosticToolType.BusMonitoring);
            var compare = CreateStep(7, header, Resources_Validation.wizEndAction, AnswerType.Ok);

            scanLine.NextStep = allFound;
            // A YesNo step has no fixed next step; the answer picks one of these two entries.
            allFound.NextSteps[AnswerType.Yes] = identify;
            allFound.NextSteps[AnswerType.No] = wiring;
            identify.NextSteps[AnswerType.Prog] = progMode;
            identify.NextSteps[AnswerType.Bus] = busMessages;
            // Both identification branches join again at the comparison step.
            progMode.NextStep = compare;
            busMessages.NextStep = compare;

            StartingStep = scanLine;
        }
    }
}
