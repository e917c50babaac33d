using System.Collections.Generic;
using JaldeMex.Omega.Common.Toolkit;

namespace JaldeMex.Omega.Common.Controls.Parameters
{
    /// <summary>
    /// One parameter of a device as the parameters view edits it: its channel, id, name and value,
    /// and the values it offers when it is an enum (null otherwise).
    /// </summary>
    public class ProductParameters : NotifyPropertyChangedBase
    {
        private string value;

        public string ChannelId { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        public List<string> Values { get; set; }

        public string Value
        {
            get => value;
            set { this.value = value; OnPropertyChanged(nameof(Value)); }
        }
    }
}
