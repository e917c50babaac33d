/*
 * Exercises the validation tools against a project opened per test and a simulated KNX bus:
 * finding project devices, listening to group telegrams, reading one individual address, and
 * walking the wizard through a guide. DimmerOnTheBus loads the bus description and adds the
 * matching planned device, so answers from the bus can be tied to a project device by address. The
 * wizard test uses no project; it watches the tools the wizard requests through the shared event
 * aggregator.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JaldeMex.Omega.Services.Events;
using JaldeMex.Omega.Services.KnxTopology;
using JaldeMex.Omega.Services.Standalone;
using JaldeMex.Omega.Services.Standalone.Helper;
using JaldeMex.Omega.UI.Validation.Event;
using JaldeMex.Omega.UI.Validation.Helpers;
using JaldeMex.Omega.UI.Validation.Model;
using JaldeMex.Omega.UI.Validation.Tools.IdentifyDevice;
using JaldeMex.Omega.UI.Validation.Wizard;
using JaldeMex.Omega.UI.Validation.Wizard.Model;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.Products;
using Knx.Bus.Common;
using Knx.Bus.Common.GroupValues;
using Knx.Falcon;
using Xunit;

namespace JaldeMexOmega.Tests
{
	/// <summary>
	/// Tests in one xUnit collection do not run in parallel with each other, which matters because
	/// they share static state such as the selected interface and the event aggregator instance.
	/// </summary>
	[Collection(OpenProject.Name)]
	public class ValidationTests : System.IDisposable
	{
		public void Dispose()
		{
			// Clears the interface picked during a test so the next test starts without one.
			InterfaceHelper.SelectedInterface = null;
		}

		[Fact]
		public void APanelActuatorWithAnAddressIsAProjectDeviceOnTheBus()
		{
			using (var project = new OpenProject())
			{
				var panel = project.Installation.GetBuildings().Single().CreatePanel("Switchboard 1");
				DomainDesigner.CreateBusDevice(panel, new CatalogProduct { Id = "act", Model = "Switch actuator", BusType = BusType.Optimus }, "Actuator");
				// The topology is refreshed after the device is created, before the lookups below
				// are expected to find it.
				KnxTopologyManager.RefreshIntegratorTopology();

				Assert.Equal("Actuator", DevicesHelper.GetInstallationDevices(project.Installation, false).Single().Name);
				// The assertion expects a panel device with no line to be found at 0.0.1.
				Assert.Equal("Actuator", DevicesHelper.GetInstallationDevice(project.Installation, "0.0.1").Name);
			}
		}

		/// <summary>
		/// The bus: an interface at 1.1.255, a device in programming mode at 1.1.1 and one at 1.1.9;
		/// the project plans "Dimmer" at 1.1.1.
		/// </summary>
		private static void DimmerOnTheBus(OpenProject project)
		{
			SimulatedBusFile.Use("{ \"usbInterfaces\": [ { \"name\": \"USB\", \"devicePath\": \"usb-1\", \"individualAddress\": \"1.1.255\" } ], \"devices\": [ "
				+ "{ \"individualAddress\": \"1.1.1\", \"maskVersion\": 1968, \"serialNumber\": \"00C8000A0001\", \"programmingMode\": true }, { \"individualAddress\": \"1.1.9\" } ] }");
			var building = project.Installation.GetBuildings().Single();
			var line = new Welsaria.Omega.Core.Model.Line { Id = 50, Name = "1.1", Address = 0x11, Parent = building };
			building.Children.Add(line);
			DomainDesigner.CreateKnxDevice(building, new CatalogProduct { Id = "dim", Model = "Dimmer", BusType = BusType.Knx }, "Dimmer", line, 0, 1);
		}

		[Fact]
		public async Task ListeningListsEachSenderWithItsProjectDeviceLatestFirst()
		{
			using (var project = new OpenProject())
			{
				DimmerOnTheBus(project);
				var tool = new BusMessagesIdentificationViewModel(project.Installation, null);
				var value = new GroupValue(new byte[] { 1 }, 1);

				await tool.StartListeningAsync();
				// 1.1.9 sends first, so in the latest-first list it must end up after 1.1.1.
				SimulatedBus.Current.WriteGroupValue("1.1.9", new GroupAddress("1/0/1"), value);
				SimulatedBus.Current.WriteGroupValue("1.1.1", new GroupAddress("1/0/2"), value);
				tool.LeaveView();
				// The expected order shows that this telegram, sent after LeaveView, is not
				// counted.
				SimulatedBus.Current.WriteGroupValue("1.1.9", new GroupAddress("1/0/1"), value);

				Assert.Equal(new[] { "1.1.1", "1.1.9" }, tool.DevicesFound.Select(d => d.Address));
				Assert.Equal("Dimmer", tool.DevicesFound[0].Name);
				// No planned device sits at 1.1.9, so that entry is marked unknown.
				Assert.True(tool.DevicesFound[1].IsUnknown);
			}
		}

		[Fact]
		public async Task CheckingAnAddressReadsTheDeviceThereAndNamesTheProjectDevice()
		{
			using (var project = new OpenProject())
			{
				DimmerOnTheBus(project);
				var tool = new IndividualAddressCheckViewModel(project.Installation, null) { IndividualAddress = "1.1.1" };

				await tool.CheckAsync();
				Assert.True(tool.Answers);
				// 0x07B0 is 1968, the maskVersion given in the bus file.
				Assert.Equal(0x07B0, tool.MaskVersion);
				Assert.Equal("00C8000A0001", tool.SerialNumber);
				Assert.Equal(ProgrammingMode.On, tool.ProgrammingMode);
				Assert.Equal("Dimmer", tool.Device.Name);

				// Nothing sits at 1.1.2 on the simulated bus, so there is no answer and no project
				// device.
				tool.IndividualAddress = "1.1.2";
				await tool.CheckAsync();
				Assert.False(tool.Answers);
				Assert.Null(tool.Device);
			}
		}

		[Fact]
		public void LinksIssuesGuideOpensItsToolsAndStepsToItsEnd()
		{
			var opened = new List<DiagnosticToolType>();
			// Records each tool the wizard asks to open, in order.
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
				// A result published while the programming-mode step is current is stored on that
				// step.
				EventAggregator.Instance.Publish(new ToolResultEventMessage { Tool = DiagnosticToolType.IdentificationLine, Results = new List<object> { new BusDevice { Address = "1.1.7" } } });
				Assert.Single(progModeStep.StepResults);

				wizard.AnswerCommand.Execute(AnswerType.Triggered);
				Assert.Equal(AnswerType.Ok, wizard.SelectedStep.AnswerType);
				// The Ok step is the last one, so moving to a next step is not allowed.
				Assert.False(wizard.NextStepCommandCanExecute());
				wizard.OkCommand.Execute(null);

				Assert.Null(wizard.SelectedStep);
				Assert.False(wizard.GuideStarted);
				Assert.Equal(new[] { DiagnosticToolType.ScanLine, DiagnosticToolType.IdentificationLine, DiagnosticToolType.None }, opened);
			}
			finally
			{
				// Unsubscribing in finally stops the list from receiving messages in later tests,
				// even when an assertion fails.
				EventAggregator.Instance.UnSubscribe(subscription);
			}
		}
	}
}
