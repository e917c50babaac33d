using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.ProjectManagement;
using JaldeMex.Omega.UI.Design.Controls.Group_Address;
using JaldeMex.Omega.UI.Design.Controls.GroupAddressesEditor;
using JaldeMex.Omega.UI.Design.Resources;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Model;
using Comp = JaldeMex.Omega.Common.Controls;

namespace JaldeMex.Omega.UI.Design.OmegaProduct
{
    /// <summary>
    /// Wraps a core Link together with the channels that belong to it. Checking or unchecking the
    /// link pushes the same selection state to every member.
    /// </summary>
    public class LinkViewModel : SelectableItem
    {
        private readonly ObservableCollection<ChannelViewModel> members;
        
        public ObservableCollection<ChannelViewModel> Members
        {
            get { return members; }
        }

        private Link coreLink;

        public Link CoreLink
        {
            get { return coreLink; }
            set
            {
                coreLink = value;
                OnPropertyChanged("CoreLink");
            }
        }
        private bool hasSelectedChannel;
        /// <summary>
        /// Indique si le lien possède au moin un channel selectionné ou non.
        /// </summary>
        public bool HasSelectedChannel
        {
            get { return hasSelectedChannel; }
            set
            {
                if (hasSelectedChannel != value) { hasSelectedChannel = value; OnPropertyChanged("HasSelectedChannel"); }
            }
        }

        /// <summary>
        /// CanShow: In case of pending search by keyword, 
        /// the link at least one channel that has a keyword match
        /// </summary>
        private bool canShow;
        public bool CanShow
        {
            get { return canShow; }
            set
            {
                if (canShow != value)
                {
                    canShow = value;
                    OnPropertyChanged("CanShow");
                }
            }
        }

        private bool isCompatible;

        public bool IsCompatible
        {
            get { return isCompatible; }
            set
            {
                if (isCompatible != value)
                {
                    isCompatible = value;
                    OnPropertyChanged("IsCompatible");
                }
            }
        }
        /// <summary>
        /// method for FilterByCategory feature
        /// In case of pending filter search by Category, one of 
        /// the channels has the Device Category equal to the selected
        /// </summary>
        /// <param name="selectedFilters"></param> List of selected Filters
        /// <returns></returns> Retrun true if the link contains one channel or more of the category selected in CategoryFiltter part, and return false otherwise
        public bool FilterLink(IEnumerable<string> selectedFilters)
        {
            bool result = false;
            // All() returns true when Members is empty. A link with no members is therefore
            // treated as uncategorised and passes only when "other" is among the selected filters.
            if(Members.All(m => m.BusinessCat == null))
            {
                if (selectedFilters.Contains("other"))
                    result = true;
                else
                    result = false;
            }
            else
            {
                foreach (ChannelViewModel member in Members)
                {
                    // One matching channel is enough to pass. Once result is true, nothing in the
                    // loop sets it back to false.
                    if (selectedFilters.Contains(member.BusinessCat))
                    {
                        result = true;
                    }
                }
            }

            // CanShow is assigned on every call, so a link that fails the filter becomes hidden.
            // Its members' CanShow is left as it was.
            CanShow = result;
            
            if (result)
            {
                foreach (var member in Members)
                {
                    // Every member is made visible, including members whose category did not
                    // match.
                    member.CanShow = true;
                }
            }
            return result;            
        }

        public string MultifloorLinkNodeId
        {
            get { return multifloorId; }
            set
            {
                multifloorId = value;
                OnPropertyChanged("MultifloorLinkNodeId");
            }
        }

        public LinkViewModel()
        {
            members = new ObservableCollection<ChannelViewModel>();
            // The backing field is set directly, so no CanShow notification is raised while the
            // object is being built.
            canShow = true;
            // The handler is attached before the first property assignment. Without it, IsSelected
            // changes would not reach the members.
            this.PropertyChanged += LinkViewModel_PropertyChanged;
            // The field starts as an empty string rather than null until a name is computed or
            // set.
            MultifloorLinkNodeId = "";



            EditProjectGroupAddressesCommand = new DelegateCommand(EditProjectGroupAddressesExecute);
        }

        /// <summary>
        /// For multifloor links.
        /// The name is a single letter like "AA","AB","AC"..."BA","BB"... It mimics the naming scheme
        /// of Excel columns. It doesn't increase after each creation of Newlink, but after the next existing link
        /// has been found, ordered in ascending letter.
        /// </summary>
        private string multifloorId;


        /// <summary>
        /// When a link is checked/Unchecked, its members are automatically changed to the same value.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LinkViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Propagation only goes from the link to its channels. Changing a channel's selection
            // does not update the link here.
            if (e.PropertyName == "IsSelected")
            {
                foreach (ChannelViewModel member in this.Members)
                {
                    member.IsSelected = this.IsSelected;
                }
            }
        }

        /// <summary>
        /// Affect a letter name to a multifloor link when requested.
        /// </summary>
        /// <param name="building"></param>
        public void ComputeMultifloorLinkNodeName(Domain building)
        {
            // The name comes from the links already in the building, and it overwrites any name
            // set before.
            MultifloorLinkNodeId = LinkHelper.ComputeNextMultifloorLinkName(building);
        }




        /// <summary>
        /// Enforces a specific name for the multifloor link.
        /// </summary>
        /// <param name="name">The desired name</param>
        public void SetMultifloorLinkNodeName(string name)
        {
            MultifloorLinkNodeId = name;
        }


        /// <summary>
        /// Indicator of the link opacity in pulse mode (not yet the channels)
        /// </summary>
        private double opacity = 0.0;

        /// <summary>
        /// Sets the opacity of the link during a pulse.
        /// </summary>
        public double Opacity
        {
            get { return opacity; }
            set
            {
                if (opacity != value)
                {
                    opacity = value;
                    OnPropertyChanged("Opacity");
                }
            }
        }

        private ICommand manageGroupAddCommand;

        public ICommand ManageGroupAddCommand
        {
            get
            {
                // The command is created on first read and the same instance is returned
                // afterwards.
                return manageGroupAddCommand ?? (manageGroupAddCommand = new DelegateCommand(ManageGroupAddExecute));
            }
        }

        public ICommand EditProjectGroupAddressesCommand { get; }

        private void ManageGroupAddExecute()
        {
            var groupAddressManagementView = new GroupAddressManagementView(this);
            double screenHeight = System.Windows.Application.Current.MainWindow.ActualHeight;
            // The view is capped at five sixths of the main window height. For example, a 900 px
            // window allows at most 750 px.
            groupAddressManagementView.MaxHeight = screenHeight - (screenHeight / 6);

            Comp.ModalDialogWindow groupAddressManagementWindow = new Comp.ModalDialogWindow(
                System.Windows.Application.Current.MainWindow,
                groupAddressManagementView,
                true,
                Resources_Design.txtManageGroupAddressTitle,
                Comp.DialogButtons.Close);

            // ShowDialog blocks until the dialog closes, so the window is passed to
            // ProjectManagerService only after it has been closed.
            groupAddressManagementWindow.ShowDialog();
            ProjectManagerService.AddWindow(groupAddressManagementWindow, this);
        }

        private void EditProjectGroupAddressesExecute()
        {
            var editProjectGroupAddressesView = new GroupAddressesEditorView
            {
                MinHeight = 400,
            };
            double screenHeight = System.Windows.Application.Current.MainWindow.ActualHeight;
            editProjectGroupAddressesView.MaxHeight = screenHeight - (screenHeight / 6);
            // The width limits are fixed values and do not follow the main window size, unlike the
            // height.
            editProjectGroupAddressesView.MinWidth = 1000;
            editProjectGroupAddressesView.MaxWidth = 1600;

            var editProjectGroupAddressesWindow = new Comp.ModalDialogWindow(
                System.Windows.Application.Current.MainWindow,
                editProjectGroupAddressesView,
                true,
                Resources_Design.txtEditProjectGroupAddressesTitle,
                Comp.DialogButtons.Close);

            editProjectGroupAddressesWindow.ShowDialog();
            ProjectManagerService.AddWindow(editProjectGroupAddressesWindow, this);
        }

        public override void SaveCoordinates(Domain domain = null)
        {
            if (domain != null)
            {
                // The overload chosen depends on whether a domain was given. With no domain, the
                // map is saved without one.
                LinkDesigner.SetMap(this.coreLink, domain, this.X, this.Y);
            }
            else
            {
                LinkDesigner.SetMap(this.coreLink, this.X, this.Y);
            }
        }


        public bool HasConfiguredDevice()
        {
            bool result = false;
            foreach (ChannelViewModel channel in members)
            {
                if (channel.ParentDevice != null && channel.ParentDevice.Device != null)
                {
                    // The non-short-circuit | still evaluates IsConfigured for every channel.
                    // Channels without a parent device or device are skipped, and an empty link
                    // returns false.
                    result = result | BusDeviceDesigner.IsConfigured(channel.ParentDevice.Device);
                }
            }

            return result;

        }

    }
}
