namespace JaldeMex.Omega.Common.Controls.Toaster
{
    /// <summary>
    /// How serious a toast is; it picks the toast's colour.
    /// </summary>
    public enum Criticity
    {
        Info,
        Informative = Info,
        Warning,
        WARNING = Warning,
        Error,
        Critical
    }
}
