/*
 * WPF user control that holds a search box and the catalog filters for the commissioning device
 * list. Its dependency properties let a parent bind visibility flags, combo and checkbox filter
 * lists, the list of active filters, and commands that reset one filter or all of them. When the
 * search box raises its search event, the handler copies RightColumnCommissioned and the keyword
 * into the CommissioningViewModel found in DataContext. It sets the column flag first, so the view
 * model knows which column the keyword applies to when the search string arrives.
 */
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Controls.Catalog;
using JaldeMex.Omega.Common.Controls.Catalog.Filters;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace JaldeMex.Omega.UI.Commissioning.Filters
{
    /// <summary>
    /// Logique d'interaction pour CommissioningFiltersControl.xaml
    /// </summary>
    public partial class CommissioningFiltersControl : UserControl
    {
        /// <summary>
        /// Defaults to true, so the search box is shown unless a parent binds or sets false.
        /// </summary>
        public static readonly DependencyProperty IsCommissioningSearchBoxVisibleProperty = DependencyProperty.Register(
            "IsCommissioningSearchBoxVisible", typeof(bool), typeof(CommissioningFiltersControl),
            new PropertyMetadata(true));

        public static readonly DependencyProperty AreCommissioningFiltersVisibleProperty = DependencyProperty.Register(
            "AreCommissioningFiltersVisible", typeof(bool), typeof(CommissioningFiltersControl),
            new PropertyMetadata(true));

        /// <summary>
        /// Not used for display here; its value is copied to the view model on every search.
        /// </summary>
        public static readonly DependencyProperty RightColumnCommissionedProperty = DependencyProperty.Register(
            "RightColumnCommissioned", typeof(bool), typeof(CommissioningFiltersControl), new PropertyMetadata(true));

        /// <summary>
        /// The default list in the metadata is a single instance shared by every control that does
        /// not set its own value, so changes to it affect all such controls.
        /// </summary>
        public static readonly DependencyProperty CommissioningComboFiltersProperty =
            DependencyProperty.Register("CommissioningComboFilters",
                typeof(List<CatalogComboFilter<DeviceViewModel>>), typeof(CommissioningFiltersControl),
                new PropertyMetadata(new List<CatalogComboFilter<DeviceViewModel>>()));


        /// <summary>
        /// Same sharing as the combo list: without an assigned value, every control reads one
        /// common default list.
        /// </summary>
        public static readonly DependencyProperty CommissioningCheckboxFiltersProperty =
            DependencyProperty.Register("CommissioningCheckboxFilters",
                typeof(List<CatalogCheckboxFilter<DeviceViewModel>>), typeof(CommissioningFiltersControl),
                new PropertyMetadata(new List<CatalogCheckboxFilter<DeviceViewModel>>()));

        /// <summary>
        /// An ObservableCollection, so bound views update as filters are added or removed; the
        /// default instance is shared across controls.
        /// </summary>
        public static readonly DependencyProperty CommissioningActivatedFiltersProperty =
            DependencyProperty.Register("CommissioningActivatedFilters",
                typeof(ObservableCollection<FilterActivated<DeviceViewModel>>), typeof(CommissioningFiltersControl),
                new PropertyMetadata(new ObservableCollection<FilterActivated<DeviceViewModel>>()));


        /// <summary>
        /// Without a binding, both reset commands default to parameterless DelegateCommand
        /// instances created once for this property.
        /// </summary>
        public static readonly DependencyProperty ResetFilterCommandProperty = DependencyProperty.Register(
            "ResetFilterCommand", typeof(ICommand), typeof(CommissioningFiltersControl),
            new PropertyMetadata(new JaldeMex.Omega.Common.Toolkit.DelegateCommand()));

        public static readonly DependencyProperty ResetFiltersCommandProperty = DependencyProperty.Register(
            "ResetFiltersCommand", typeof(ICommand), typeof(CommissioningFiltersControl),
            new PropertyMetadata(new JaldeMex.Omega.Common.Toolkit.DelegateCommand()));

        public CommissioningFiltersControl()
        {
            InitializeComponent();

            // The subscription is made after InitializeComponent because SearchBox is created by
            // the XAML load.
            SearchBox.OnSearch += OnSearch;
        }

        public bool IsCommissioningSearchBoxVisible
        {
            get => (bool)GetValue(IsCommissioningSearchBoxVisibleProperty);
            set => SetValue(IsCommissioningSearchBoxVisibleProperty, value);
        }

        public bool AreCommissioningFiltersVisible
        {
            get => (bool)GetValue(AreCommissioningFiltersVisibleProperty);
            set => SetValue(AreCommissioningFiltersVisibleProperty, value);
        }

        public bool RightColumnCommissioned
        {
            get => (bool)GetValue(RightColumnCommissionedProperty);
            set => SetValue(RightColumnCommissionedProperty, value);
        }

        public List<CatalogComboFilter<DeviceViewModel>> CommissioningComboFilters
        {
            get => (List<CatalogComboFilter<DeviceViewModel>>)GetValue(CommissioningComboFiltersProperty);
            set => SetValue(CommissioningComboFiltersProperty, value);
        }

        public List<CatalogCheckboxFilter<DeviceViewModel>> CommissioningCheckboxFilters
        {
            get => (List<CatalogCheckboxFilter<DeviceViewModel>>)GetValue(CommissioningCheckboxFiltersProperty);
            set => SetValue(CommissioningCheckboxFiltersProperty, value);
        }

        public ObservableCollection<FilterActivated<DeviceViewModel>> CommissioningActivatedFilters
        {
            get => (ObservableCollection<FilterActivated<DeviceViewModel>>)GetValue(CommissioningActivatedFiltersProperty);
            set => SetValue(CommissioningActivatedFiltersProperty, value);
        }
        public ICommand ResetFilterCommand
        {
            get => (ICommand)GetValue(ResetFilterCommandProperty);
            set => SetValue(ResetFilterCommandProperty, value);
        }

        public ICommand ResetFiltersCommand
        {
            get => (ICommand)GetValue(ResetFiltersCommandProperty);
            set => SetValue(ResetFiltersCommandProperty, value);
        }


        /// <summary>
        /// Assumes the event args are SearchEventArgs; any other RoutedEventArgs would make the
        /// cast throw.
        /// </summary>
        private void OnSearch(object sender, RoutedEventArgs e)
        {
            var keyword = ((SearchEventArgs)e).Keyword;
            // A null keyword, or a DataContext that is not a CommissioningViewModel, leaves the
            // view model untouched.
            if (this.DataContext is CommissioningViewModel vm && keyword != null)
            {
                // The column flag is set before SearchString, so it is already in place when the
                // keyword is assigned.
                vm.rightColumn = RightColumnCommissioned;
                vm.SearchString = keyword;
            }
        }
    }
}
