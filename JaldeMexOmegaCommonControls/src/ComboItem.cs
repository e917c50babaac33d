/*
 * Observable pair of a stored value and the text shown for it, used as a ComboInput choice; each
 * property raises its notification only when the new string differs from the current one.
 */
using JaldeMex.Omega.Common.Toolkit;

namespace JaldeMex.Omega.Common.Controls
{
    public class ComboItem : NotifyPropertyChangedBase
    {
        protected string displayValue;
        protected string value;

        public string DisplayValue
        {
            get => displayValue;
            set
            {
                if (displayValue != value)
                {
                    displayValue = value;
                    OnPropertyChanged("DisplayValue");
                }
            }
        }

        public string Value
        {
            get => value;
            set
            {
                // Inside this setter, value is the incoming argument, so the field has to be
                // reached as this.value; the getter has no such parameter and reads the field.
                if (this.value != value)
                {
                    this.value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        public ComboItem(string value, string displayValue)
        {
            Value = value;
            DisplayValue = displayValue;
        }
    }
}
