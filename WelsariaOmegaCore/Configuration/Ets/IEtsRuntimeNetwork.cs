using System.Threading.Tasks;

namespace Welsaria.Omega.Core.Configuration.Ets
{
    /// <summary>
    /// ETS's access to the devices on the bus. Addresses are individual addresses as numbers (see
    /// StringToIa).
    /// </summary>
    public interface IEtsRuntimeNetwork
    {
        Task<bool> PingAsync(int individualAddress);

        Task<ushort> ReadMaskVersionAsync(int individualAddress);

        Task<byte[]> ReadMemoryAsync(int individualAddress, ushort memoryAddress, ushort length);

        Task WriteMemoryAsync(int individualAddress, ushort memoryAddress, byte[] data);

        /// <summary>
        /// Writes the individual address to the device in programming mode.
        /// </summary>
        Task WriteIndividualAddressAsync(int individualAddress);

        /// <summary>
        /// Index of the instance-th interface object (counted from 0) of that object type.
        /// </summary>
        Task<byte> ReadObjectIndex(int individualAddress, ushort objectType, byte instance);

        Task<byte[]> ReadPropertyAsync(int individualAddress, byte objectIndex, byte propertyId, PropertyType type, ushort startIndex, ushort count);

        Task WritePropertyAsync(int individualAddress, byte objectIndex, byte propertyId, PropertyType type, ushort startIndex, ushort count, byte[] data);
    }
}
