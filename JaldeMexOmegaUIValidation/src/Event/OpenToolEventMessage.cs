using JaldeMex.Omega.UI.Validation.Model;

namespace JaldeMex.Omega.UI.Validation.Event
{
    /// <summary>
    /// Asks the Validation screen to show a tool (the wizard sends it; None closes the tool).
    /// </summary>
    public class OpenToolEventMessage
    {
        public DiagnosticToolType Tool { get; set; }
    }
}
