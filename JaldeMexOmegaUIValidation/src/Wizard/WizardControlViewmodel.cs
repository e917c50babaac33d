/*
 * Drives a step-by-step guide. Starting it creates a links-issues scenario and moves to its first
 * step. Each step change runs that step's entry action and moves on by itself through steps that
 * need no user input. An answer is passed to the current step before the guide advances. Cancel
 * and OK both end the guide and publish a None tool message, which makes the validation screen
 * close any open tool. Leaving a step unsubscribes that step's result token.
 */
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.Events;
using JaldeMex.Omega.UI.Validation.Event;
using JaldeMex.Omega.UI.Validation.Model;
using JaldeMex.Omega.UI.Validation.Wizard.Model;
using JaldeMex.Omega.UI.Validation.Wizard.Scenario;
using System.Windows.Input;

namespace JaldeMex.Omega.UI.Validation.Wizard
{
    public class WizardControlViewModel : NotifyPropertyChangedBase
    {
        private WizardScenario selectedScenario;
        private WizardStep selectedStep;
        private bool  guideStarted;

        public WizardScenario SelectedScenario
        {
            get => selectedScenario;
            set
            {
                selectedScenario = value;
                OnPropertyChanged(nameof(SelectedScenario));
            }
        }

        /// <summary>
        /// Unsubscribes the old step's token before the step is replaced. It then calls
        /// OnSelectedStepChanged, which can set this property again to skip non-interactive steps.
        /// </summary>
        public WizardStep SelectedStep
        {
            get => selectedStep;
            set
            {
                if (selectedStep?.ResultToken != null)
                {
                    EventAggregator.Instance.UnSubscribe(selectedStep.ResultToken);
                }
                
                selectedStep = value;
                OnPropertyChanged(nameof(SelectedStep));
                OnSelectedStepChanged();
            }
        }

        public bool GuideStarted
        {
            get => guideStarted;
            set
            {
                guideStarted = value;
                OnPropertyChanged(nameof(GuideStarted));
            }
        }

        private ICommand startGuideCommand;
        public ICommand StartGuideCommand =>
            startGuideCommand ??= new DelegateCommand(StartGuideExecute);

        private ICommand nextStepCommand;
        public ICommand NextStepCommand =>
            nextStepCommand ??=
                new DelegateCommand(NextStepCommandExecute, NextStepCommandCanExecute);

        private ICommand cancelCommand;
        public ICommand CancelCommand =>
            cancelCommand ??= new DelegateCommand(CancelCommandExecute);

        private ICommand okCommand;
        /// <summary>
        /// Uses the same handler as Cancel, so OK also ends the guide and closes the tool.
        /// </summary>
        public ICommand OkCommand =>
            okCommand ??= new DelegateCommand(CancelCommandExecute);

        private ICommand answerCommand;

        public ICommand AnswerCommand =>
            answerCommand ??= new DelegateCommand<AnswerType>(AnswerCommandExecute);

        private void StartGuideExecute()
        {
            GuideStarted = true;
            SelectedScenario = new LinksIssuesScenario();
            SelectedStep = selectedScenario.StartingStep;
        }

        public WizardControlViewModel()
        {
            GuideStarted = false;
        }

        private void CancelCommandExecute()
        {
            GuideStarted = false;
            SelectedStep = null;
            EventAggregator.Instance.Publish(new OpenToolEventMessage
            {
                Tool = DiagnosticToolType.None
            });
        }

        /// <summary>
        /// NextStep is null on the last step, or when no step is selected, and that disables Next.
        /// </summary>
        public bool NextStepCommandCanExecute()
        {
            return selectedStep?.NextStep != null;
        }
        
        public void NextStepCommandExecute()
        {
            SelectedStep = selectedStep.NextStep;
        }

        /// <summary>
        /// NextStep is read only after the step has handled the answer. If NextStep is null, no
        /// step is selected afterwards, but GuideStarted stays true.
        /// </summary>
        public void AnswerCommandExecute(AnswerType type)
        {
            SelectedStep.OnAnswerSelected(type);
            SelectedStep = selectedStep.NextStep;
        }

        /// <summary>
        /// If the step needs no user input, it sets SelectedStep again, and that calls this method
        /// again. For example, an automatic step A followed by an interactive step B runs A's
        /// action, then B's, and stops at B.
        /// </summary>
        private void OnSelectedStepChanged()
        {
            if (selectedStep == null)
            {
                return;
            }
            
            selectedStep.OnStepSelected?.Invoke();
            if (!selectedStep.IsUserInteration)
            {
                SelectedStep = selectedStep.NextStep;
            }
        }
    }
}
