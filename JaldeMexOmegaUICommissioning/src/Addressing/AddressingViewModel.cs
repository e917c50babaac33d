/*
 * An empty view model deriving from NotifyPropertyChangedBase, with no state of its own.
 */
using JaldeMex.Omega.Common.Toolkit;

namespace JaldeMex.Omega.UI.Commissioning.Addressing
{
    public class AddressingViewModel : NotifyPropertyChangedBase
    {
        public AddressingViewModel()
        {
        }
    }
}
