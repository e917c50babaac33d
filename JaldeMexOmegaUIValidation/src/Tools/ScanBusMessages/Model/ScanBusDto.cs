/*
 * Wraps a list of bus messages; Messages stays null unless assigned.
 */
using System.Collections.Generic;

namespace JaldeMex.Omega.UI.Validation.Tools.ScanBusMessages.Model
{
    public class ScanBusDto
    {
        public List<BusMessage> Messages { get; set; }
    }
}
