/*
 * Each fact sets up the global state it reads: a fresh project file through OpenProject, the
 * shipped catalog, an installation built in memory, or a temporary config folder. It then asserts
 * what the service or model code returns for that state. Facts that open a project do so in a
 * using block, so the database is closed and the temporary file deleted even when an assert fails.
 * No fact relies on another having run first, which is why catalog facts load the library
 * themselves.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using JaldeMex.Omega.AppPreferences.AppSettings;
using JaldeMex.Omega.Configuration;
using JaldeMex.Omega.Modules.AESEncrypteDecrypte;
using JaldeMex.Omega.Services.AppSettings;
using JaldeMex.Omega.Services.Commissioning;
using JaldeMex.Omega.Services.Controllers;
using JaldeMex.Omega.Services.Helpers;
using JaldeMex.Omega.Services.KnxTopology;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.ChannelTypes;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;
using Xunit;

namespace JaldeMexOmega.Tests
{
	/// <summary>
	/// Joining the OpenProject collection keeps these facts from running beside other tests that
	/// open the current database or load the library.
	/// </summary>
	[Collection(OpenProject.Name)]
	public class ServicesTests
	{
		[Fact]
		public void IntegratorTopologyPutsAPanelActuatorOnLineZeroWithAnAddress()
		{
			using (new OpenProject())
			{
				// Single() throws unless the template's installation holds exactly one building,
				// so the fact also checks the template.
				Domain building = DatabaseFactory.CurrentInstallation.GetBuildings().Single();
				var actuator = DomainDesigner.CreateBusDevice(building.CreatePanel("Switchboard 1"), new CatalogProduct { Id = "act", Model = "Switch actuator", BusType = BusType.Optimus }, "act");

				// This must run after the actuator exists; it gives the actuator a physical
				// device, and the SModeDevice cast below throws InvalidCastException if it does
				// not.
				KnxTopologyManager.RefreshIntegratorTopology();

				var smode = (SModeDevice)actuator.PhysicalDevice;
				Assert.Equal(0, smode.Line.Address);
				Assert.Equal(1, smode.Ia);
			}
		}

		[Fact]
		public void InstallationLinksScenesPanelsAndBlobsComeBackFromTheProjectFile()
		{
			using (var project = new OpenProject())
			{
				Installation installation = project.Installation;
				Domain building = installation.GetBuildings().Single();
				// Line address 0x11 and the 3 passed to CreateKnxDevice give the 0x1103 asserted
				// after reopening: the line in the high byte, the device number in the low byte.
				var line = new Line { Id = 50, Name = "1.1", Address = 0x11, Parent = building };
				building.Children.Add(line);
				// The single preset "on-off" is what the reloaded function must report as its
				// PresetId.
				var type = new ChannelType { Id = "sw", Direction = "Output", Presets = { new ChannelTypePreset { Id = "on-off" } }, Datapoints = { new Datapoint { Id = "Switch", MainCC = new MainCC { DPT = "1.001" } } } };
				var product = new CatalogProduct { Id = "act", Model = "act", BusType = BusType.Knx, Channels = { new Channel { Id = "c1", Type = type } } };
				BusDevice actuator = DomainDesigner.CreateKnxDevice(building, product, "Actuator", line, 0, 3);
				PowerDevice light = DomainDesigner.CreatePowerDevice(building, new Product { Id = "LOAD-LIGHT" }, "Light");
				Link link = LinkDesigner.CreateLink(building, "Hall");
				// Members are added function first, then light, and after reopening
				// link.GetFunctions() must return them in that order.
				link.AddConnectionMember(new BusLinkMember((BusFunction)actuator.Functions[0]));
				link.AddConnectionMember(new PowerLinkMember(light));
				installation.GroupAddresses.Add(new GroupAddress { Address = 0x0801, DatapointId = "Switch", Function = actuator.Functions[0], Link = link });
				// Scene values are keyed by channel ("act.c1") and then by an integer, and both
				// keys must survive the round trip.
				installation.Scenes.Add(new Scene { Id = 60, Name = "Evening", Link = link, ActuatorValues = { ["act.c1"] = new System.Collections.Generic.Dictionary<int, string> { [1] = "On" } } });
				Domain panel = building.CreatePanel("Panel 1");
				PanelConnector connector = PanelDesigner.CreatePanelConnector(panel);
				PanelDesigner.CreateConnection(connector, actuator.Functions[0], null);
				PanelDesigner.CreateConnection(connector, light, null);
				installation.SaveBlob("omega-project", new byte[] { 1, 2, 3 });

				// Every object is fetched again after reopening, so the Assert.Same checks prove
				// that the stored references resolve to one shared instance per record, not merely
				// to equal copies.
				project.Reopen();
				installation = project.Installation;
				Assert.Equal(new byte[] { 1, 2, 3 }, installation.GetBlob("omega-project"));
				building = installation.GetBuildings().Single();
				actuator = building.GetBusDevices().Single();
				light = building.GetPowerDevices().Single();
				link = building.GetLinks().Single();
				IFunction function = actuator.GetFunctions().Single();
				Assert.Equal("on-off", function.PresetId);
				Assert.Equal(0x1103, ((SModeDevice)actuator.PhysicalDevice).IndividualAddress);
				Assert.Equal(new IFunction[] { function, light }, link.GetFunctions());
				Assert.Same(link, installation.GroupAddresses.Single().Link);
				Assert.Same(function, installation.GroupAddresses.Single().Function);
				Assert.Same(link, installation.GetScenes().Single().Link);
				Assert.Equal("On", installation.GetScenes().Single().ActuatorValues["act.c1"][1]);
				PanelConnector readConnector = installation.GetPanels().Single().PanelConnectors.Single();
				Assert.Same(function, readConnector.Functions.Single());
				Assert.Same(light, readConnector.PowerDevices.Single());
				// This asserts that the reloaded light's ConnectedChannel is the same function
				// object the connector holds.
				Assert.Same(function, light.ConnectedChannel);
			}
		}

		[Fact]
		public void CountryCatalogShowsOnlyTheProductsOfTheCountry()
		{
			// The country catalog is filtered from the shipped library, so the library must be
			// loaded first.
			OpenProject.LoadShippedCatalog();
			CountryCatalog.ReloadCatalogFromFile(CountryCode.FR);

			Assert.Equal("1.0.0", CountryCatalog.Instance.CatalogVersion);
			Assert.Contains(CountryCatalog.Instance.CatalogDIN, p => p.ProductId == "36170-00.REG");
			Assert.DoesNotContain(CountryCatalog.Instance.CatalogDIN, p => p.ProductId == "LSS100100");
			Assert.Contains(CountryCatalog.Instance.CatalogAmbient, p => p.ProductId == "MTN617199");
			CountryCatalog.Dispose();
		}

		[Fact]
		public void UserAccountReportsShortNameShortPasswordAndMismatch()
		{
			// Each field fails its check here, giving one message per field and three in all.
			// Valid values then clear every message.
			var account = new UserAccount("12345", "a") { RepeatPassword = "54321" };

			Assert.NotEmpty(account["UserName"]);
			Assert.NotEmpty(account["Password"]);
			Assert.NotEmpty(account["RepeatPassword"]);
			Assert.Equal(3, account.Messages.Count);

			account.UserName = "installer_1";
			account.Password = "secret12";
			account.RepeatPassword = "secret12";
			Assert.Empty(account["UserName"] + account["Password"] + account["RepeatPassword"]);
			Assert.Empty(account.Messages);
		}

		[Fact]
		public void ControllerConfigurationChangeCarriesItsType()
		{
			var configuration = new EthernetConfiguration();
			JaldeMex.Omega.Common.Toolkit.PropertyChangedExEventArgs change = null;
			configuration.PropertyChanged += (s, e) => change = e as JaldeMex.Omega.Common.Toolkit.PropertyChangedExEventArgs;

			// Assigning the default address leaves change null, meaning either no event fired or
			// it did not carry the extended arguments.
			configuration.IPAddress = EthernetConfiguration.DefaultIPAddress;
			Assert.Null(change);
			// A real change must arrive as PropertyChangedExEventArgs naming both the property and
			// its declaring type.
			configuration.Protocol = EthernetProtocol.Dhcp;
			Assert.Equal("Protocol", change.PropertyName);
			Assert.Equal(typeof(EthernetConfiguration), change.PropertyType);
		}

		[Fact]
		public void TheControllerPlacedInABuildingIsTheOneItsPartsFind()
		{
			using (var project = new OpenProject())
			{
				OpenProject.LoadShippedCatalog();

				// As Controller.AddCoreController places it (its image needs WPF, so not through it).
				CatalogProduct product = LibraryManager.Catalog.First(p => p.BusType == BusType.Specific && p.Model.Contains(ControllerReference.Homelynk.ToModel()));
				// The controller is created directly, and the assert requires ControllerManager to
				// find this very instance in the building.
				BusDevice created = DomainDesigner.CreateBusDevice(project.Installation.GetBuildings().First(), product, "Controller");

				Assert.Same(created, ControllerManager.GetControllerDevice());
			}
		}

		[Fact]
		public void AdminPasswordNeedsLengthDigitAndBothCases()
		{
			var helper = new PasswordHelper();

			// "Ab1" fails on length and "Abcdefgh" (8 characters) fails on the digit, so 8
			// characters passes the length check. "abcdefg1" fails for lack of an upper-case
			// letter, and "Abcdefg1" passes.
			Assert.Equal(PasswordValiationCode.InvalidLength, helper.AdminPasswordCheck("Ab1").ErrorCode);
			Assert.Equal(PasswordValiationCode.MissingDigit, helper.AdminPasswordCheck("Abcdefgh").ErrorCode);
			Assert.Equal(PasswordValiationCode.MissingUpperCaseLetter, helper.AdminPasswordCheck("abcdefg1").ErrorCode);
			Assert.Equal(PasswordValiationCode.Ok, helper.AdminPasswordCheck("Abcdefg1").ErrorCode);
		}

		[Fact]
		public void DesignChecksFindUnlinkedLoadAndIncompleteLink()
		{
			// This model is built in memory without a project file, so the checks run on plain
			// objects with no database.
			var installation = new Installation();
			var building = new Domain { Id = 1, Name = "Building", DomainType = DomainType.Building, Parent = installation };
			installation.Children.Add(building);
			var load = new PowerDevice { Id = 2, Name = "Light", Domain = building };
			var actuator = new BusDevice { Id = 3, Name = "Actuator", Domain = building, BusType = BusType.Knx, CatalogProduct = Product("MTN649204", "Destination") };
			var button = new BusDevice { Id = 4, Name = "Button", Domain = building, BusType = BusType.Knx, CatalogProduct = Product("MTN617199", "Source") };
			var channel = new BusFunction { Id = "5", ChannelId = "c1", Device = actuator };
			var input = new BusFunction { Id = "6", ChannelId = "c1", Device = button, Kind = FunctionType.ObjectInput };
			actuator.Functions.Add(channel);
			button.Functions.Add(input);
			building.Devices.AddRange(new AbstractDevice[] { load, actuator, button });
			load.ConnectedChannel = channel;
			// Each link has one member: the first holds only the actuator's channel, the second
			// only the button's input.
			var onlyChannel = new Link { Id = 7, Domain = building, Members = { new LinkMember { Function = channel } } };
			var onlyInput = new Link { Id = 8, Domain = building, Members = { new LinkMember { Function = input } } };
			building.Links.AddRange(new[] { onlyChannel, onlyInput });

			var devices = DesignAndPanelStatusCheckingManager.CheckDesignAndPanelsDevices(installation);
			var links = DesignAndPanelStatusCheckingManager.CheckDesignAndPanelsLinks(installation);

			// Only the load is reported as unlinked, even though it is connected to the actuator's
			// channel.
			Assert.Equal(new[] { Tuple.Create<AbstractDevice, DesignAndPanelError>(load, DesignAndPanelStatusCheckingManager.UnlinkedLoadError) }, devices);
			// After the checks the building keeps only the channel link, so the input-only link
			// was removed from building.Links.
			Assert.Equal(new[] { onlyChannel }, building.Links);
			Assert.Same(onlyChannel, links.Single().Item2);
			Assert.Same(DesignAndPanelStatusCheckingManager.IncompleteLinkError, links.Single().Item3);
		}

		/// <summary>
		/// "Destination" and "Source" give the actuator and the button channel types of opposite
		/// direction, each with a single 1.001 datapoint.
		/// </summary>
		private static CatalogProduct Product(string id, string direction)
		{
			var type = new ChannelType { Id = "switch", Direction = direction, Datapoints = { new Datapoint { MainCC = new MainCC { DPT = "1.001" } } } };
			return new CatalogProduct { ProductId = id, Model = id, BusType = BusType.Knx, Channels = { new Channel { Id = "c1", Type = type } } };
		}

		[Fact]
		public void AesTextComesBackWithItsPasswordOnly()
		{
			// The plaintext comes back only with the same password; any other password makes
			// decryption throw CryptographicException.
			string encrypted = AESEncrypteDecrypte.EncrypteStringWithPassword("{\"FR\":[\"MTN693003\"]}", "right");

			Assert.Equal("{\"FR\":[\"MTN693003\"]}", AESEncrypteDecrypte.DecrypteStringWithPassword(encrypted, "right"));
			Assert.Throws<CryptographicException>(() => AESEncrypteDecrypte.DecrypteStringWithPassword(encrypted, "wrong"));
		}

		[Fact]
		public void AThirdPartyPackageIsFoundAndDeletedByItsFileNameOnly()
		{
			// The variable is saved before being pointed at a new temp folder, and the finally
			// block restores it and deletes that folder.
			string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
			try
			{
				// ThirdPartyDevicesFolderPath is read after the variable changes, so the empty
				// package is written inside the temporary folder.
				string package = Path.Combine(Directory.CreateDirectory(ConfigSettings.ThirdPartyDevicesFolderPath).FullName, "dimmer-12.zip");
				File.WriteAllBytes(package, new byte[0]);

				// "Devices" stands in the folder's path only, in no package's name.
				Assert.Null(ThirdPartyCatalog.GetThirdPartyDeviceZipFile("Devices"));
				Assert.False(ThirdPartyCatalog.DeleteThirdPartyDevice("Devices"));
				// Lookup by a name without the .zip extension returns the package's full path, and
				// deleting by that name then removes the file.
				Assert.Equal(package, ThirdPartyCatalog.GetThirdPartyDeviceZipFile("dimmer-12"));
				Assert.True(ThirdPartyCatalog.DeleteThirdPartyDevice("dimmer-12"));
				Assert.False(File.Exists(package));
			}
			finally
			{
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
				Directory.Delete(home, true);
			}
		}
	}
}
