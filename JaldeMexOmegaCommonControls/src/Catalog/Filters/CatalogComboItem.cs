namespace JaldeMex.Omega.Common.Controls.Catalog.Filters
{
    /// <summary>
    /// One choice of a combo filter: the value it filters on and the text shown.
    /// </summary>
    public class CatalogComboItem
    {
        public CatalogComboItem()
        {
        }

        public CatalogComboItem(string tag, string label)
        {
            Tag = tag;
            Label = label;
        }

        public string Tag { get; set; }

        public string Label { get; set; }

        public override string ToString() => Label;
    }
}
