namespace JaldeMex.Omega.Common.Controls.Catalog.Filters
{
    /// <summary>
    /// A filter that took part in the last filtering, shown as a chip the user can remove.
    /// </summary>
    public class FilterActivated<T>
    {
        public CatalogFilter<T> Filter { get; set; }

        public string Label { get; set; }
    }
}
