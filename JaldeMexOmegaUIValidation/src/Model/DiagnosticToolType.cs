namespace JaldeMex.Omega.UI.Validation.Model
{
    /// <summary>
    /// The diagnostic tools of the Validation screen; the Identification* values name the
    /// identification sub-tools.
    /// </summary>
    public enum DiagnosticToolType
    {
        None,
        ScanLine,
        Identification,
        IdentificationLine,
        IdentificationIndividual,
        IdentificationBus,
        BusMonitoring
    }
}
