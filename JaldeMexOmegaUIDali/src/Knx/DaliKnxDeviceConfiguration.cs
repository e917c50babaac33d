using System.Collections.Generic;

namespace JaldeMex.Omega.UI.Dali.Knx
{
    /// <summary>
    /// The gateway's device table (property 203) decoded: one entry of 4 bytes per slot, holding
    /// type, subtype, association and index. Slots whose association byte is 255 hold no device;
    /// an index byte of 255 means the slot position is the short address.
    /// </summary>
    public class DaliKnxDeviceConfiguration
    {
        public class Entry
        {
            public byte Type { get; set; }

            public byte SubType { get; set; }

            public byte Association { get; set; }

            public byte ShortAddress { get; set; }
        }

        public List<Entry> Devices { get; } = new List<Entry>();

        public DaliKnxDeviceConfiguration(byte[] data)
        {
            for (int d = 0; d < data.Length / 4; d++)
            {
                var association = data[(d * 4) + 2];
                if (association == 255)
                    continue;

                var index = data[(d * 4) + 3];
                Devices.Add(new Entry
                {
                    Type = data[d * 4],
                    SubType = data[(d * 4) + 1],
                    Association = association,
                    ShortAddress = index != 255 ? index : (byte)d
                });
            }
        }
    }
}
