using System.Collections.Generic;
using JaldeMex.Omega.UI.Validation.Model;

namespace JaldeMex.Omega.UI.Validation.Event
{
    /// <summary>
    /// What a tool found (its BusDevice items), for the wizard step that is waiting for it.
    /// </summary>
    public class ToolResultEventMessage
    {
        public DiagnosticToolType Tool { get; set; }
        public List<object> Results { get; set; }
    }
}
