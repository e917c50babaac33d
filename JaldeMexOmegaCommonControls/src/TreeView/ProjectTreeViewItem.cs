using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Common.Toolkit.Extension;

namespace JaldeMex.Omega.Common.Controls.TreeView
{
    /// <summary>
    /// A node of the project tree (area, line, room, cabinet or device). A node built with the
    /// parameterless constructor and no parent is a root.
    /// </summary>
    public class ProjectTreeViewItem : NotifyPropertyChangedBase
    {
        private string name;
        private string domain;
        private string address;
        private ImageSource image;
        private string label;
        private string model;
        private TreeViewItemType type = TreeViewItemType.Root;
        private bool isExpanded = true;

        public ProjectTreeViewItem()
        {
        }

        /// <summary>
        /// Makes a node and adds it under <paramref name="parent"/> (through the dispatcher when
        /// <paramref name="onUi"/> is set).
        /// </summary>
        public ProjectTreeViewItem(ProjectTreeViewItem parent, TreeViewItemType type, string name, bool onUi = false)
        {
            this.type = type;
            this.name = name;
            parent.AddChild(this, onUi);
        }

        public ProjectTreeViewItem Parent { get; private set; }

        public bool IsRoot => Parent == null;

        public ObservableCollection<ProjectTreeViewItem> Children { get; } = new ObservableCollection<ProjectTreeViewItem>();

        public string Name { get => name; set { name = value; OnPropertyChanged(nameof(Name)); } }

        /// <summary>
        /// Name of the domain the device sits in.
        /// </summary>
        public string Domain { get => domain; set { domain = value; OnPropertyChanged(nameof(Domain)); } }

        public string Address { get => address; set { address = value; OnPropertyChanged(nameof(Address)); } }

        public ImageSource Image { get => image; set { image = value; OnPropertyChanged(nameof(Image)); } }

        public string Label { get => label; set { label = value; OnPropertyChanged(nameof(Label)); } }

        public string Model { get => model; set { model = value; OnPropertyChanged(nameof(Model)); } }

        public TreeViewItemType Type { get => type; set { type = value; OnPropertyChanged(nameof(Type)); } }

        public bool IsExpanded { get => isExpanded; set { isExpanded = value; OnPropertyChanged(nameof(IsExpanded)); } }

        public void AddChild(ProjectTreeViewItem child, bool onUi = false)
        {
            child.Parent = this;
            if (onUi)
            {
                Children.AddOnUi(child);
            }
            else
            {
                Children.Add(child);
            }
        }

        /// <summary>
        /// The first device node below this one with the given name, domain, model and address;
        /// null when there is none.
        /// </summary>
        public ProjectTreeViewItem FindDeviceItem(string name, string domain, string model, string address)
        {
            foreach (var child in Children.ToList())
            {
                if (child.Type == TreeViewItemType.Device && child.Name == name && child.Domain == domain
                    && child.Model == model && child.Address == address)
                {
                    return child;
                }
                var found = child.FindDeviceItem(name, domain, model, address);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
