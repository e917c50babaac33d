/*
 * Boolean form field built on the labelled Input base: IsChecked raises a change notification only
 * when the value actually flips, and a new instance starts unchecked, which equals the field
 * default, so construction raises nothing for it.
 */
namespace JaldeMex.Omega.Common.Controls
{
    public class CheckInput : Input
    {
        protected bool isChecked;

        public bool IsChecked
        {
            get
            {
                return this.isChecked;
            }
            set
            {
                if (this.isChecked != value)
                {
                    this.isChecked = value;
                    this.OnPropertyChanged("IsChecked");
                }
            }
        }

        public CheckInput(string labelValue, string description, bool isReadOnly)
            : base(labelValue, description, isReadOnly)
        {
            this.IsChecked = false;
        }
    }
}
