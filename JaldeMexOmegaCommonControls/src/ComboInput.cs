/*
 * Drop-down form field that keeps an observable list of ComboItem choices and the current
 * selection on top of the labelled Input base. SelectedItem notifies only when a different object
 * is assigned. Both constructors default to read-only. PossibleItems hands out the collection
 * itself, so callers add or remove choices on it directly.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace JaldeMex.Omega.Common.Controls
{
    public class ComboInput : Input
    {
        protected ComboItem selectedItem;
        protected ObservableCollection<ComboItem> possibleItems;

        public ComboItem SelectedItem
        {
            get
            {
                return this.selectedItem;
            }
            set
            {
                // The casts force a reference comparison, so assigning a different ComboItem with
                // the same Value and DisplayValue still counts as a change and notifies.
                if ((object)this.selectedItem != (object)value)
                {
                    this.selectedItem = value;
                    this.OnPropertyChanged("SelectedItem");
                }
            }
        }

        public ObservableCollection<ComboItem> PossibleItems => this.possibleItems;

        public ComboInput(string labelValue, string description, bool isReadOnly = true)
            : base(labelValue, description, isReadOnly)
        {
            this.possibleItems = new ObservableCollection<ComboItem>();
            this.selectedItem = null;
        }

        public ComboInput(string labelValue, IEnumerable<ComboItem> items, string description, bool isReadOnly = true)
            : base(labelValue, description, isReadOnly)
        {
            // The items are copied into a new collection and the first becomes the selection: two
            // items a and b give SelectedItem a, while an empty sequence leaves it null.
            this.possibleItems = new ObservableCollection<ComboItem>(items);
            if (this.possibleItems.Count > 0)
                this.SelectedItem = this.possibleItems[0];
            else
                this.SelectedItem = null;
        }
    }
}
