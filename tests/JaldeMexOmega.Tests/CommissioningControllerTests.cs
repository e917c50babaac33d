using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.Http;
using System.Threading.Tasks;
using JaldeMex.Omega.Services.Controllers;
using JaldeMex.Omega.UI.Commissioning;
using JaldeMex.Omega.UI.Commissioning.CommissionHelpers;
using NSwag;
using Xunit;

namespace JaldeMexOmega.Tests
{
	public class CommissioningControllerTests
	{
		private static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		[Fact]
		public async Task TheAccessDialogsSettingsReachTheStandInWhoseApiTheUpdaterReadsAndUpdates()
		{
			int port = FreePort();
			int httpsPort = FreePort();
			var server = new ControllerStandIn.ControllerServer();
			// The first port serves plain traffic and the second HTTPS; only the HTTPS one is
			// given to the settings below.
			server.Start(port, httpsPort);
			try
			{
				// By default the controller's Ethernet address; unticking the default fills the
				// remote address with it, and the remote port points at the stand-in.
				var controller = new Controller();
				controller.EthernetConfiguration.IPAddress = "127.0.0.1";
				var settings = new ControllerAccessViewModel(controller).Settings;
				// With the defaults the API URL carries the Ethernet address and no port.
				Assert.Equal("https://127.0.0.1/api", settings.ApiUrl);
				settings.IsUsingDefaultSettings = false;
				Assert.Equal("127.0.0.1", settings.RemoteAddress);
				settings.RemotePort = httpsPort;
				Assert.Equal("127.0.0.1:" + httpsPort, settings.ControllerIpAddress);

				// The controller's self-signed certificate is taken, as ControllerHelper's client does.
				var client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, c, ch, e) => true });
				// Both URLs are read after the defaults were unticked, so they follow the remote
				// address and port set above.
				var updater = new ControllerApiUpdater(client, settings.ApiUrl, settings.ApiUpdateUrl, "admin", "admin");
				Assert.Equal(new Version(1, 1, 3), await updater.GetApiVersionAsync());
				var (success, message) = await updater.ApiUpdate(new byte[] { 1, 2 }, "openapi-update-120.lmup", new byte[] { 3 }, "openapi-update-120.sig");
				Assert.True(success, message);
				Assert.Equal(new Version(1, 2, 0), await updater.GetApiVersionAsync());
			}
			finally
			{
				server.Stop();
			}
		}

		private static T WithEcid<T>(T item, int? ecid, IDictionary<string, object> properties)
		{
			// An item given no ecid gets no "ecid" key at all.
			if (ecid.HasValue)
			{
				properties["ecid"] = ecid.Value;
			}
			return item;
		}

		private static Floors Floor(string title, int? ecid, params Rooms[] rooms)
		{
			var floor = new Floors { Title = title, Rooms = rooms.ToList() };
			return WithEcid(floor, ecid, floor.AdditionalProperties);
		}

		private static Rooms Room(string title, int? ecid)
		{
			var room = new Rooms { Title = title, Widgets = new List<Widgets>() };
			return WithEcid(room, ecid, room.AdditionalProperties);
		}

		[Fact]
		public void TouchLayoutsMergeByEcid()
		{
			var device = new List<Floors> { Floor("A", 1, Room("ra", 10), Room("own room", null)), Floor("B", null), Floor("C", 3) };
			var app = new List<Floors> { Floor("X", 1, Room("rx", 10), Room("ry", 11)), Floor("Y", 2) };

			var merged = TouchConfigHelper.Update(device, app);

			// Worked: A (ecid 1) matches X (ecid 1) and takes its title; B has no ecid and is
			// kept; C (ecid 3) has no counterpart in the app and is dropped; Y (ecid 2) exists
			// only in the app and is appended.
			Assert.Equal(new[] { "X", "B", "Y" }, merged.Select(f => f.Title));
			// A matched floor is the device's own object, updated in place.
			Assert.Same(device[0], merged[0]);
			// Rooms merge the same way: ra takes rx's title through ecid 10, "own room" without an
			// ecid stays, and ry (ecid 11) is appended.
			Assert.Equal(new[] { "rx", "own room", "ry" }, merged[0].Rooms.Select(r => r.Title));
		}
	}
}
