namespace JaldeMex.Omega.UI.Validation.Model
{
    /// <summary>
    /// The tool the Validation screen showed last, saved with the project it was shown for.
    /// </summary>
    public class ValidationDto
    {
        public string ProjectName { get; set; }
        public DiagnosticToolType Tool { get; set; }
    }
}
