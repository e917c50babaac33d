using System.Collections.Generic;
using System.Linq;
using JaldeMex.Omega.Services.Events;
using JaldeMex.Omega.Services.KnxTopology;
using JaldeMex.Omega.UI.Validation.Event;
using JaldeMex.Omega.UI.Validation.Helpers;
using JaldeMex.Omega.UI.Validation.Model;
using JaldeMex.Omega.UI.Validation.Wizard;
using JaldeMex.Omega.UI.Validation.Wizard.Model;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.Products;
using Xunit;

namespace JaldeMexOmega.Tests
{
	[Collection(OpenProject.Name)]
	public class ValidationTests
	{
		[Fact]
		public void APanelActuatorWithAnAddressIsAProjectDeviceOnTheBus()
		{
			using (var project = new OpenProject())
			{
				var panel = project.Installation.GetBuildings().Single().CreatePanel("Switchboard 1");
				DomainDesigner.CreateBusDevice(panel, new CatalogProduct { Id = "act", Model = "Switch actuator", BusType = BusType.Optimus }, "Actuator");
				KnxTopologyManager.RefreshIntegratorTopology();

				Assert.Equal("Actuator", DevicesHelper.GetInstallationDevices(project.Installation, false).Single().Name);
				Assert.Equal("Actuator", DevicesHelper.GetInstallationDevice(project.Installation, "0.0.1").Name);
			}
		}

		[Fact]
		public void LinksIssuesGuideOpensItsToolsAndStepsToItsEnd()
		{
			var opened = new List<DiagnosticToolType>();
			var subscription = EventAggregator.Instance.Subscribe<OpenToolEventMessage>(m => opened.Add(m.Tool));
			var wizard = new WizardControlViewModel();
			try
			{
				wizard.StartGuideCommand.Execute(null);
				Assert.Equal(AnswerType.Next, wizard.SelectedStep.AnswerType);
				wizard.NextStepCommand.Execute(null);
				wizard.AnswerCommand.Execute(AnswerType.Yes);
				Assert.Equal(AnswerType.ProgBusTools, wizard.SelectedStep.AnswerType);
				wizard.AnswerCommand.Execute(AnswerType.Prog);

				var progModeStep = wizard.SelectedStep;
				EventAggregator.Instance.Publish(new ToolResultEventMessage { Tool = DiagnosticToolType.IdentificationLine, Results = new List<object> { new BusDevice { Address = "1.1.7" } } });
				Assert.Single(progModeStep.StepResults);

				wizard.AnswerCommand.Execute(AnswerType.Triggered);
				Assert.Equal(AnswerType.Ok, wizard.SelectedStep.AnswerType);
				Assert.False(wizard.NextStepCommandCanExecute());
				wizard.OkCommand.Execute(null);

				Assert.Null(wizard.SelectedStep);
				Assert.False(wizard.GuideStarted);
				Assert.Equal(new[] { DiagnosticToolType.ScanLine, DiagnosticToolType.IdentificationLine, DiagnosticToolType.None }, opened);
			}
			finally
			{
				EventAggregator.Instance.UnSubscribe(subscription);
			}
		}
	}
}
