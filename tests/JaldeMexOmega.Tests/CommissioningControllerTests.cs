using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.Http;
using System.Threading.Tasks;
using JaldeMex.Omega.Services.Controllers;
using JaldeMex.Omega.UI.Commissioning.CommissionHelpers;
using JaldeMex.Omega.UI.Commissioning.Network;
using NSwagg;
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
		public async Task ApiUpdaterReadsTheControllersApiVersionAndPostsTheUpdateToIt()
		{
			int port = FreePort();
			var controller = new ControllerStandIn.ControllerServer();
			controller.Start(port);
			try
			{
				// The settings point at the stand-in on this machine, as ApiAccessSettings does.
				var settings = new ApiAccessSettings { ApiUrl = "http://127.0.0.1:" + port + "/api", ApiUpdateUrl = "http://127.0.0.1:" + port + "/api/update" };
				var updater = new ControllerApiUpdater(new HttpClient(), settings.ApiUrl, settings.ApiUpdateUrl, "admin", "admin");

				Assert.Equal(new Version(1, 1, 3), await updater.GetApiVersionAsync());
				var (success, message) = await updater.ApiUpdate(new byte[] { 1, 2 }, "openapi-update-120.lmup", new byte[] { 3 }, "openapi-update-120.sig");
				Assert.True(success, message);
				Assert.Equal(new Version(1, 2, 0), await updater.GetApiVersionAsync());
			}
			finally
			{
				controller.Stop();
			}
		}

		private static T WithEcid<T>(T item, int? ecid, IDictionary<string, object> properties)
		{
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

			Assert.Equal(new[] { "X", "B", "Y" }, merged.Select(f => f.Title));
			Assert.Same(device[0], merged[0]);
			Assert.Equal(new[] { "rx", "own room", "ry" }, merged[0].Rooms.Select(r => r.Title));
		}

		[Fact]
		public async Task PingHostAnswersOnLoopback()
		{
			Assert.True(await PingPong.PingHost("127.0.0.1"));
		}
	}
}
