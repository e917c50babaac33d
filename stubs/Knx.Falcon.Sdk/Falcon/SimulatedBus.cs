// Stands in for the KNX Falcon SDK: the simulated KNX bus behind the stand-in's Bus, Device,
// discovery and USB enumeration. One process-wide object, loaded from the JSON file the
// environment variable KNX_SIM_BUS names; a missing or unreadable file is a bus with nothing on it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Threading;
using Knx.Bus.Common;
using Knx.Bus.Common.Configuration;
using Knx.Bus.Common.Exceptions;
using Knx.Bus.Common.GroupValues;
using Knx.Bus.Common.KnxIp;

namespace Knx.Falcon
{
	public sealed class SimulatedBus
	{
		public const string EnvironmentVariable = "KNX_SIM_BUS";
		private const ushort ProgrammingModeMemoryAddress = 0x0060;
		private const byte PidObjectType = 1;
		private const byte PidSerialNumber = 11;
		private const byte PidProgMode = 54;

		private static readonly object sync = new object();
		private static SimulatedBus current;

		private readonly object state = new object();
		private readonly List<SimInterface> interfaces = new List<SimInterface>();
		private readonly Dictionary<IndividualAddress, SimDevice> devices = new Dictionary<IndividualAddress, SimDevice>();
		private readonly List<Knx.Falcon.Sdk.Bus> connectedBuses = new List<Knx.Falcon.Sdk.Bus>();
		private static readonly TimeSpan TelegramInterval = TimeSpan.FromSeconds(1);
		private readonly List<(IndividualAddress Source, GroupAddress Destination, GroupValue Value)> telegrams = new List<(IndividualAddress, GroupAddress, GroupValue)>();
		private Timer telegramTimer;
		private int nextTelegram;

		private SimulatedBus(string filePath)
		{
			FilePath = filePath;
		}

		/// <summary>
		/// The bus of the file KNX_SIM_BUS names, loaded on first use and again whenever the
		/// variable names another file.
		/// </summary>
		public static SimulatedBus Current
		{
			get
			{
				lock (sync)
				{
					string path = Environment.GetEnvironmentVariable(EnvironmentVariable);
					// Loading builds a new object, so the earlier bus's state is left behind:
					// addresses written since, connected buses and the running telegram timer.
					if (current == null || current.FilePath != path)
					{
						current = Load(path);
					}
					return current;
				}
			}
		}

		public string FilePath { get; }

		/// <summary>
		/// A device on the bus sends a group write: every connected Bus raises GroupValueReceived.
		/// </summary>
		public void WriteGroupValue(IndividualAddress source, GroupAddress destination, GroupValue value)
		{
			var args = new GroupValueEventArgs { TelegramPriority = Priority.Low, IndividualAddress = source, Address = destination, Value = value, IsWrite = true };
			List<Knx.Falcon.Sdk.Bus> buses;
			lock (state)
			{
				// The copy is taken under the lock and the events are raised outside it, so
				// handlers run without holding the lock while buses may connect or leave
				// meanwhile.
				buses = connectedBuses.ToList();
			}
			foreach (var bus in buses)
			{
				bus.OnGroupValueReceived(args);
			}
		}

		private static SimulatedBus Load(string path)
		{
			var bus = new SimulatedBus(path);
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				return bus;
			}

			try
			{
				using (var document = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
				{
					var root = document.RootElement;
					foreach (var usb in Array(root, "usbInterfaces"))
					{
						bus.interfaces.Add(new SimInterface
						{
							IsUsb = true,
							Name = Text(usb, "name"),
							DevicePath = Text(usb, "devicePath"),
							ManufacturerId = usb.TryGetProperty("manufacturerId", out var mfr) ? mfr.GetUInt16() : (ushort?)null,
							Address = Text(usb, "individualAddress") == null ? (IndividualAddress?)null : new IndividualAddress(Text(usb, "individualAddress")),
						});
					}
					foreach (var ip in Array(root, "ipInterfaces"))
					{
						bus.interfaces.Add(new SimInterface
						{
							Name = Text(ip, "friendlyName"),
							IpAddress = IPAddress.Parse(Text(ip, "ipAddress")),
							Port = ip.TryGetProperty("port", out var port) ? port.GetUInt16() : (ushort)3671,
							Address = new IndividualAddress(Text(ip, "individualAddress")),
							MacAddress = Text(ip, "macAddress") == null ? PhysicalAddress.None : PhysicalAddress.Parse(Text(ip, "macAddress")),
							MulticastAddress = IPAddress.Parse(Text(ip, "multicastAddress") ?? "224.0.23.12"),
						});
					}
					foreach (var d in Array(root, "devices"))
					{
						var device = new SimDevice
						{
							Address = new IndividualAddress(Text(d, "individualAddress")),
							MaskVersion = d.TryGetProperty("maskVersion", out var mask) ? mask.GetUInt16() : (ushort)0,
							ProgrammingMode = d.TryGetProperty("programmingMode", out var pm) && pm.GetBoolean(),
						};
						if (d.TryGetProperty("memory", out var memory))
						{
							foreach (var block in memory.EnumerateObject())
							{
								// Memory block keys may be decimal or "0x"-prefixed hex; each hex
								// byte of the value fills one address from there upward.
								int start = Convert.ToInt32(block.Name, block.Name.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? 16 : 10);
								byte[] data = Hex(block.Value.GetString());
								for (int i = 0; i < data.Length; i++)
								{
									device.Memory[start + i] = data[i];
								}
							}
						}
						foreach (var o in Array(d, "objects"))
						{
							var obj = new SimObject { Type = o.TryGetProperty("type", out var type) ? type.GetUInt16() : (ushort)0 };
							if (o.TryGetProperty("properties", out var properties))
							{
								foreach (var property in properties.EnumerateObject())
								{
									obj.Properties[byte.Parse(property.Name)] = Hex(property.Value.GetString());
								}
							}
							foreach (var command in Array(o, "commandProperties"))
							{
								obj.CommandProperties.Add(command.GetByte());
							}
							// "commandResults": { "218": { "1": "000300" } }: what an element of a command
							// property holds once the device has finished that command (here, 3 found).
							if (o.TryGetProperty("commandResults", out var results))
							{
								foreach (var property in results.EnumerateObject())
								{
									foreach (var result in property.Value.EnumerateObject())
									{
										obj.CommandResults[(byte.Parse(property.Name), byte.Parse(result.Name))] = Hex(result.Value.GetString());
									}
								}
							}
							device.Objects[o.GetProperty("index").GetByte()] = obj;
						}
						// Every device has its device object (type 0) at index 0, holding the serial number.
						if (!device.Objects.ContainsKey(0))
						{
							device.Objects[0] = new SimObject { Type = 0 };
						}
						if (Text(d, "serialNumber") != null)
						{
							device.Objects[0].Properties[PidSerialNumber] = Hex(Text(d, "serialNumber"));
						}
						if (!device.Memory.ContainsKey(ProgrammingModeMemoryAddress))
						{
							device.Memory[ProgrammingModeMemoryAddress] = 0;
						}
						bus.devices[device.Address] = device;
					}
					// "telegrams": [ { "source": "1.1.1", "groupAddress": "1/0/1", "value": "01" } ]: group
					// writes the devices send, one a second in turn, over and over, while a bus listens.
					foreach (var t in Array(root, "telegrams"))
					{
						byte[] value = Hex(Text(t, "value"));
						bus.telegrams.Add((new IndividualAddress(Text(t, "source")), new GroupAddress(Text(t, "groupAddress")), new GroupValue(value, value.Length * 8)));
					}
				}
			}
			catch (Exception)
			{
				// An unreadable file is a bus with nothing on it.
				return new SimulatedBus(path);
			}
			return bus;
		}

		private static IEnumerable<JsonElement> Array(JsonElement element, string name)
		{
			return element.TryGetProperty(name, out var array) && array.ValueKind == JsonValueKind.Array ? array.EnumerateArray() : Enumerable.Empty<JsonElement>();
		}

		private static string Text(JsonElement element, string name)
		{
			return element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
		}

		private static byte[] Hex(string text)
		{
			return Convert.FromHexString((text ?? string.Empty).Replace(" ", string.Empty).Replace("-", string.Empty).Replace(":", string.Empty));
		}

		internal List<UsbConnectorParameters> EnumerateUsbInterfaces()
		{
			lock (state)
			{
				return interfaces.Where(i => i.IsUsb).Select(i => new UsbConnectorParameters
				{
					Name = i.Name,
					DevicePath = i.DevicePath,
					KnxManufacturerId = i.ManufacturerId,
					PreferredAddressToOpen = i.Address,
				}).ToList();
			}
		}

		internal List<DiscoveryResult> DiscoverIpInterfaces()
		{
			lock (state)
			{
				return interfaces.Where(i => !i.IsUsb).Select(i => new DiscoveryResult
				{
					FriendlyName = i.Name,
					IpAddress = i.IpAddress,
					IpPort = i.Port,
					IndividualAddress = i.Address ?? default(IndividualAddress),
					MacAddress = i.MacAddress,
					MulticastAddress = i.MulticastAddress,
					LocalAddress = IPAddress.Loopback,
				}).ToList();
			}
		}

		/// <summary>The interface the parameters name, or the exception the real connect would give.</summary>
		internal object FindInterface(ConnectorParameters parameters)
		{
			lock (state)
			{
				if (parameters is UsbConnectorParameters usb)
				{
					return interfaces.FirstOrDefault(i => i.IsUsb && (usb.DevicePath == null || i.DevicePath == usb.DevicePath))
						?? throw new ConnectorException("No KNX USB interface " + (usb.DevicePath ?? string.Empty) + " is connected");
				}
				var ip = (KnxIpTunnelingConnectorParameters)parameters;
				return interfaces.FirstOrDefault(i => !i.IsUsb && i.IpAddress.ToString() == ip.Host && i.Port == ip.Port)
					?? throw new ConnectionException("No KNXnet/IP tunnelling interface answers at " + ip.Host + ":" + ip.Port);
			}
		}

		internal IndividualAddress GetInterfaceAddress(object knxInterface)
		{
			lock (state)
			{
				return ((SimInterface)knxInterface).Address ?? default(IndividualAddress);
			}
		}

		internal void SetInterfaceAddress(object knxInterface, IndividualAddress address)
		{
			lock (state)
			{
				((SimInterface)knxInterface).Address = address;
			}
		}

		internal void AddListener(Knx.Falcon.Sdk.Bus bus)
		{
			lock (state)
			{
				connectedBuses.Add(bus);
				if (telegrams.Count > 0 && telegramTimer == null)
				{
					// The timer starts with the first listener when the file lists telegrams.
					// RemoveListener stops it when the last one leaves, and nextTelegram is not
					// reset, so the cycle resumes where it stopped.
					telegramTimer = new Timer(SendNextTelegram, null, TelegramInterval, TelegramInterval);
				}
			}
		}

		internal void RemoveListener(Knx.Falcon.Sdk.Bus bus)
		{
			lock (state)
			{
				connectedBuses.Remove(bus);
				if (connectedBuses.Count == 0 && telegramTimer != null)
				{
					telegramTimer.Dispose();
					telegramTimer = null;
				}
			}
		}

		private void SendNextTelegram(object unused)
		{
			(IndividualAddress Source, GroupAddress Destination, GroupValue Value) telegram;
			lock (state)
			{
				telegram = telegrams[nextTelegram];
				nextTelegram = (nextTelegram + 1) % telegrams.Count;
			}
			WriteGroupValue(telegram.Source, telegram.Destination, telegram.Value);
		}

		internal bool HasDevice(IndividualAddress address)
		{
			lock (state)
			{
				return devices.ContainsKey(address);
			}
		}

		internal void WriteIndividualAddress(IndividualAddress address)
		{
			lock (state)
			{
				// Devices are keyed by address, so each device in programming mode is removed and
				// stored again under the new address; programming mode stays on.
				foreach (var device in devices.Values.Where(d => d.ProgrammingMode).ToList())
				{
					devices.Remove(device.Address);
					device.Address = address;
					devices[address] = device;
				}
			}
		}

		internal ushort GetMaskVersion(IndividualAddress address)
		{
			lock (state)
			{
				return Get(address).MaskVersion;
			}
		}

		internal byte[] ReadMemory(IndividualAddress address, int start, int count)
		{
			lock (state)
			{
				var device = Get(address);
				var data = new byte[count];
				for (int i = 0; i < count; i++)
				{
					if (!device.Memory.TryGetValue(start + i, out data[i]))
					{
						throw new InvalidTelegramException($"{address}: memory 0x{start + i:X4} is not readable");
					}
					// Bit 0 of the programming mode byte is the device's programming mode.
					if (start + i == ProgrammingModeMemoryAddress)
					{
						// Only bit 0 follows the device's mode; the other bits come from stored
						// memory, so a stored 0x80 with the mode on reads 0x81.
						data[i] = (byte)((data[i] & 0xFE) | (device.ProgrammingMode ? 1 : 0));
					}
				}
				return data;
			}
		}

		internal void WriteMemory(IndividualAddress address, int start, byte[] data)
		{
			lock (state)
			{
				var device = Get(address);
				for (int i = 0; i < data.Length; i++)
				{
					device.Memory[start + i] = data[i];
					if (start + i == ProgrammingModeMemoryAddress)
					{
						// The whole byte is stored, and bit 0 also switches the programming mode
						// that ReadMemory and property 54 report.
						device.ProgrammingMode = (data[i] & 0x01) == 0x01;
					}
				}
			}
		}

		/// <summary>
		/// Elements are numbered from 1 and are elementSize bytes each. Property 1 answers the
		/// object type, property 54 of the device object the programming mode.
		/// </summary>
		internal byte[] ReadProperty(IndividualAddress address, byte objectIndex, byte propertyId, int elementSize, int start, int count)
		{
			lock (state)
			{
				var device = Get(address);
				var obj = GetObject(device, objectIndex);
				byte[] stored = StoredProperty(device, obj, objectIndex, propertyId, elementSize);
				int elements = stored.Length / elementSize;
				// Element 0 is refused here, unlike a real KNX device, where reading element 0
				// answers the property's current number of elements.
				if (start < 1 || count < 1 || start + count - 1 > elements)
				{
					throw new InvalidTelegramException($"{address}: object {objectIndex} property {propertyId} has no elements {start}..{start + count - 1}");
				}
				var data = new byte[count * elementSize];
				// Elements are 1-based: with elementSize 2, start 2 and count 1 copy stored bytes
				// 2 and 3.
				System.Array.Copy(stored, (start - 1) * elementSize, data, 0, data.Length);
				return data;
			}
		}

		/// <summary>
		/// Stores the elements (growing the property when they run past its end), reads them back
		/// when verify is set, then a command property completes the command: the element takes the
		/// command's result when the object lists one, and its first byte goes to 0.
		/// </summary>
		internal void WriteProperty(IndividualAddress address, byte objectIndex, byte propertyId, int elementSize, int start, int count, byte[] data, bool verify)
		{
			lock (state)
			{
				var device = Get(address);
				var obj = GetObject(device, objectIndex);
				if (obj.Type == 0 && propertyId == PidProgMode)
				{
					device.ProgrammingMode = data.Length > 0 && (data[data.Length - 1] & 0x01) == 0x01;
				}
				else
				{
					byte[] stored = StoredProperty(device, obj, objectIndex, propertyId, elementSize);
					if (start < 1 || count < 1 || data.Length != count * elementSize)
					{
						throw new InvalidTelegramException($"{address}: object {objectIndex} property {propertyId} refuses elements {start}..{start + count - 1}");
					}
					int end = (start - 1 + count) * elementSize;
					if (end > stored.Length)
					{
						// For example, elementSize 2, start 3 and count 2 on a 4-byte property
						// give end 8, so the property grows to 8 bytes.
						System.Array.Resize(ref stored, end);
					}
					System.Array.Copy(data, 0, stored, (start - 1) * elementSize, data.Length);
					obj.Properties[propertyId] = stored;
				}

				if (verify && !ReadProperty(address, objectIndex, propertyId, elementSize, start, count).SequenceEqual(data))
				{
					throw new VerifyDataMismatchException($"{address}: object {objectIndex} property {propertyId} reads back other data");
				}

				if (obj.CommandProperties.Contains(propertyId))
				{
					for (int i = 0; i < count; i++)
					{
						int offset = (start - 1 + i) * elementSize;
						// The command code is the element's first byte. With elementSize 3 and the
						// result 000300 for command 1, the element becomes 00 03 00 in this same
						// call, so the next read already sees the finished command.
						if (obj.CommandResults.TryGetValue((propertyId, data[i * elementSize]), out var result))
						{
							System.Array.Copy(result, 0, obj.Properties[propertyId], offset, Math.Min(result.Length, elementSize));
						}
						obj.Properties[propertyId][offset] = 0;
					}
				}
			}
		}

		private SimDevice Get(IndividualAddress address)
		{
			if (!devices.TryGetValue(address, out var device))
			{
				throw new NoResponseReceivedException("No device answers at " + address);
			}
			return device;
		}

		private static SimObject GetObject(SimDevice device, byte objectIndex)
		{
			if (!device.Objects.TryGetValue(objectIndex, out var obj))
			{
				throw new InvalidTelegramException($"{device.Address}: no interface object {objectIndex}");
			}
			return obj;
		}

		private static byte[] StoredProperty(SimDevice device, SimObject obj, byte objectIndex, byte propertyId, int elementSize)
		{
			if (obj.Type == 0 && propertyId == PidProgMode)
			{
				var mode = new byte[elementSize];
				mode[elementSize - 1] = (byte)(device.ProgrammingMode ? 1 : 0);
				return mode;
			}
			if (obj.Properties.TryGetValue(propertyId, out var stored))
			{
				return stored;
			}
			if (propertyId == PidObjectType)
			{
				return new[] { (byte)(obj.Type >> 8), (byte)obj.Type };
			}
			throw new InvalidTelegramException($"{device.Address}: object {objectIndex} has no property {propertyId}");
		}

		private class SimInterface
		{
			public bool IsUsb;
			public string Name;
			public string DevicePath;
			public ushort? ManufacturerId;
			public IndividualAddress? Address;
			public IPAddress IpAddress;
			public ushort Port;
			public PhysicalAddress MacAddress;
			public IPAddress MulticastAddress;
		}

		private class SimDevice
		{
			public IndividualAddress Address;
			public ushort MaskVersion;
			public bool ProgrammingMode;
			public readonly Dictionary<int, byte> Memory = new Dictionary<int, byte>();
			public readonly Dictionary<byte, SimObject> Objects = new Dictionary<byte, SimObject>();
		}

		private class SimObject
		{
			public ushort Type;
			public readonly Dictionary<byte, byte[]> Properties = new Dictionary<byte, byte[]>();
			public readonly HashSet<byte> CommandProperties = new HashSet<byte>();
			public readonly Dictionary<(byte Property, byte Command), byte[]> CommandResults = new Dictionary<(byte, byte), byte[]>();
		}
	}
}
