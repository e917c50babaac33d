namespace JaldeMex.Omega.Common.Controls.TreeView
{
    /// <summary>
    /// What a node of the project tree stands for.
    /// </summary>
    public enum TreeViewItemType
    {
        Root,
        Area,
        Line,
        Room,
        Cabinet,
        Device
    }
}
