/*
 * Base model for a labelled form field: label text, description and read-only flag, each raising a
 * change notification through the inherited OnPropertyChanged only when the assigned value
 * differs. CheckInput, ComboInput and TextInput derive from it and add their own value property.
 */
using JaldeMex.Omega.Common.Toolkit;

namespace JaldeMex.Omega.Common.Controls
{
    public class Input : NotifyPropertyChangedBase
    {
        protected string label;
        protected string description;
        protected bool isReadOnly;

        public string Label
        {
            get
            {
                return this.label;
            }
            set
            {
                if (this.label != value)
                {
                    this.label = value;
                    this.OnPropertyChanged("Label");
                }
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                if (this.description != value)
                {
                    this.description = value;
                    this.OnPropertyChanged("Description");
                }
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return this.isReadOnly;
            }
            set
            {
                if (this.isReadOnly != value)
                {
                    this.isReadOnly = value;
                    this.OnPropertyChanged("IsReadOnly");
                }
            }
        }

        /// <summary>
        /// The constructor goes through the setters rather than the fields, so each non-default
        /// argument raises its notification; a null label or description, or false for read-only,
        /// equals the field default and raises nothing.
        /// </summary>
        public Input(string labelValue, string description, bool isReadOnly)
        {
            this.Label = labelValue;
            this.Description = description;
            this.IsReadOnly = isReadOnly;
        }
    }
}
