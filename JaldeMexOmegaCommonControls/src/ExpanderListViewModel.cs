/*
 * Holds only a settable SelectedExpander reference of any type.
 */
namespace JaldeMex.Omega.Common.Controls
{
    public class ExpanderListViewModel 
    {
        public object SelectedExpander { get; set; }
        public ExpanderListViewModel() 
        {
        }
    }
}
