/*
 * Checks KNX address strings and reads or sets a device's programming mode and serial number. It
 * does this either asynchronously through an IEtsRuntimeNetwork or synchronously through a Falcon
 * Device. The async methods take an optional network; when none is passed, each call selects the
 * ETS project and creates its own network. Programming-mode calls first pick a path from the
 * device mask through GetIsMemoryMappedMask. The memory path uses the single byte at address
 * 0x0060. The property path uses property 0x36 of the object whose index ReadObjectIndex returns.
 * The device-access methods log an exception from their main device call and rethrow it unchanged.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Knx.Bus.Common;
using Knx.Falcon.Sdk;
using NLog;
using Welsaria.Omega.Core.Configuration.Ets;
using Welsaria.Omega.Core.Design;

namespace JaldeMex.Omega.Services.Standalone.Helper
{
    public static class KnxHelper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public const int KnxMaxArea = 0x0F; /* 15 */
        public const int KnxMaxLine = 0x0F; /* 15 */
        public const int KnxMaxIa = 0xFF; /* 255 */
        public const int KnxMinIa = 0x00;
        public const int KnxSerialNumberLength = 0x0C;

        public static bool IsValidIndividualAddress(string ia)
        {
            if (string.IsNullOrEmpty(ia))
            {
                return false;
            }

            string[] split = ia.Split('.');
            if (split.Length != 3)
            {
                return false;
            }

            ushort ml = 0;
            ushort dl = 0;
            if (!ushort.TryParse(split[0], out ushort mh) || !ushort.TryParse(split[1], out ml) || !ushort.TryParse(split[2], out dl))
            {
                return false;
            }

            return mh <= KnxMaxArea && ml <= KnxMaxLine && dl <= KnxMaxIa && dl > KnxMinIa;
        }

        /// <summary>
        /// Accepts "area.line" with both parts 0–15. For example, "15.15" is true, "3.16" is false
        /// and "1.1.1" is false because it has three parts.
        /// </summary>
        public static bool IsValidLineAddress(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            string[] split = str.Split('.');
            if (split.Length != 2)
            {
                return false;
            }

            ushort ml = 0;
            if (!ushort.TryParse(split[0], out ushort mh) || !ushort.TryParse(split[1], out ml))
            {
                return false;
            }

            return mh <= KnxMaxArea && ml <= KnxMaxLine;
        }

        /// <summary>
        /// Returns the device's mask when it answers the ping and 0 when it does not. Because
        /// GetProgrammingMode and SetProgrammingMode read the mask themselves on 0, the result can
        /// be passed straight on to them.
        /// </summary>
        public static async Task<ushort> PingAndGetMaskAsync(string address, IEtsRuntimeNetwork etsNetwork = null)
        {
            if (etsNetwork == null)
            {
                // The ETS project is selected before the factory creates the network; each method
                // that builds its own network repeats this pair, so separate calls without a
                // network argument share nothing.
                EtsServiceFactory.SetEtsProject();
                etsNetwork = EtsRuntimeNetworkFactory.Create();
            }

            int physicalAddress = address.StringToIa();
            try
            {
                if (await etsNetwork.PingAsync(physicalAddress))
                {
                    return await etsNetwork.ReadMaskVersionAsync(physicalAddress).ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                logger.Error("PingAndGetMaskAsync : " + exception);
                throw;
            }

            // Reached only when the ping returns false.
            return 0;
        }


        /// <summary>
        /// A mask of 0 costs one extra bus request to read the mask; passing the value from
        /// PingAndGetMaskAsync avoids that request.
        /// </summary>
        public static async Task<ProgrammingMode> GetProgrammingMode(string address, ushort mask = 0, IEtsRuntimeNetwork etsNetwork = null)
        {
            if (etsNetwork == null)
            {
                EtsServiceFactory.SetEtsProject();
                etsNetwork = EtsRuntimeNetworkFactory.Create();
            }

            int physicalAddress = address.StringToIa();

            if (mask == 0)
            {
                mask = await etsNetwork.ReadMaskVersionAsync(physicalAddress).ConfigureAwait(false);
            }

            if (GetIsMemoryMappedMask(mask))
            {
                try
                {
                    byte[] data = await MemoryReadProgrammingMode(physicalAddress, etsNetwork).ConfigureAwait(false);
                    // Only bit 0 of the byte decides the result, so both 0x01 and 0x81 give On.
                    return ByteToProgrammingMode(data[0]);
                }
                catch (Exception exception)
                {
                    logger.Error("GetProgrammingMode : " + exception);
                    throw;
                }
            }
            else
            {
                try
                {
                    byte[] data = await PropertyReadProgrammingMode(physicalAddress, etsNetwork).ConfigureAwait(false);
                    // On the property path, only a last byte of exactly 0x01 gives On.
                    return ByteArrayToProgrammingMode(data);
                }
                catch (Exception exception)
                {
                    logger.Error("GetProgrammingMode : " + exception);
                    throw;
                }
            }
        }

        /// <summary>
        /// Makes the same decision as GetProgrammingMode, but uses the device's own MaskVersion and
        /// blocks instead of awaiting. The property read uses object index 0 directly rather than
        /// looking the index up.
        /// </summary>
        public static ProgrammingMode GetFalconProgrammingMode(Device device)
        {
            if (GetIsMemoryMappedMask(device.MaskVersion))
            {
                try
                {
                    byte[] data = device.ReadMemory(0x0060, 1);
                    return ByteToProgrammingMode(data[0]);
                }
                catch (Exception exception)
                {
                    logger.Error("GetFalconProgrammingMode : " + exception);
                    throw;
                }
            }
            else
            {
                try
                {
                    byte[] data = device.ReadProperty(0, 0x36, PropertyDataType.PDT_BITSET8);
                    return ByteArrayToProgrammingMode(data);
                }
                catch (Exception exception)
                {
                    logger.Error("GetFalconProgrammingMode : " + exception);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the byte the device now holds, or the unchanged previous byte when the device is
        /// already in the requested mode. A caller can pass that result back as previousValue on
        /// the next call to skip the read.
        /// </summary>
        public static async Task<int> SetProgrammingMode(string address, ProgrammingMode mode, ushort mask = 0, IEtsRuntimeNetwork etsNetwork = null, int previousValue = -1)
        {
            if (etsNetwork == null)
            {
                EtsServiceFactory.SetEtsProject();
                etsNetwork = EtsRuntimeNetworkFactory.Create();
            }

            int physicalAddress = address.StringToIa();

            if (mask == 0)
            {
                mask = await etsNetwork.ReadMaskVersionAsync(physicalAddress).ConfigureAwait(false);
            }

            if (GetIsMemoryMappedMask(mask))
            {
                try
                {
                    return await SetMemoryProgrammingMode(address, mode, etsNetwork, previousValue).ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    logger.Error("SetProgrammingMode : " + exception);
                    throw;
                }
            }
            else
            {
                try
                {
                    return await SetPropertyProgrammingMode(address, mode, etsNetwork, previousValue).ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    logger.Error("SetProgrammingMode : " + exception);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the raw bytes of property 0x0B from the object index that ReadObjectIndex gives.
        /// </summary>
        public static async Task<byte[]> GetSerialNumber(string address, IEtsRuntimeNetwork etsNetwork = null)
        {
            if (etsNetwork == null)
            {
                EtsServiceFactory.SetEtsProject();
                etsNetwork = EtsRuntimeNetworkFactory.Create();
            }

            int ia = address.StringToIa();

            try
            {
                return await PropertyReadSerialNumber(ia, etsNetwork).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                logger.Error("GetProgrammingMode : " + exception);
                throw;
            }
        }

        /// <summary>
        /// Uses object index 0 directly, with no lookup, and returns the raw property bytes.
        /// </summary>
        public static byte[] GetFalconSerialNumber(Device device)
        {
            try
            {
                return device.ReadProperty(0, 0x0B, PropertyDataType.PDT_GENERIC_06);
            }
            catch (Exception exception)
            {
                logger.Error("GetFalconSerialNumber : " + exception);
                throw;
            }
        }

        private static async Task<int> SetPropertyProgrammingMode(string address, ProgrammingMode mode, IEtsRuntimeNetwork etsNetwork = null, int previousValue = -1)
        {
            if (etsNetwork == null)
            {
                EtsServiceFactory.SetEtsProject();
                etsNetwork = EtsRuntimeNetworkFactory.Create();
            }

            int ia = address.StringToIa();

            // Save programming mode value
            if (previousValue == -1)
            {
                // A previousValue of -1 means unknown, so the current byte is read from the device
                // first.
                byte[] programmingMode = await PropertyReadProgrammingMode(ia, etsNetwork).ConfigureAwait(false);
                previousValue = programmingMode[0];
            }

            // No need to process write
            if (ByteToProgrammingMode(previousValue) == mode)
            {
                // The write is skipped when bit 0 of the previous byte already matches the
                // requested mode.
                return previousValue;
            }

            // The property path writes a plain 0x01 or 0x00 with no parity bit. For example,
            // requesting On when the previous byte is 0x00 writes 0x01 and returns 1.
            byte[] dataToSend = mode == ProgrammingMode.On
                ? new byte[] { 0x01 }
                : new byte[] { 0x00 };

            await PropertyWriteProgrammingMode(ia, etsNetwork, dataToSend).ConfigureAwait(false);

            return dataToSend[0];
        }

        private static async Task<int> SetMemoryProgrammingMode(string address, ProgrammingMode mode, IEtsRuntimeNetwork etsNetwork = null, int previousValue = -1)
        {
            if (etsNetwork == null)
            {
                EtsServiceFactory.SetEtsProject();
                etsNetwork = EtsRuntimeNetworkFactory.Create();
            }

            int ia = address.StringToIa();

            // Save programming mode value
            if (previousValue == -1)
            {
                // As on the property path, a previousValue of -1 forces a read of the current byte
                // first.
                byte[] programmingMode = await MemoryReadProgrammingMode(ia, etsNetwork).ConfigureAwait(false);
                previousValue = programmingMode[0];
            }

            // No need to process write
            if (ByteToProgrammingMode(previousValue) == mode)
            {
                return previousValue;
            }

            // Flips bit 0 and adds parity. For example, previous 0x00 with On requested writes and
            // returns 0x81, and previous 0x81 with Off requested writes 0x00.
            byte[] dataToSend = InverseMode(previousValue);

            await MemoryWriteProgrammingMode(ia, etsNetwork, dataToSend).ConfigureAwait(false);
            return dataToSend[0];
        }

        private static async Task<byte[]> MemoryReadProgrammingMode(int ia, IEtsRuntimeNetwork etsNetwork)
        {
            // Reads exactly one byte at 0x0060; callers use element 0 of the result.
            return await etsNetwork.ReadMemoryAsync(ia, 0x0060, 0x01).ConfigureAwait(false);
        }

        private static async Task MemoryWriteProgrammingMode(int ia, IEtsRuntimeNetwork etsNetwork, byte[] data)
        {
            await etsNetwork.WriteMemoryAsync(ia, 0x0060, data).ConfigureAwait(false);
        }

        private static async Task<byte[]> PropertyReadProgrammingMode(int ia, IEtsRuntimeNetwork etsNetwork)
        {
            byte objectIndex;
            // The object index is looked up again on every read or write, which costs one extra
            // request each time.
            objectIndex = await etsNetwork.ReadObjectIndex(ia, 0x0000, 0x00).ConfigureAwait(false);
            return await etsNetwork.ReadPropertyAsync(ia, objectIndex, 0x36, PropertyType.PDT_BITSET8, 0x0001, 0x0001).ConfigureAwait(false);
        }

        private static async Task PropertyWriteProgrammingMode(int ia, IEtsRuntimeNetwork etsNetwork, byte[] data)
        {
            byte objectIndex;
            objectIndex = await etsNetwork.ReadObjectIndex(ia, 0x0000, 0x00).ConfigureAwait(false);
            await etsNetwork.WritePropertyAsync(ia, objectIndex, 0x36, PropertyType.PDT_BITSET8, 0x0001, 0x0001, data).ConfigureAwait(false);
        }

        private static async Task<byte[]> PropertyReadSerialNumber(int ia, IEtsRuntimeNetwork etsNetwork)
        {
            byte objectIndex;
            objectIndex = await etsNetwork.ReadObjectIndex(ia, 0x0000, 0x00).ConfigureAwait(false);
            return await etsNetwork.ReadPropertyAsync(ia, objectIndex, 0x0B, PropertyType.PDT_GENERIC_06, 0x0001, 0x0001).ConfigureAwait(false);
        }

        /// <summary>
        /// Only 0x07B0 selects the property path. Every other mask, listed or not and including 0,
        /// returns true and uses the memory path.
        /// </summary>
        public static bool GetIsMemoryMappedMask(ushort mask)
        {
            switch (mask)
            {
                case 0x10:
                case 0x11:
                case 0x12:
                case 0x13:
                case 0x20:
                case 0x21:
                case 0x25:
                case 0x0700:
                case 0x0701:
                case 0x0705:
                    return true;
                case 0x07B0:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Null or empty input gives Off. Only the last element counts, and only an exact 0x01
        /// gives On, so 0x81 gives Off here although ByteToProgrammingMode would give On.
        /// </summary>
        public static ProgrammingMode ByteArrayToProgrammingMode(byte[] ba)
        {
            if (ba == null || ba.Length == 0)
            {
                return ProgrammingMode.Off;
            }

            if (ba[ba.Length - 1] != 0x01)
            {
                return ProgrammingMode.Off;
            }

            return ProgrammingMode.On;
        }

        /// <summary>
        /// Tests bit 0 only and ignores all higher bits.
        /// </summary>
        private static ProgrammingMode ByteToProgrammingMode(int data)
        {
            if ((data & 0x01) == 0)
            {
                return ProgrammingMode.Off;
            }
            else
            {
                return ProgrammingMode.On;
            }
        }

        /// <summary>
        /// Returns one byte with bit 0 flipped, bits 1–6 kept, and bit 7 set so that the total
        /// count of set bits is even. Bits above 7 are dropped by the byte cast.
        /// </summary>
        public static byte[] InverseMode(int mode)
        {
            // Modify last bit of mode
            // eg1 : 00000001(last bit as 1) -> 00000000 (last bit as 0)
            // eg2 : 00000000(last bit as 0) -> 00000001 (last bit as 1)

            // Compute the anti-switch of mode
            int antiMode = ((mode & 0x01) == 0x01) ? 0x00 : 0x01;
            // Set the last bit of mode to antiMode, keeping the other bits
            mode ^= ((-antiMode ^ mode) & 0x01);
            // At this point mode differs from the input only in bit 0; for example, 0x81 becomes
            // 0x80 and 0x00 becomes 0x01.
            byte[] modeToSendArray = { (byte)mode };

            // Compute parity bit
            BitArray bits = new BitArray(modeToSendArray);
            int bitValue = 0;
            // Counts the set bits 0–6; index 0 of the BitArray is the least significant bit of the
            // byte.
            for (int i = 0; i < 7; i++)
            {
                if (bits[i])
                {
                    bitValue++;
                }
            }
            // An odd count sets bit 7. For example, 0x01 has one such bit and becomes 0x81, 0x80
            // has none and becomes 0x00, and 0x03 has two and stays 0x03.
            bits[7] = bitValue % 2 == 1;
            bits.CopyTo(modeToSendArray, 0);

            return modeToSendArray;
        }
    }

    public enum ProgrammingMode
    {
        Off = 0,
        On = 1,
        Unknown = 2,
    }
}
