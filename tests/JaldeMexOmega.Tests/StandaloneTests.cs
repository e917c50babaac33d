/*
 * Runs the standalone KNX services against a simulated bus described by JSON that SimulatedBusFile
 * writes, with each test writing its own file. The tests cover finding interfaces and selecting
 * one, opening a device through a bus to read its programming mode and serial number, receiving a
 * telegram the file lists, and the add-interface form's validation.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using JaldeMex.Omega.Services.Standalone;
using JaldeMex.Omega.Services.Standalone.EtsManagement;
using JaldeMex.Omega.Services.Standalone.Helper;
using JaldeMex.Omega.Services.Standalone.NetworkInterfaces;
using Knx.Bus.Common;
using Xunit;

namespace JaldeMexOmega.Tests
{
	[Collection(SimulatedBusFile.Name)]
	public class StandaloneTests
	{
		/// <summary>
		/// The USB entry is known by device path and manufacturer, and the IP entry by address.
		/// Each entry's individual address is what a selected interface reports as Address.
		/// </summary>
		private const string UsbInterface = "{ \"name\": \"USB\", \"devicePath\": \"usb-1\", \"manufacturerId\": 1, \"individualAddress\": \"1.1.255\" }";
		private const string IpInterface = "{ \"friendlyName\": \"IP\", \"ipAddress\": \"127.0.0.1\", \"individualAddress\": \"1.1.250\" }";

		[Fact]
		public void InterfacesAreFoundUsbFirstAndOnlyALoneErrorFreeOneIsPicked()
		{
			SimulatedBusFile.Use("{ \"usbInterfaces\": [" + UsbInterface + "], \"ipInterfaces\": [" + IpInterface + "] }");

			var interfaces = InterfaceHelper.FindInterfaces();
			Assert.Equal(new[] { "USB", "IP" }, interfaces.Select(i => i.Name));
			Assert.Equal("Ethernet", interfaces[1].Type);
			// With two interfaces found, SelectInterface picks none. After the file is rewritten
			// with only USB, the search runs again and returns that interface.
			Assert.Null(InterfaceHelper.SelectInterface());

			SimulatedBusFile.Use("{ \"usbInterfaces\": [" + UsbInterface + "] }");
			Assert.Equal("1.1.255", InterfaceHelper.SelectInterface().Address);
		}

		[Fact]
		public void BusFromAnInterfaceReadsADevicesProgrammingModeAndSerialNumber()
		{
			SimulatedBusFile.Use("{ \"usbInterfaces\": [" + UsbInterface + "], \"devices\": [ { \"individualAddress\": \"1.1.7\", \"maskVersion\": 1968, \"serialNumber\": \"00C8000A0007\", \"programmingMode\": true } ] }");
			var usb = InterfaceHelper.FindInterfaces().Single(i => i.UsbConn != null);

			using (var bus = InterfaceHelper.GetBusFromInterface(usb))
			{
				bus.Connect();
				using (var device = bus.OpenDevice(new IndividualAddress("1.1.7"), ConnectionModes.Management))
				{
					Assert.Equal(ProgrammingMode.On, KnxHelper.GetFalconProgrammingMode(device));
					// The file's serial "00C8000A0007" is read back as six bytes, two hex digits
					// each, in order.
					Assert.Equal(new byte[] { 0x00, 0xC8, 0x00, 0x0A, 0x00, 0x07 }, KnxHelper.GetFalconSerialNumber(device));
				}
			}
		}

		[Fact]
		public void ATelegramFromTheBusFileReachesABusThatListens()
		{
			SimulatedBusFile.Use("{ \"usbInterfaces\": [" + UsbInterface + "], \"telegrams\": [ { \"source\": \"1.1.4\", \"groupAddress\": \"2/0/1\", \"value\": \"0C33\" } ] }");
			var received = new TaskCompletionSource<GroupValueEventArgs>();

			// As 010's bus monitor listens: a bus from the picked interface, connected, then the handler.
			using (var bus = InterfaceHelper.GetBusFromInterface(InterfaceHelper.SelectInterface()))
			{
				bus.Connect();
				// The handler is attached after Connect, and TrySetResult keeps only the first
				// telegram. The wait fails the test if nothing arrives within five seconds.
				bus.GroupValueReceived += e => received.TrySetResult(e);
				Assert.True(received.Task.Wait(TimeSpan.FromSeconds(5)));
			}
			var telegram = received.Task.Result;
			// The value "0C33" arrives as two bytes (16 bits) on a write from 1.1.4 to 2/0/1.
			Assert.Equal(("1.1.4", "2/0/1", 16, true), (telegram.IndividualAddress.ToString(), telegram.Address.ToString(), telegram.Value.SizeInBit, telegram.IsWrite));
			Assert.Equal(new byte[] { 0x0C, 0x33 }, telegram.Value.Value);
		}

		[Fact]
		public void AddInterfaceFormRefusesABadServerPortAndDevicePartZero()
		{
			// Each field fails on its own: the host name contains a space and "!", the port is
			// above 65535, and "1.1.0" has device part 0.
			var form = new AddInterfaceViewModel { Server = "bad host!", Port = "70000", IndividualAddress = "1.1.0" };

			Assert.NotEmpty(form[nameof(form.Server)]);
			Assert.NotEmpty(form[nameof(form.Port)]);
			Assert.NotEmpty(form[nameof(form.IndividualAddress)]);
			Assert.False(form.IsValid());

			form.Server = "knx-gateway.local";
			form.Port = "3671";
			form.IndividualAddress = "1.1.1";
			// All three error strings are joined, so the assertion requires every field to be
			// error-free.
			Assert.Empty(form[nameof(form.Server)] + form[nameof(form.Port)] + form[nameof(form.IndividualAddress)]);
			Assert.True(form.IsValid());

			// An edited entry given another server lets go of the old address, so OK looks the new one up.
			var edited = new AddInterfaceViewModel(new DisplayConnectionInterface { Server = "127.0.0.1", IpAddress = IPAddress.Loopback, Port = 3671 });
			edited.Server = "knx-gateway.local";
			Assert.Null(edited.IpAddress);
		}
	}
}
