using JaldeMex.Omega.Common.Toolkit;

namespace JaldeMex.Omega.Common.Controls.Parameters
{
    /// <summary>
    /// One parameter of a device as the parameters view edits it: its id and its value.
    /// </summary>
    public class ProductParameters : NotifyPropertyChangedBase
    {
        private string value;

        public string Id { get; set; }

        public string Value
        {
            get => value;
            set { this.value = value; OnPropertyChanged(nameof(Value)); }
        }
    }
}
