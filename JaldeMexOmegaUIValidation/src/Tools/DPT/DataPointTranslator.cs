using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.Omega.UI.Validation.Tools.DPT
{
    /// <summary>
    /// Decodes a group value by the datapoint type of its group address (the connection code,
    /// "9.001" or "DPST-9-1"): the DataPoint listing the full id is used, else the one listing the
    /// main number.
    /// </summary>
    internal class DataPointTranslator
    {
        private static readonly Lazy<DataPointTranslator> instance = new Lazy<DataPointTranslator>(() => new DataPointTranslator());
        private readonly Dictionary<string, DataPoint> dataPoints = new Dictionary<string, DataPoint>();

        private DataPointTranslator()
        {
            var all = new DataPoint[] { new DataPointScaling(), new DataPoint8BitUnsigned(), new DataPoint2ByteUnsigned(), new DataPoint2ByteFloat(), new DataPoint4ByteUnsigned(), new DataPoint4ByteSigned(), new DataPoint4ByteFloat() };
            foreach (var dataPoint in all)
            {
                foreach (var id in dataPoint.Ids)
                {
                    dataPoints[id] = dataPoint;
                }
            }
        }

        public static DataPointTranslator Instance => instance.Value;

        /// <summary>
        /// The decoded value; null for an unknown or empty connection code, or data that does not
        /// fit the type.
        /// </summary>
        public object fromConnectionCode(string connectionCode, byte[] data)
        {
            string id = Normalize(connectionCode);
            if (id == null || data == null)
            {
                return null;
            }

            if (!dataPoints.TryGetValue(id, out var dataPoint) && !dataPoints.TryGetValue(id.Split('.')[0], out dataPoint))
            {
                return null;
            }

            try
            {
                return dataPoint.FromDataPoint(data);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// "DPST-9-1" and "9.1" become "9.001"; "DPT-9" becomes "9".
        /// </summary>
        private static string Normalize(string connectionCode)
        {
            if (string.IsNullOrWhiteSpace(connectionCode))
            {
                return null;
            }

            string[] parts = connectionCode.Trim().ToUpperInvariant().Replace("DPST-", string.Empty).Replace("DPT-", string.Empty).Replace("DPT", string.Empty)
                .Split('.', '-').Where(p => p.Length > 0).ToArray();
            if (parts.Length == 0 || !int.TryParse(parts[0], out int main))
            {
                return null;
            }

            return parts.Length > 1 && int.TryParse(parts[1], out int sub) ? $"{main}.{sub:000}" : main.ToString();
        }
    }
}
