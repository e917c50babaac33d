/*
 * Holds the controller's Modbus serial settings as bindable properties that notify only on change.
 * The defaults are auto-configuration on, 19200 bit/s, even parity and the duplex enum's default
 * value. Static helpers list the offered bitrates and every parity value.
 */
using JaldeMex.Omega.Common.Toolkit;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.Omega.Services.Controllers
{
    public class ModbusConfiguration : NotifyPropertyChangedBase
    {
        /// <summary>
        /// The offered rates run in ascending order from 1200 to 500000. The Bitrate setter does
        /// not check against this list, so it accepts any integer.
        /// </summary>
        private static readonly int[] bitrates = 
        {
            1200,
            2400,
            4800,
            9600,
            19200,
            38400,
            57600,
            115200,
            230400,
            460800,
            500000
        };

        private bool autoConfigure = true;
        private int bitrate = 19200;
        private ModbusParity parity = ModbusParity.Even;
        private ModbusDuplex duplexMode;

        public bool AutoConfigure
        {
            get { return autoConfigure; }
            set { if (autoConfigure != value) { autoConfigure = value; OnPropertyChanged("AutoConfigure"); } }
        }

        public int Bitrate
        {
            get { return bitrate; }
            set { if (bitrate != value) { bitrate = value; OnPropertyChanged("Bitrate"); } }
        }

        public ModbusParity Parity
        {
            get { return parity; }
            set { if (parity != value) { parity = value; OnPropertyChanged("Parity"); } }
        }

        public ModbusDuplex DuplexMode
        {
            get { return duplexMode; }
            set { if (duplexMode != value) { duplexMode = value; OnPropertyChanged("DuplexMode"); } }
        }

        public static IEnumerable<int> GetAllBitrates()
        {
            // Returns the shared array itself rather than a copy.
            return bitrates;
        }

        public static IEnumerable<ModbusParity> GetAllParities()
        {
            return System.Enum.GetValues(typeof(ModbusParity)).Cast<ModbusParity>();
        }
    }
}
