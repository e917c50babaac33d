using System.Collections.Generic;
using System.Collections.ObjectModel;
using JaldeMex.Omega.Common.Toolkit;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.Common.Controls.Catalog.Filters
{
    /// <summary>
    /// A filter over a catalogue of <typeparamref name="T"/>. It raises PropertyChanged when the
    /// user changes its setting, and the owner then filters the whole catalogue again by
    /// chaining <see cref="FilterCatalog"/> over all its filters.
    /// </summary>
    public abstract class CatalogFilter<T> : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Prepares the filter's choices from the catalogue and the installation.
        /// </summary>
        public abstract void InitFilter(IEnumerable<T> catalog, Installation installation);

        /// <summary>
        /// Narrows <paramref name="catalog"/> by the current setting; a filter that narrows adds
        /// itself to <paramref name="activatedFiltersList"/>.
        /// </summary>
        public abstract IEnumerable<T> FilterCatalog(IEnumerable<T> catalog, ObservableCollection<FilterActivated<T>> activatedFiltersList);

        /// <summary>
        /// Puts the setting back to the one that lets everything through.
        /// </summary>
        public abstract void ResetFilter();
    }
}
