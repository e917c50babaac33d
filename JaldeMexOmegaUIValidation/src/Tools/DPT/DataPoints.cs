using System;
using System.Globalization;

namespace JaldeMex.Omega.UI.Validation.Tools.DPT
{
    /// <summary>
    /// Base of the numeric datapoint types: text forms go through the invariant culture and hex
    /// bytes.
    /// </summary>
    internal abstract class NumericDataPoint : DataPoint
    {
        protected abstract int Size { get; }

        public override Object FromDataPoint(String data)
        {
            // Spaces are removed so that "0C 1A" and "0C1A" both parse. FromHexString throws on an
            // odd length or on non-hex characters.
            return FromDataPoint(Convert.FromHexString(data.Replace(" ", string.Empty)));
        }

        public override Byte[] ToDataPoint(String value)
        {
            // Invariant culture, so "21.5" is read with a dot whatever the system culture is.
            return ToDataPoint(double.Parse(value, CultureInfo.InvariantCulture));
        }

        protected byte[] Check(byte[] data)
        {
            // Rejects null and every length other than Size, so the subclasses can index the bytes
            // directly.
            if (data == null || data.Length != Size)
            {
                throw new ArgumentException($"A value of this type is {Size} byte(s)");
            }
            return data;
        }
    }

    /// <summary>
    /// DPT 5.001: 0-255 scaled to 0-100 %.
    /// </summary>
    internal class DataPointScaling : NumericDataPoint
    {
        public override String[] Ids => new[] { "5.001" };
        protected override int Size => 1;

        public override Object FromDataPoint(Byte[] data)
        {
            // Example: 128 gives 128 × 100 / 255 = 50.196, which rounds to 50.2.
            return Math.Round(Check(data)[0] * 100.0 / 255, 1);
        }

        public override Byte[] ToDataPoint(Object value)
        {
            // Example: 50 % gives 127.5. Math.Round rounds half to even, which gives 128.
            return new[] { (byte)Math.Round(Convert.ToDouble(value, CultureInfo.InvariantCulture) * 255 / 100) };
        }
    }

    /// <summary>
    /// DPT 5 (other than 5.001): an unsigned byte.
    /// </summary>
    internal class DataPoint8BitUnsigned : NumericDataPoint
    {
        public override String[] Ids => new[] { "5" };
        protected override int Size => 1;

        public override Object FromDataPoint(Byte[] data)
        {
            return Check(data)[0];
        }

        public override Byte[] ToDataPoint(Object value)
        {
            // Convert.ToByte throws OverflowException outside 0-255.
            return new[] { Convert.ToByte(value, CultureInfo.InvariantCulture) };
        }
    }

    /// <summary>
    /// DPT 7: an unsigned 16-bit value, most significant byte first.
    /// </summary>
    internal class DataPoint2ByteUnsigned : NumericDataPoint
    {
        public override String[] Ids => new[] { "7" };
        protected override int Size => 2;

        public override Object FromDataPoint(Byte[] data)
        {
            Check(data);
            // Example: 0x01 0x2C gives 300.
            return (ushort)((data[0] << 8) | data[1]);
        }

        public override Byte[] ToDataPoint(Object value)
        {
            ushort number = Convert.ToUInt16(value, CultureInfo.InvariantCulture);
            return new[] { (byte)(number >> 8), (byte)number };
        }
    }

    /// <summary>
    /// DPT 9 (temperature, lux, ...): the KNX 16-bit float, 0.01 × mantissa × 2^exponent with the
    /// sign in bit 15, the exponent in bits 11-14 and the mantissa's low 11 bits below.
    /// </summary>
    internal class DataPoint2ByteFloat : NumericDataPoint
    {
        public override String[] Ids => new[] { "9" };
        protected override int Size => 2;

        public override Object FromDataPoint(Byte[] data)
        {
            Check(data);
            int raw = (data[0] << 8) | data[1];
            int exponent = (raw >> 11) & 0x0F;
            int mantissa = raw & 0x07FF;
            // With the sign bit set, the 11 low bits are read as two's complement. Subtracting
            // 2048 gives the negative mantissa.
            if ((raw & 0x8000) != 0)
            {
                mantissa -= 2048;
            }
            // Example: 0x0C 0x1A gives raw 3098, exponent 1 and mantissa 1050, so 0.01 × 1050 × 2
            // = 21.00.
            return Math.Round(0.01 * mantissa * (1 << exponent), 2);
        }

        public override Byte[] ToDataPoint(Object value)
        {
            double scaled = Convert.ToDouble(value, CultureInfo.InvariantCulture) * 100;
            int exponent = 0;
            // Halves the value until the mantissa fits the signed range -2048 to 2047, with the
            // exponent capped at 15. Example: 21.0 gives 2100, which becomes 1050 with exponent 1.
            while ((scaled < -2048 || scaled > 2047) && exponent < 15)
            {
                scaled /= 2;
                exponent++;
            }
            int mantissa = (int)Math.Round(scaled);
            // The mask keeps the mantissa's two's-complement low bits, and the sign goes into bit
            // 15. Example: -1.00 gives mantissa -100 and bytes 0x87 0x9C.
            int raw = (mantissa < 0 ? 0x8000 : 0) | (exponent << 11) | (mantissa & 0x07FF);
            return new[] { (byte)(raw >> 8), (byte)raw };
        }
    }

    /// <summary>
    /// DPT 12: an unsigned 32-bit counter, most significant byte first.
    /// </summary>
    internal class DataPoint4ByteUnsigned : NumericDataPoint
    {
        public override String[] Ids => new[] { "12" };
        protected override int Size => 4;

        public override Object FromDataPoint(Byte[] data)
        {
            Check(data);
            // The int shift can turn negative for a leading byte of 0x80 or more. The unchecked
            // cast to uint keeps the same bits.
            return (uint)((data[0] << 24) | (data[1] << 16) | (data[2] << 8) | data[3]);
        }

        public override Byte[] ToDataPoint(Object value)
        {
            uint number = Convert.ToUInt32(value, CultureInfo.InvariantCulture);
            return new[] { (byte)(number >> 24), (byte)(number >> 16), (byte)(number >> 8), (byte)number };
        }
    }

    /// <summary>
    /// DPT 13 (active energy, ...): a signed 32-bit value, most significant byte first.
    /// </summary>
    internal class DataPoint4ByteSigned : NumericDataPoint
    {
        public override String[] Ids => new[] { "13" };
        protected override int Size => 4;

        public override Object FromDataPoint(Byte[] data)
        {
            Check(data);
            // A leading byte of 0x80 or more sets bit 31, so the result is negative.
            return (data[0] << 24) | (data[1] << 16) | (data[2] << 8) | data[3];
        }

        public override Byte[] ToDataPoint(Object value)
        {
            int number = Convert.ToInt32(value, CultureInfo.InvariantCulture);
            return new[] { (byte)(number >> 24), (byte)(number >> 16), (byte)(number >> 8), (byte)number };
        }
    }

    /// <summary>
    /// DPT 14 (power, current, ...): an IEEE 754 single, most significant byte first.
    /// </summary>
    internal class DataPoint4ByteFloat : NumericDataPoint
    {
        public override String[] Ids => new[] { "14" };
        protected override int Size => 4;

        public override Object FromDataPoint(Byte[] data)
        {
            Check(data);
            // The bits are reinterpreted, not converted. 0x41 0xA8 0x00 0x00 gives 21.0.
            return BitConverter.Int32BitsToSingle((data[0] << 24) | (data[1] << 16) | (data[2] << 8) | data[3]);
        }

        public override Byte[] ToDataPoint(Object value)
        {
            int bits = BitConverter.SingleToInt32Bits(Convert.ToSingle(value, CultureInfo.InvariantCulture));
            // Each byte cast keeps only the low 8 bits, so the sign extension of the right shift
            // does not affect the result.
            return new[] { (byte)(bits >> 24), (byte)(bits >> 16), (byte)(bits >> 8), (byte)bits };
        }
    }
}
