/*
 * Presents one DALI light group of a gateway to a WPF view. It holds the group's bound power
 * device, the device view models connected to it, and the group's pending and blinking state. Four
 * commands send on/off and blink start/stop requests through DaliKnxHelper for the gateway's
 * address. Each first marks the group and its devices as pending, then updates them when the
 * progress callback reports Done; on a DaliException it resets them and shows an error dialog. A
 * blink started here is ended locally by a one-minute timer unless StopBlinking runs first.
 */
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.UI.Dali.Knx;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using JaldeMex.Omega.UI.Dali.Resources;

namespace JaldeMex.Omega.UI.Dali.Controls
{
    /// <summary>
    /// Property change notices go through the base class's OnPropertyChanged; derived properties
    /// such as State, Name and GroupVisibility are raised by hand from the setters or events that
    /// feed them.
    /// </summary>
    public class DaliGroupViewModel : NotifyPropertyChangedBase
    {
        private ICommand turnOnCommand;
        private ICommand turnOffCommand;
        private ICommand startBlinkingCommand;
        private ICommand stopBlinkingCommand;


        /// <summary>
        /// Created once in the constructor and never replaced, so the CollectionChanged handler
        /// attached there stays attached for the life of the view model.
        /// </summary>
        private readonly ObservableCollection<DaliDeviceViewModel> devicesConnected;
        /// <summary>
        /// Its Address selects the DaliKnxHelper instance for every request, and its
        /// DevicesToConnect and DaliGatewayDeviceGroups lists are walked when a blink starts.
        /// </summary>
        private readonly DaliGatewayViewModel gateway;
        /// <summary>
        /// Non-null only between StartBlinking and StopBlinking; read and written only under
        /// blinkingTimerLocker.
        /// </summary>
        private Timer blinkingTimer;
        /// <summary>
        /// Passed unchanged as the first argument of every group request to the helper.
        /// </summary>
        private byte objectIndex;
        private PowerDevice powerDevice;
        private DaliDeviceBlinkingState blinkingState;
        private DaliDevicePendingState pendingState;






        public ICommand TurnOnCommand
        {
            // Each command is built on first access and cached, so a view always binds the same
            // instance.
            get { return turnOnCommand ?? (turnOnCommand = new DelegateCommand(TurnOnCommandExecuted, TurnOnCommandCanExecute)); }
        }

        public ICommand TurnOffCommand
        {
            get { return turnOffCommand ?? (turnOffCommand = new DelegateCommand(TurnOffCommandExecuted, TurnOffCommandCanExecute)); }
        }

        public ICommand StartBlinkingCommand
        {
            get { return startBlinkingCommand ?? (startBlinkingCommand = new DelegateCommand(StartBlinkingCommandExecuted, StartBlinkingCommandCanExecute)); }
        }

        public ICommand StopBlinkingCommand
        {
            get { return stopBlinkingCommand ?? (stopBlinkingCommand = new DelegateCommand(StopBlinkingCommandExecuted, StopBlinkingCommandCanExecute)); }
        }





        /// <summary>
        /// Also raises State because State is derived from this and PendingState; setting the same
        /// value raises nothing.
        /// </summary>
        public DaliDeviceBlinkingState BlinkingState
        {
            get { return blinkingState; }
            set
            {
                if (blinkingState != value)
                {
                    blinkingState = value;
                    OnPropertyChanged("BlinkingState");
                    OnPropertyChanged("State");
                }
            }
        }

        public DaliDevicePendingState PendingState
        {
            get { return pendingState; }
            set
            {
                if (pendingState != value)
                {
                    pendingState = value;
                    OnPropertyChanged("PendingState");
                    OnPropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// Pending states win over blinking, so PendingState StartingBlinking with BlinkingState On
        /// gives BlinkingStartPending. With nothing pending and blinking Off the result is Unknown,
        /// since the group's power state is not kept here.
        /// </summary>
        public DaliDeviceState State
        {
            get
            {
                if (PendingState == DaliDevicePendingState.PoweringOn) return DaliDeviceState.OnPending;
                if (PendingState == DaliDevicePendingState.PoweringOff) return DaliDeviceState.OffPending;
                if (PendingState == DaliDevicePendingState.StartingBlinking) return DaliDeviceState.BlinkingStartPending;
                if (PendingState == DaliDevicePendingState.StoppingBlinking) return DaliDeviceState.BlinkingStopPending;
                if (PendingState == DaliDevicePendingState.None && BlinkingState == DaliDeviceBlinkingState.On) return DaliDeviceState.Blinking;
                return DaliDeviceState.Unknown;
            }
        }






        /// <summary>
        /// Set from the constructor's groupIndex and sent as the group number in every request.
        /// </summary>
        public byte Id { get; set; }

        /// <summary>
        /// Null when the group was created without a power device; it is not updated when
        /// PowerDevice is set later.
        /// </summary>
        public int? PowerDeviceId { get; set; }

        public string GroupId { get; set; }

        public string GroupName { get; set; }

        public string Name
        {
            // Falls back to a fixed text when no power device is bound.
            get { return powerDevice != null ? powerDevice.Name : "?5"; }
        }

        public Visibility GroupVisibility
        {
            // Collapsed only when there is no power device and no connected device; a single
            // connected device makes the group visible.
            get { return powerDevice == null && devicesConnected.Count <= 0 ? Visibility.Collapsed : Visibility.Visible; }
        }

        public PowerDevice PowerDevice
        {
            get { return powerDevice; }
            set
            {
                if (powerDevice != value)
                {
                    powerDevice = value;
                    OnPropertyChanged("PowerDevice");
                    OnPropertyChanged("SmallLabel");
                    OnPropertyChanged("Icon");
                    OnPropertyChanged("Name");
                    OnPropertyChanged("GroupVisibility");
                }
            }
        }

        public string SmallLabel
        {
            get
            {
                if (powerDevice == null) return "?";
                // A room is labelled with its parent's name and its own, e.g. a room Kitchen under
                // Ground gives "Ground Kitchen"; a zone uses its grandparent's name only when that
                // grandparent exists, otherwise it falls through to "?".
                if (powerDevice.Domain.DomainType == DomainType.Room) return powerDevice.Domain.Parent.Name + " " + powerDevice.Domain.Name;
                if (powerDevice.Domain.DomainType == DomainType.Zone && powerDevice.Domain.Parent.Parent != null) return powerDevice.Domain.Parent.Parent.Name + " " + powerDevice.Domain.Name;
                if (powerDevice.Domain.DomainType == DomainType.Floor) return powerDevice.Domain.Name;
                return "?";
            }
        }

        public BitmapImage Icon
        {
            get
            {
                if (powerDevice == null) return null;
                // The icon comes from the preset of the power device's Device; a null Device gives
                // no icon.
                PowerDevice d = (PowerDevice)powerDevice.Device;
                if (d == null) return null;
                return ProductImageHelper.LoadImage(d.Preset.Icon.ImageLarge, false, ImageSize.Big);
            }
        }




        public ObservableCollection<DaliDeviceViewModel> DevicesConnected
        {
            get { return devicesConnected; }
        }

        /// <summary>
        /// Guards the timer field, because StartBlinking and StopBlinking can run from a command
        /// callback and also from the timer's Elapsed handler.
        /// </summary>
        private readonly object blinkingTimerLocker = new object();




        public DaliGroupViewModel(DaliGatewayViewModel gateway, byte objectIndex, int groupIndex, string groupName, string groupId, PowerDevice powerDevice, Welsaria.Omega.Core.Library.Catalog.CatalogProduct product)
        {
            this.gateway = gateway;
            this.objectIndex = objectIndex;
            this.devicesConnected = new ObservableCollection<DaliDeviceViewModel>();

            // Hooked before any device is added, so every add or remove raises GroupVisibility.
            this.devicesConnected.CollectionChanged += DevicesConnected_CollectionChanged;

            // The cast keeps only the low byte, e.g. a groupIndex of 300 becomes 44.
            Id = (byte)groupIndex;
            GroupId = groupId;
            GroupName = groupName;

            PowerDeviceId = (powerDevice == null) ? (int?)null : powerDevice.Id;
            
            // The blinking field starts at None, the enum's default, so setting Off here really
            // changes it and raises BlinkingState and State.
            PendingState = DaliDevicePendingState.None;
            BlinkingState = DaliDeviceBlinkingState.Off;

            // Set through the property last so Name, SmallLabel, Icon and GroupVisibility are
            // announced once the other fields are in place.
            PowerDevice = powerDevice;
        }




        private void DevicesConnected_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("GroupVisibility");
        }




        private bool TurnOnCommandCanExecute()
        {
            // Allowed only while no connected device blinks; an empty group passes, as All is true
            // on an empty sequence.
            return DevicesConnected.All(d => d.BlinkingState == DaliDeviceBlinkingState.Off);
        }

        /// <summary>
        /// The group and each device are marked PoweringOn before the await so the view shows the
        /// pending state at once; the devices' final state is set by PoweredOn only when the
        /// callback reports Done.
        /// </summary>
        private async void TurnOnCommandExecuted()
        {
            try
            {
                PendingState = DaliDevicePendingState.PoweringOn;
                foreach (DaliDeviceViewModel d in DevicesConnected) d.PendingState = DaliDevicePendingState.PoweringOn;

                await DaliKnxHelper.GetInstance(gateway.Address).SetLightGroupAsync(objectIndex, Id, true, (ProgressModel progress) =>
                {
                    Console.WriteLine(string.Format("On {0} %", progress.Percentage));
                    if (progress.Done)
                    {
                        PendingState = DaliDevicePendingState.None;
                        foreach (DaliDeviceViewModel d in DevicesConnected) d.PoweredOn();
                    }
                });
            }
            catch (DaliException)
            {
                // Clears the pending marks on the group and its devices; device power state is
                // left unchanged and the user is told to retry.
                PendingState = DaliDevicePendingState.None;
                foreach (DaliDeviceViewModel d in DevicesConnected) d.PendingState = DaliDevicePendingState.None;

                string message = "An error occured while turning on the light group! Please try again later.";
                ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, message, true, Resources_Panel.errTitleError, DialogButtons.OK, DialogIcon.Error);
            }
        }

        private bool TurnOffCommandCanExecute()
        {
            return DevicesConnected.All(d => d.BlinkingState == DaliDeviceBlinkingState.Off);
        }

        /// <summary>
        /// Same flow as turning on, with PoweringOff and PoweredOff.
        /// </summary>
        private async void TurnOffCommandExecuted()
        {
            try
            {
                PendingState = DaliDevicePendingState.PoweringOff;
                foreach (DaliDeviceViewModel d in DevicesConnected) d.PendingState = DaliDevicePendingState.PoweringOff;

                await DaliKnxHelper.GetInstance(gateway.Address).SetLightGroupAsync(objectIndex, Id, false, (ProgressModel progress) =>
                {
                    Console.WriteLine(string.Format("Off {0} %", progress.Percentage));
                    if (progress.Done)
                    {
                        PendingState = DaliDevicePendingState.None;
                        foreach (DaliDeviceViewModel d in DevicesConnected) d.PoweredOff();
                    }
                });
            }
            catch (DaliException)
            {
                PendingState = DaliDevicePendingState.None;
                foreach (DaliDeviceViewModel d in DevicesConnected) d.PendingState = DaliDevicePendingState.None;

                string message = "An error occured while turning off the light group! Please try again later.";
                ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, message, true, Resources_Panel.errTitleError, DialogButtons.OK, DialogIcon.Error);
            }
        }

        private bool StartBlinkingCommandCanExecute()
        {
            // Only the group's own flag is checked, not the blinking state of its devices.
            return BlinkingState == DaliDeviceBlinkingState.Off;
        }

        private async void StartBlinkingCommandExecuted()
        {
            try
            {
                // Devices get no pending state of their own here; they are only asked to raise
                // their State notice.
                PendingState = DaliDevicePendingState.StartingBlinking;
                foreach (DaliDeviceViewModel d in DevicesConnected) d.StatePropertyChanged();

                await DaliKnxHelper.GetInstance(gateway.Address).SetLightGroupBlinkingAsync(objectIndex, Id, true, (ProgressModel progress) =>
                {
                    Console.WriteLine(string.Format("StartBlinking {0} %", progress.Percentage));
                    if (progress.Done)
                    {
                        PendingState = DaliDevicePendingState.None;
                        // Set On before the sweep below; the sweep's StopBlinking on this group
                        // sets it back to Off only if a timer was running.
                        BlinkingState = DaliDeviceBlinkingState.On;
                        // Every device and group of the gateway is told to stop, so after this
                        // only this group and its devices are left blinking.
                        foreach (DaliDeviceViewModel d in gateway.DevicesToConnect) d.StopBlinking();
                        foreach (DaliGroupViewModel g in gateway.DaliGatewayDeviceGroups)
                        {
                            g.StopBlinking();
                            foreach (DaliDeviceViewModel d in g.DevicesConnected) d.StopBlinking();
                        }
                        // This must stay last. If this group is among the gateway's groups, the
                        // loop above has just stopped it and its devices.
                        foreach (DaliDeviceViewModel d in DevicesConnected) d.StartBlinking();
                        // Sets the flag On again and starts the one-minute timer that ends this
                        // blink locally.
                        StartBlinking();
                    }
                });
            }
            catch (DaliException)
            {
                PendingState = DaliDevicePendingState.None;
                foreach (DaliDeviceViewModel d in DevicesConnected) d.StatePropertyChanged();

                string message = "An error occured while starting light group blinking! Please try again later.";
                ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, message, true, Resources_Panel.errTitleError, DialogButtons.OK, DialogIcon.Error);
            }
        }

        private bool StopBlinkingCommandCanExecute()
        {
            return BlinkingState == DaliDeviceBlinkingState.On;
        }

        private async void StopBlinkingCommandExecuted()
        {
            try
            {
                // Mirrors starting a blink: the group shows StoppingBlinking while devices only
                // raise their State notice.
                PendingState = DaliDevicePendingState.StoppingBlinking;
                foreach (DaliDeviceViewModel d in DevicesConnected) d.StatePropertyChanged();

                await DaliKnxHelper.GetInstance(gateway.Address).SetLightGroupBlinkingAsync(objectIndex, Id, false, (ProgressModel progress) =>
                {
                    Console.WriteLine(string.Format("StopBlinking {0} %", progress.Percentage));
                    if (progress.Done)
                    {
                        PendingState = DaliDevicePendingState.None;
                        // Devices are switched off first, then the group timer is stopped, and the
                        // devices' State notices are raised last, after the group's flag has had
                        // its chance to change.
                        foreach (DaliDeviceViewModel d in DevicesConnected) d.BlinkingOff();
                        StopBlinking();
                        foreach (DaliDeviceViewModel d in DevicesConnected) d.StatePropertyChanged();
                    }
                });
            }
            catch (DaliException)
            {
                PendingState = DaliDevicePendingState.None;
                foreach (DaliDeviceViewModel d in DevicesConnected) d.StatePropertyChanged();

                string message = "An error occured while stopping light group blinking! Please try again later.";
                ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, message, true, Resources_Panel.errTitleError, DialogButtons.OK, DialogIcon.Error);
            }
        }




        /// <summary>
        /// Sets the flag and starts a 60-second timer whose Elapsed handler calls StopBlinking; the
        /// new timer is stored in the field for StopBlinking to release.
        /// </summary>
        public void StartBlinking()
        {
            lock (blinkingTimerLocker)
            {
                BlinkingState = DaliDeviceBlinkingState.On;
                blinkingTimer = new Timer();
                blinkingTimer.Interval = 60000; // 60.000 ms == 60 seconds == 1 minute
                blinkingTimer.Elapsed += BlinkingTimer_Elapsed;
                blinkingTimer.Start();
            }
        }

        /// <summary>
        /// Only when a timer exists is it unhooked, disposed and cleared, and only then is
        /// BlinkingState set Off; with no running timer a call changes nothing.
        /// </summary>
        public void StopBlinking()
        {
            lock (blinkingTimerLocker)
            {
                if (blinkingTimer != null)
                {
                    blinkingTimer.Elapsed -= BlinkingTimer_Elapsed;
                    blinkingTimer.Dispose();
                    blinkingTimer = null;

                    BlinkingState = DaliDeviceBlinkingState.Off;
                }
            }
        }

        /// <summary>
        /// Raised by System.Timers.Timer on a thread-pool thread after one minute; it sends no
        /// request to the gateway and only resets this view model's timer and flag.
        /// </summary>
        private void BlinkingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            StopBlinking();
        }
    }
}
