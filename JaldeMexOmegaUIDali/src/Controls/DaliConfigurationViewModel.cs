/*
 * Builds and keeps in sync the list of DALI gateway view models for an installation. UpdateData
 * scans the installation's bus devices and keeps those whose catalog product id starts with a
 * fixed prefix. For each one it works out a bus address and builds a fresh gateway view model. It
 * then merges that list into DaliGateways by Id and refreshes every gateway. The constructor runs
 * this once and selects the first gateway, and Refresh reruns it.
 */
using JaldeMex.Omega.Common.Toolkit;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace JaldeMex.Omega.UI.Dali.Controls
{
    public class DaliConfigurationViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Mutated in place by UpdateData rather than replaced, so bound lists see adds and removes
        /// through collection change events on the same instance.
        /// </summary>
        private ObservableCollection<DaliGatewayViewModel> daliGateways;
        private DaliGatewayViewModel selectedDaliGateway;
        private Installation installation;

        public ObservableCollection<DaliGatewayViewModel> DaliGateways
        {
            get { return daliGateways; }
            set
            {
                if (daliGateways != value)
                {
                    daliGateways = value;
                    OnPropertyChanged("DaliGateways");
                }
            }
        }

        public DaliGatewayViewModel SelectedDaliGateway
        {
            get { return selectedDaliGateway; }
            set
            {
                if (selectedDaliGateway != value)
                {
                    selectedDaliGateway = value;
                    OnPropertyChanged("SelectedDaliGateway");
                }
            }
        }

        // Used for the moment in order to know if at least on DALI gateway is busy downloading something
        // because in this case it must not be possible to perform any drag and drop cross downloading.
        // The DALI gateway resource can be used by only one query the line inteface.
        public bool IsBusy
        {
            // Computed on every read and is false when there are no gateways; this class raises no
            // change notification for it.
            get { return DaliGateways.Any(g => g.IsBusy); }
        }

        public DaliConfigurationViewModel(Installation installation)
        {
            this.installation = installation;
            daliGateways = new ObservableCollection<DaliGatewayViewModel>();

            UpdateData();

            // Null when the installation has no matching gateways; later refreshes do not change
            // the selection.
            selectedDaliGateway = daliGateways.FirstOrDefault();
        }

        private void UpdateData()
        {
            var daliGatewaysNew = new ObservableCollection<DaliGatewayViewModel>();
            foreach (AbstractDevice device in installation.GetDevices(DeviceType.BusDevice))
            {
                if (device is BusDevice busDevice && busDevice.CatalogProduct.ProductId.StartsWith("MTN6725"))
                {
                    string address;
                    SModeDevice sModeDevice = busDevice.PhysicalDevice as SModeDevice;
                    if (sModeDevice != null)
                    {
                        // For an S-mode device, if the line's address text were "1.1" and Ia were
                        // 5, the address would be "1.1.5".
                        address = $"{Welsaria.Omega.Core.Design.LineDesigner.AddressToString(sModeDevice.Line.Address)}.{sModeDevice.Ia}";
                    }
                    else
                    {
                        ModbusDevice gateway = busDevice.PhysicalDevice as ModbusDevice;
                        if (gateway != null && gateway.Address.HasValue)
                        {
                            address = gateway.Address.ToString();
                        }
                        else
                        {
                            // Throwing here aborts UpdateData before any merging, so DaliGateways
                            // keeps its previous content; from the constructor it stops the view
                            // model from being built.
                            throw new DaliException("Unable to determine DALI gateway address!");
                        }
                    }

                    var g2 = new DaliGatewayViewModel(this, busDevice, address);
                    g2.Id = busDevice.Id;
                    g2.IsConfigured = Welsaria.Omega.Core.Design.BusDeviceDesigner.IsConfigured(busDevice);
                    g2.BusDevice = busDevice;
                    g2.DeviceModel = busDevice.CatalogProduct;
                    g2.Model = busDevice.CatalogProduct.Model;
                    g2.Name = busDevice.Name;
                    // An icon is loaded only if the new view model has none; the first catalog
                    // reference's image is preferred, otherwise the product's medium icon is used.
                    if (g2.Icon == null)
                    {
                        if (g2.DeviceModel.References.Any() && g2.DeviceModel.References.FirstOrDefault()?.Image != null)
                        {
                            g2.Icon = ProductImageHelper.LoadImage(g2.DeviceModel.References.First());
                        }
                        else
                        {
                            g2.Icon = ProductImageHelper.LoadImage(g2.DeviceModel.Icon.ImageMedium);
                        }
                    }

                    // Build Parent Name
                    Domain domain = busDevice.Domain;
                    // Example: a device in area "Floor 1" under "Building A" gets "Building A
                    // Floor 1". A line with a grandparent gets the grandparent's name plus the
                    // line name. Rooms and plants get their own name. Other domain types, and
                    // lines without a grandparent, leave ParentName unset here.
                    if (domain.DomainType == DomainType.Area)
                    {
                        g2.ParentName = domain.Parent.Name + " " + domain.Name;
                    }
                    else if (domain.DomainType == DomainType.Line && domain.Parent.Parent != null)
                    {
                        g2.ParentName = domain.Parent.Parent.Name + " " + domain.Name;
                    }
                    else if (domain.DomainType == DomainType.Room)
                    {
                        g2.ParentName = domain.Name;
                    }
                    else if (domain.DomainType == DomainType.Plant)
                    {
                        g2.ParentName = domain.Name;
                    }
                    daliGatewaysNew.Add(g2);
                }
            }

            // Matching is by Id only: the existing instance is kept and receives the configured
            // state, name and parent name, so bindings and the current selection still point at
            // the same object, and the freshly built duplicate is dropped.
            foreach (DaliGatewayViewModel existingGateway in DaliGateways.Where(g2 => daliGatewaysNew.Any(g1 => g1.Id == g2.Id)).ToList())
            {
                var newGateway = daliGatewaysNew.FirstOrDefault(g => g.Id == existingGateway.Id);
                existingGateway.IsConfigured = newGateway.IsConfigured;
                existingGateway.Name = newGateway.Name;
                existingGateway.ParentName = newGateway.ParentName;
                existingGateway.Refresh();
            }

            // Add new gateways
            foreach (DaliGatewayViewModel gatewayToAdd in daliGatewaysNew.Where(g2 => !DaliGateways.Any(g1 => g1.Id == g2.Id)).ToList())
            {
                DaliGateways.Add(gatewayToAdd);
            }

            // Remove old gateways
            foreach (DaliGatewayViewModel gatewayToRemove in DaliGateways.Where(g2 => !daliGatewaysNew.Any(g1 => g1.Id == g2.Id)).ToList())
            {
                DaliGateways.Remove(gatewayToRemove);
            }

            // Refresh all gateways for update naming and devices existence
            foreach (DaliGatewayViewModel gateway in this.DaliGateways)
            {
                gateway.Refresh();
            }
        }

        public void Refresh()
        {
            this.UpdateData();
        }
    }
}
