/*
 * Text form field that validates its Content through IDataErrorInfo against Min and Max: numeric
 * formats check the parsed value, and the STRING format checks the length. A binding with
 * data-error validation reads the indexer and shows the returned message; null means valid.
 */
using Welsaria.Omega.Core.Library.ParameterTypes;
using System.ComponentModel;

namespace JaldeMex.Omega.Common.Controls
{
    public class TextInput : Input, IDataErrorInfo
    {
        protected string content;
        private double min;
        private double max;

        public DataFormat Format { get; set; }

        public string Content
        {
            get
            {
                return this.content;
            }
            set
            {
                if (this.content != value)
                {
                    this.content = value;
                    this.OnPropertyChanged("Content");
                }
            }
        }

        public double Min
        {
            get => this.min;
            set
            {
                if (this.min != value)
                {
                    this.min = value;
                    this.OnPropertyChanged("Min");
                }
            }
        }

        public double Max
        {
            get => this.max;
            set
            {
                if (this.max != value)
                {
                    this.max = value;
                    this.OnPropertyChanged("Max");
                }
            }
        }

        /// <summary>
        /// There is no object-level error; all validation runs per property through the indexer.
        /// </summary>
        public string Error => null;

        public string this[string columnName]
        {
            get
            {
                if (columnName == "Content")
                {
                    if (Format != DataFormat.STRING)
                    {
                        // Bounds are inclusive and parsing uses the current culture: with Min 0
                        // and Max 10, "10" passes, while "12", "abc" and "" all return the range
                        // message filled with 0 and 10.
                        if (string.IsNullOrEmpty(Content) || !double.TryParse(Content, out var result) || result > Max || result < Min)
                        {
                            return string.Format(JaldeMex.Omega.Common.Controls.Resources.Resources_Controls.txtErrorRangeParam, Min, Max);
                        }
                    }
                    else if (content.Length < Min || content.Length > Max)
                    {
                        // For STRING the bounds apply to the length: with Min 2 and Max 5,
                        // "abcdef" (6 characters) fails. Min and Max both start at 0, so until
                        // they are set only empty text passes.
                        return string.Format(JaldeMex.Omega.Common.Controls.Resources.Resources_Controls.txtErrorStringRangeParam, Min, Max);
                    }
                }
                return null;
            }
        }

        public TextInput(string labelValue, string description, bool isReadOnly)
            : base(labelValue, description, isReadOnly)
        {
            this.Content = "";
        }
    }
}
