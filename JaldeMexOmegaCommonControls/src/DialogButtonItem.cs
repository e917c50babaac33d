/*
 * Plain description of one dialog button: caption, description, returned result and IsCancel flag.
 */
namespace JaldeMex.Omega.Common.Controls
{
    public class DialogButtonItem
    {
        public string Caption { get; set; }
        public string Description { get; set; }
        public DialogButtonResult Result { get; set; }
        public bool IsCancel { get; set; }
    }
}
