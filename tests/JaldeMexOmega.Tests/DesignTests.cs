/*
 * Exercises the Design screen's core helpers and view models against either a bare in-memory
 * Installation or a temporary project file opened through OpenProject, and asserts what each step
 * leaves in the model. Tests that need products reload the process-wide library first. Tests about
 * persistence call Reopen before asserting, so the values come back from the file and not from
 * objects still held in memory. Place builds a minimal one-channel KNX product from a direction
 * and a datapoint type, so compatibility between two placed products turns only on those two
 * values.
 */
using System;
using System.IO;
using System.Linq;
using JaldeMex.Omega.AppPreferences.AppSettings;
using JaldeMex.Omega.Configuration;
using JaldeMex.Omega.Services.AppSettings;
using JaldeMex.Omega.Services.ProjectManagement;
using JaldeMex.Omega.UI.Design;
using JaldeMex.Omega.UI.Design.Controls.GroupAddressesEditor;
using JaldeMex.Omega.UI.Design.Domains;
using JaldeMex.Omega.UI.Design.OmegaProduct;
using JaldeMex.Omega.UI.Design.Parameters;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.ChannelTypes;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;
using Xunit;

namespace JaldeMexOmega.Tests
{
	/// <summary>
	/// The Design screen's logic that loads no WPF type: link compatibility while dragging, multi-floor
	/// node names, the group address editor's rows, what a reopened plan reads back, scenes, channel
	/// parameters and presets, the link filter.
	/// </summary>
	[Collection(OpenProject.Name)]
	public class DesignTests
	{
		/// <summary>
		/// Makes a throwaway channel type with one "Switch" datapoint of the given DPT and wraps it
		/// in a catalog product whose single channel id is the product id plus "1". It creates the
		/// bus device in the domain and gives the view model one channel view model, for the
		/// device's first function. For example, ("pb", "Input", "1.001") gives channel "pb1"
		/// carrying DPT 1.001, and callers reach it as Channels[0].
		/// </summary>
		private static ProductViewModel Place(Domain domain, string id, string direction, string dpt)
		{
			// The datapoint id "Switch" is the DatapointId the group address test gives its
			// address, so that address points at this datapoint.
			var channelType = new ChannelType { Id = id, Direction = direction, Datapoints = { new Datapoint { Id = "Switch", MainCC = new MainCC { DPT = dpt, Abbrev = "SW" } } } };
			var product = new CatalogProduct { Id = id, Model = id, BusType = BusType.Knx, Channels = { new Channel { Id = id + "1", Type = channelType } } };
			var device = DomainDesigner.CreateBusDevice(domain, product, id);
			var viewModel = new ProductViewModel { Device = device };
			viewModel.Channels.Add(new ChannelViewModel(device.GetFunctions().First(), viewModel));
			return viewModel;
		}

		[Fact]
		public void DraggingAChannelMarksCompatibleChannelsAndRefusesOthers()
		{
			// The building belongs to a new Installation that is not tied to any project file, so
			// this test needs no OpenProject.
			var building = InstallationDesigner.CreateBuilding(new Installation(), "b");
			var button = Place(building, "pb", "Input", "1.001");
			var actuator = Place(building, "sw", "Output", "1.001");
			var sensor = Place(building, "t", "Input", "9.001");

			// First a 9.001 input is dragged toward the 1.001 output, and the differing types
			// leave the actuator's channel incompatible. The second call, with a 1.001 input, must
			// flip the same flag to true, so the flag reflects only the latest check.
			LinkHelper.CheckLinkMemberCompatibility(sensor.Channels[0], actuator, null, new LinkViewModel[0]);
			Assert.False(actuator.Channels[0].IsCompatible);
			LinkHelper.CheckLinkMemberCompatibility(button.Channels[0], actuator, null, new LinkViewModel[0]);
			Assert.True(actuator.Channels[0].IsCompatible);
		}

		[Fact]
		public void AMultiFloorLinkNodeTakesTheNumberAfterTheHighest()
		{
			var building = InstallationDesigner.CreateBuilding(new Installation(), "b");
			// The highest "ML n" is 5, so the next name is "ML 6". The gaps 3 and 4 are not
			// reused, and "Kitchen" does not count toward the number.
			LinkDesigner.CreateLink(building, "ML 2");
			LinkDesigner.CreateLink(building, "ML 5");
			LinkDesigner.CreateLink(building, "Kitchen");

			Assert.Equal("ML 6", LinkHelper.ComputeNextMultifloorLinkName(building));
		}

		[Fact]
		public void TheGroupAddressEditorNamesAddressesAfterTheirLinksAndForcesAndResetsThem()
		{
			using (var project = new OpenProject())
			{
				var installation = project.Installation;
				var building = installation.GetBuildings().Single();
				var button = Place(building, "pb", "Input", "1.001");
				var link = LinkDesigner.CreateLink(building, "Hall light");
				// 0x0801 is shown in three-level form: main 0x0801 >> 11 = 1, middle (0x0801 >> 8)
				// & 7 = 0, sub 0x01 = 1, giving "1/0/1". The address is added before the editor is
				// built, and the editor lists its rows when it is constructed.
				installation.GroupAddresses.Add(new GroupAddress { Address = 0x0801, DatapointId = "Switch", Function = button.Device.GetFunctions().First(), Link = link });

				var row = new GroupAddressesEditorViewModel().GroupAddresses.Single();
				Assert.Equal("1/0/1", row.Address);
				Assert.Equal("Hall light", row.AddressName);

				// The model's flag is read only after EndEdit, which is the step that carries the
				// row's change to the installation's group address.
				row.IsForced = true;
				row.EndEdit();
				Assert.True(installation.GroupAddresses.Single().IsForced);
				// No installation is passed here, so the reset acts on the current one: the
				// installation OpenProject opened.
				InstallationDesigner.ResetForcedGroupAddresses();
				Assert.False(installation.GroupAddresses.Single().IsForced);
			}
		}

		[Fact]
		public void ASubzoneAndALinkCardPositionComeBackOnReopen()
		{
			using (var project = new OpenProject())
			{
				// The floor's type is set before any child is made, so the zone and subzone below
				// are created under a Floor.
				var floor = DomainDesigner.CreateChild(project.Installation.GetBuildings().Single(), "Floor", null);
				floor.DomainType = DomainType.Floor;
				var zone = DomainDesigner.CreateChild(floor, "Zone", null);
				// A zone drawn inside another, as FloorViewModel.UpdateZoneHierarchy moves it.
				DomainDesigner.MoveInto(DomainDesigner.CreateChild(floor, "Subzone", null), zone);
				// Places the link's card on the floor's map at 12, 34. Only the Y value is checked
				// after reopening.
				LinkDesigner.SetMap(LinkDesigner.CreateLink(floor, "Link"), floor, 12, 34);

				// After Reopen the earlier objects are stale, so the floor and the subzone are
				// fetched again from the reloaded installation.
				project.Reopen();
				floor = project.Installation.GetBuildings().Single().GetChildren().Single();
				var subzone = floor.GetChildren().Single().GetChildren().Single();
				// The nested domain comes back from the file as a SubZone. Moving it straight
				// under the floor then makes it a Zone, so its type follows its parent.
				Assert.Equal(DomainType.SubZone, subzone.DomainType);
				Assert.Equal(34, floor.Links.Single().Maps[floor.Id].Y);

				DomainDesigner.MoveInto(subzone, floor);
				Assert.Equal(DomainType.Zone, subzone.DomainType);
			}
		}

		[Fact]
		public void AMadeSceneTakesTheCatalogsLightAndPushButtonAndIsListedWithItsValuesWhenTheProjectIsShownAgain()
		{
			using (var project = new OpenProject())
			{
				OpenProject.LoadShippedCatalog();
				var building = project.Installation.GetBuildings().Single();
				// The DesignViewModel sees the open installation through an OmegaProject. The
				// metadata and project passed alongside it are new, empty objects.
				var design = new DesignViewModel(new OmegaProject(new ProjectMetadata(), new Project(), project.Installation, null));
				// The assertions expect this to leave exactly one scene, numbered 1, with a
				// Scene-type link, listed in Scenes and selected in the scene catalog.
				design.AddScene.Execute(null);

				var scene = project.Installation.GetScenes().Single();
				Assert.Equal(LinkType.Scene, scene.Link.LinkType);
				Assert.Equal(1, scene.Number);
				Assert.Same(scene, design.Scenes.Single().Scene);
				Assert.Same(design.Scenes.Single(), design.SceneCatalog.SelectedCatalogItem);

				// The check SceneHelper makes before a clicked channel joins: the light has a free
				// scene slot, the push button sends scene numbers.
				var light = FloorViewModel.AddPowerDevice(building, LibraryManager.PowerProducts.Single(p => p.Id == "LOAD-LIGHT"), 1, 2);
				// The push button's first function is the one offered to the scene engine. A fresh
				// engine is made for each check.
				var button = (BusFunction) FloorViewModel.AddBusDevice(building, LibraryManager.Catalog.Single(p => p.Id == "MTN617199"), 3, 4, null).Functions[0];
				Assert.True(SceneDesigner.CreateEngine(scene).IsValidSceneFunction(light));
				Assert.True(SceneDesigner.CreateEngine(scene).IsValidSceneFunction(button));
				// The blind has the channel type and datapoint SceneHelper reads for a blind.
				var blind = FloorViewModel.AddPowerDevice(building, LibraryManager.PowerProducts.Single(p => p.Id == "LOAD-BLIND"), 5, 6);
				Assert.NotEmpty(blind.Channel.Type.Presets);
				Assert.Equal(SceneValueType.SlidingBlind, SceneDesigner.GetSceneValueType(blind));
				// The members are joined directly on the scene's link, and the value "1" is stored
				// for the light. The rebuilt view model is expected to list that value.
				scene.Link.AddConnectionMember(new PowerLinkMember(light));
				scene.Link.AddConnectionMember(new BusLinkMember(button));
				SceneDesigner.SetActuatorValue(scene, light, 1, "1");

				// A second DesignViewModel over the same installation rebuilds the scene list, as
				// when the project is shown again. The file is not reopened here.
				var shown = new DesignViewModel(new OmegaProject(new ProjectMetadata(), new Project(), project.Installation, null)).Scenes.Single();
				// Only the light gets a channel view model. The button is also a member of the
				// link, yet Members holds a single entry: the light's channel.
				var product = new ProductViewModel { Load = light };
				product.Channels.Add(new ChannelViewModel(light, product));
				shown.LoadMembers(product.Channels);
				Assert.Same(product.Channels[0], shown.Members.Single());
				Assert.EndsWith(": 1", shown.MemberValues.Single());
			}
		}

		[Fact]
		public void AReopenedProductFindsItsCatalogProduct()
		{
			using (var project = new OpenProject())
			{
				// Only the device catalog and the FR country catalog are loaded; the loads library
				// is not needed here.
				LibraryManager.Clear();
				LibraryManager.LoadDirectory(ConfigSettings.DevicesCatalogFolderPath);
				CountryCatalog.ReloadCatalogFromFile(CountryCode.FR);
				var product = CountryCatalog.Instance.CatalogAmbient.First(p => p.ProductId == "MTN617199");
				FloorViewModel.AddBusDevice(project.Installation.GetBuildings().Single(), product, 1, 2, null);

				project.Reopen();
				// After Reopen, the ProductId stored on the device resolves to the very instance
				// picked from the country catalog. The country catalog is process-wide, so it is
				// disposed before the project closes.
				Assert.Same(product, FloorViewModel.RetrieveCatalogProductFromIdBus(project.Installation.GetBusDevices().Single().ProductId));
				CountryCatalog.Dispose();
			}
		}

		[Fact]
		public void APlacedProductAndLoadKeepTheNamesTheyWereGivenOnReopen()
		{
			using (var project = new OpenProject())
			{
				OpenProject.LoadShippedCatalog();
				var building = project.Installation.GetBuildings().Single();
				// As FloorViewModel.AddDeviceToMap makes the core device or load, then names the product.
				var gateway = new ProductViewModel { Device = FloorViewModel.AddBusDevice(building, LibraryManager.Catalog.Single(p => p.Id == "MTN6725-0001"), 1, 2, null) };
				// Both names are set through the view models after the core objects exist. Reopen
				// then shows that they reached the stored device and load.
				gateway.Name = "KNX DALI gateway 1";
				var light = new ProductViewModel { Load = FloorViewModel.AddPowerDevice(building, LibraryManager.PowerProducts.Single(p => p.Id == "LOAD-LIGHT"), 3, 4) };
				light.Name = "Light 1";

				project.Reopen();
				Assert.Equal("KNX DALI gateway 1", project.Installation.GetBusDevices().Single().Name);
				Assert.Equal("Light 1", project.Installation.GetPowerDevices().Single().Name);
			}
		}

		[Fact]
		public void APushButtonsChannelsGetTheirParametersAndTheChosenPresetSetsThem()
		{
			using (var project = new OpenProject())
			{
				OpenProject.LoadShippedCatalog();
				var device = DomainDesigner.CreateBusDevice(project.Installation.GetBuildings().Single(), LibraryManager.Catalog.Single(p => p.Id == "MTN617199"), "Button");
				// Before any preset is applied, channel "2" reads ButtonFunction "Toggle".
				Assert.Equal("Toggle", new ActivationProcessor(device).GetProcessingParameter("2", "ButtonFunction").Value);

				var product = new ProductViewModel { Device = device };
				// Functions[1] is the channel the later assertions read as "2"; channel "1" is
				// only read back to show it is unchanged.
				product.Channels.Add(new ChannelViewModel(device.Functions[1], product));
				var panel = new ProductParametersViewModel(product, null);
				// Selecting the channel makes the panel choose "pushbutton.toggle", the preset
				// that matches the channel's current "Toggle" value.
				panel.ChannelSelectionChanged.Execute(product.Channels[0]);
				Assert.Equal("pushbutton.toggle", panel.SelectedPreset.Id);
				panel.SelectedPreset = device.Functions[1].Channel.Type.Presets.Single(p => p.Id == "pushbutton.off");
				// What ApplyPreset does before ChannelHelper refreshes the product (which loads WPF).
				BusFunctionDesigner.ApplyPreset(device.Functions[1], panel.SelectedPreset, new ActivationProcessor(device), true);

				// Applying the preset records its id on the function and sets ButtonFunction to
				// "Off" on channel "2" only; channel "1" stays "Toggle".
				Assert.Equal("pushbutton.off", device.Functions[1].PresetId);
				Assert.Equal("Off", new ActivationProcessor(device).GetProcessingParameter("2", "ButtonFunction").Value);
				Assert.Equal("Toggle", new ActivationProcessor(device).GetProcessingParameter("1", "ButtonFunction").Value);
			}
		}

		[Fact]
		public void TheLinkFilterOffersTheCategoriesAndKeepsTheCheckedOnes()
		{
			using (var project = new OpenProject())
			{
				var design = new DesignViewModel(new OmegaProject(new ProjectMetadata(), new Project(), project.Installation, null));
				// A fresh view model offers an "other" category that starts checked.
				var other = design.LinkFilters.Single(f => f.Description == "other");
				Assert.True(other.IsChecked);

				other.IsChecked = false;
				// CategoriesChanged recomputes SelectedFilters from the checks, and with "other"
				// cleared the assertion expects the list to be empty.
				design.CategoriesChanged();

				Assert.Empty(design.SelectedFilters);
				// A new view model over the same installation starts with "other" unchecked, so
				// the choice is kept outside the view model instance.
				Assert.False(new DesignViewModel(new OmegaProject(new ProjectMetadata(), new Project(), project.Installation, null)).LinkFilters.Single(f => f.Description == "other").IsChecked);
			}
		}
	}

	/// <summary>
	/// The advanced device parameters: the device's parameters listed for their templates and a
	/// changed one written to the device.
	/// </summary>
	[Collection(OpenProject.Name)]
	public class DesignAdvancedParametersTests
	{
		[Fact]
		public void TheAdvancedParametersListThePushButtonsParametersAndWriteAChangedOneToItsChannel()
		{
			using (var project = new OpenProject())
			{
				LibraryManager.Clear();
				LibraryManager.LoadDirectory(ConfigSettings.DevicesCatalogFolderPath);
				var device = DomainDesigner.CreateBusDevice(project.Installation.GetBuildings().Single(), LibraryManager.Catalog.Single(p => p.Id == "MTN617199"), "Button");
				var product = new ProductViewModel { Device = device };
				product.Channels.Add(new ChannelViewModel(device.Functions[1], product));
				// The view model lists the device's parameters through the given
				// ActivationProcessor; the assertion expects four of them.
				var advanced = new AdvancedDeviceParameterViewModel(product, null, new ActivationProcessor(device));

				Assert.Equal(4, advanced.Parameters.Count);
				var function = advanced.Parameters.Single(p => p.ChannelId == "2" && p.Id == "ButtonFunction");
				Assert.Equal(new[] { "Toggle", "On", "Off" }, function.Values);
				// LongPressTime offers no list of values, while ButtonFunction offers three
				// choices in the order Toggle, On, Off.
				Assert.Null(advanced.Parameters.First(p => p.Id == "LongPressTime").Values);

				// What ParamSelectionChanged (ApplyParameter) does before ChannelHelper refreshes the
				// product (which loads WPF).
				function.Value = "Off";
				// Each step uses a new processor on the device. The change is read back below only
				// after Commit has run.
				var processor = new ActivationProcessor(device);
				var processing = processor.GetProcessingParameter(function.ChannelId, function.Id);
				processing.Value = function.Value;
				processor.AddUpdatedParameter(processing, true);
				processor.Commit();
				// The parameters panel shows the second button's new value.
				var panel = new ProductParametersViewModel(product, null);
				panel.ChannelSelectionChanged.Execute(product.Channels[0]);
				// The panel, on the selected channel, reads the committed "Off", while channel "1"
				// keeps "Toggle".
				Assert.Equal("Off", panel.Parameters.Cast<BusParameter>().Single(p => p.Id == "ButtonFunction").Value);
				Assert.Equal("Toggle", new ActivationProcessor(device).GetProcessingParameter("1", "ButtonFunction").Value);
			}
		}
	}
}
