/*
 * Binds a tree control to the children of a root node held in a dependency property, so the root
 * itself never appears as an item.
 */
using System.Windows;
using System.Windows.Controls;

namespace JaldeMex.Omega.Common.Controls.TreeView
{
    /// <summary>
    /// Shows the nodes under <see cref="RootItem"/> (the root itself is not shown).
    /// </summary>
    public partial class ProjectTreeView : UserControl
    {
        public static readonly DependencyProperty RootItemProperty = DependencyProperty.Register(
            "RootItem", typeof(ProjectTreeViewItem), typeof(ProjectTreeView),
            new PropertyMetadata(null, OnRootItemChanged));

        public ProjectTreeView()
        {
            InitializeComponent();
        }

        public ProjectTreeViewItem RootItem
        {
            get => (ProjectTreeViewItem)GetValue(RootItemProperty);
            set => SetValue(RootItemProperty, value);
        }

        private static void OnRootItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (ProjectTreeView)d;
            // A null RootItem clears the items source. Children is an ObservableCollection, so
            // nodes added under the root later show up without setting RootItem again.
            view.Tree.ItemsSource = (e.NewValue as ProjectTreeViewItem)?.Children;
        }
    }
}
