/*
 * Declares the abstract conversion contract for data point types, which turns string or byte data
 * into object values and object or string values back into bytes.
 */
using System;


namespace JaldeMex.Omega.UI.Validation.Tools.DPT
{
    internal abstract class DataPoint
    {
        /// <summary>
        /// The identifiers that a concrete data point type answers to.
        /// </summary>
        public abstract String[] Ids { get; }
        public abstract Object FromDataPoint(String data);
        public abstract Object FromDataPoint(Byte[] data);
        public abstract Byte[] ToDataPoint(String value);
        public abstract Byte[] ToDataPoint(Object value);
    }
}
