namespace JaldeMex.Omega.Common.Controls.Catalog.Filters
{
    /// <summary>
    /// Base of the on/off catalogue filters (the lists of them are empty for now).
    /// </summary>
    public abstract class CatalogCheckboxFilter<T> : CatalogFilter<T>
    {
    }
}
