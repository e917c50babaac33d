/*
 * Reaches devices on the bus through the interface ETS was started with. Every public call runs on
 * a thread-pool task and goes through OnBus, which creates, connects and disposes a new Bus for
 * that one action. Device calls also pass through OnDevice, which opens the device at the
 * individual address in management mode and closes it afterwards. Numeric addresses are turned
 * into SDK addresses through their dotted string. No connection outlives a call, so each one pays
 * the full connect cost.
 */
using System;
using System.Threading.Tasks;
using Knx.Bus.Common;
using Welsaria.Omega.Core.Configuration.Ets.Launcher.UserSettings;

namespace Welsaria.Omega.Core.Configuration.Ets
{
    /// <summary>
    /// Each call connects to the bus through ETS's bus interface, opens the device, does its work
    /// and closes both again.
    /// </summary>
    internal class EtsRuntimeNetwork : IEtsRuntimeNetwork
    {
        private const byte PidObjectType = 1;
        private static readonly TimeSpan PingTimeout = TimeSpan.FromSeconds(1);
        private readonly EtsBusInterface busInterface;

        public EtsRuntimeNetwork(EtsBusInterface busInterface)
        {
            this.busInterface = busInterface;
        }

        public Task<bool> PingAsync(int individualAddress)
        {
            // A ping needs only the network, so no device is opened.
            return Task.Run(() => OnBus(bus => bus.Network.PingIndividualAddress(Address(individualAddress), true, PingTimeout)));
        }

        public Task<ushort> ReadMaskVersionAsync(int individualAddress)
        {
            return Task.Run(() => OnDevice(individualAddress, device => device.MaskVersion));
        }

        public Task<byte[]> ReadMemoryAsync(int individualAddress, ushort memoryAddress, ushort length)
        {
            return Task.Run(() => OnDevice(individualAddress, device => device.ReadMemory(memoryAddress, length)));
        }

        public Task WriteMemoryAsync(int individualAddress, ushort memoryAddress, byte[] data)
        {
            return Task.Run(() => OnDevice(individualAddress, device =>
            {
                device.WriteMemory(memoryAddress, data);
                return true;
            }));
        }

        public Task WriteIndividualAddressAsync(int individualAddress)
        {
            return Task.Run(() => OnBus(bus =>
            {
                // This goes through the bus network rather than OnDevice, because the device in
                // programming mode cannot yet be opened at the address it is about to receive.
                bus.Network.WriteIndividualAddress(Address(individualAddress));
                return true;
            }));
        }

        /// <summary>
        /// Reads the object type (property 1) of the objects from index 0 up, until the device has
        /// no further object.
        /// </summary>
        public Task<byte> ReadObjectIndex(int individualAddress, ushort objectType, byte instance)
        {
            return Task.Run(() => OnDevice(individualAddress, device =>
            {
                int found = 0;
                // Indexes 0 to 255 inclusive, so any index that is found fits the byte returned.
                for (int index = 0; index <= byte.MaxValue; index++)
                {
                    byte[] type;
                    try
                    {
                        // Generic02 reads two bytes, the object type as a 16-bit value.
                        type = device.ReadProperty((byte)index, PidObjectType, PropertyDataType.Generic02);
                    }
                    catch (Knx.Bus.Common.Exceptions.InvalidTelegramException)
                    {
                        // A rejected read past the last object ends the scan and counts as no
                        // further object.
                        break;
                    }

                    // The bytes are joined big-endian, so 0x00 0x0B gives type 11. Because the
                    // post-increment compares before counting, instance 0 matches the first object
                    // of that type and instance 1 the second.
                    if (((type[0] << 8) | type[1]) == objectType && found++ == instance)
                    {
                        return (byte)index;
                    }
                }
                // Reached when all indexes were read, or the device ran out of objects, without
                // the requested instance turning up.
                throw new InvalidOperationException("Device " + IndividualAddressExtensions.IaToString(individualAddress) + " has no object of type " + objectType + " instance " + instance);
            }));
        }

        public Task<byte[]> ReadPropertyAsync(int individualAddress, byte objectIndex, byte propertyId, PropertyType type, ushort startIndex, ushort count)
        {
            // PropertyType is passed to the SDK by its numeric value as a PropertyDataType.
            return Task.Run(() => OnDevice(individualAddress, device => device.ReadProperty(objectIndex, propertyId, (PropertyDataType)type, startIndex, count, null)));
        }

        public Task WritePropertyAsync(int individualAddress, byte objectIndex, byte propertyId, PropertyType type, ushort startIndex, ushort count, byte[] data)
        {
            return Task.Run(() => OnDevice(individualAddress, device =>
            {
                device.WriteProperty(objectIndex, propertyId, (PropertyDataType)type, startIndex, count, data, true, null);
                return true;
            }));
        }

        private static IndividualAddress Address(int individualAddress)
        {
            // The number goes through its "area.line.device" string, for example 0x1105 becomes
            // "1.1.5".
            return new IndividualAddress(IndividualAddressExtensions.IaToString(individualAddress));
        }

        private T OnDevice<T>(int individualAddress, Func<global::Knx.Falcon.Sdk.Device, T> action)
        {
            return OnBus(bus =>
            {
                // The device is disposed inside the bus lambda, so it is closed before OnBus
                // disposes the bus.
                using (var device = bus.OpenDevice(Address(individualAddress), ConnectionModes.Management))
                {
                    return action(device);
                }
            });
        }

        private T OnBus<T>(Func<global::Knx.Falcon.Sdk.Bus, T> action)
        {
            // The bus is disposed whether the action returns or throws, which also ends a failed
            // Connect.
            using (var bus = new global::Knx.Falcon.Sdk.Bus(busInterface.CreateConnectorParameters()))
            {
                bus.Connect();
                return action(bus);
            }
        }
    }
}
