namespace Welsaria.Omega.Core.Configuration.Ets
{
    /// <summary>
    /// KNX property data types by their PDT codes.
    /// </summary>
    public enum PropertyType
    {
        PDT_GENERIC_06 = 0x16,
        PDT_BITSET8 = 0x33,
    }
}
