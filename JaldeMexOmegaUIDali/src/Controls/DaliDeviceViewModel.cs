/*
 * View model for one DALI device on a gateway. It keeps the device's loading, saving, failure,
 * pending, power and blinking flags and folds them into a single State and a context menu. On, off
 * and blink requests go through the DaliKnxHelper instance for the gateway's address. Each command
 * first sets PendingState, then clears it and records the final state when the progress callback
 * reports Done; a DaliException clears PendingState and shows an error dialog. Blinking is also
 * counted down locally by a timer that calls StopBlinking once the device type's blink duration
 * has run out.
 */
using JaldeMex.BrandIdentity.Controls.Extensions;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.UI.Dali.Knx;
using JaldeMex.Omega.UI.Dali.Resources;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Timer = System.Timers.Timer;

namespace JaldeMex.Omega.UI.Dali.Controls {
	/// <summary>
	/// Every flag setter raises State and Menu alongside its own name, so bound views re-read the
	/// derived state and rebuild the menu after any change.
	/// </summary>
	public class DaliDeviceViewModel : NotifyPropertyChangedBase {

		#region [ Menu ]

		/// <summary>
		/// A new ContextMenu is built on every read, and null is returned whenever the device is
		/// busy, failed or waiting for a reply, so no menu is offered. Reading State here also
		/// writes its log line.
		/// </summary>
		public ContextMenu Menu {
			get {

				// The font icon and its size of 30 are set as attached properties from
				// ControlExtensions, for the menu item template to use.
				void AddMenuItem(ContextMenu menu, string header, ICommand command, string icon) {
					var menuItem = new MenuItem {
						Header = header,
						Command = command,
					};
					menuItem.SetValue(ControlExtensions.FontIconProperty, icon);
					menuItem.SetValue(ControlExtensions.FontIconSizeProperty, 30.0);
					menu.Items.Add(menuItem);
				}

				// Each read of State evaluates the whole priority chain, so these three
				// comparisons run it three times.
				if (State == DaliDeviceState.Unknown || State == DaliDeviceState.Loading || State == DaliDeviceState.Saving) {
					return null;
				}

				if (FailureState != DaliDeviceFailureState.None) {
					return null;
				}

				if (PendingState != DaliDevicePendingState.None) {
					return null;
				}

				var menu = new ContextMenu();

				AddMenuItem(menu, "Turn On", TurnOnCommand, "light_on");
				AddMenuItem(menu, "Turn Off", TurnOffCommand, "light_off");
				AddMenuItem(menu, "Start blinking", StartBlinkingCommand, "light_half");
				AddMenuItem(menu, "Stop blinking", StopBlinkingCommand, "light_half");

				return menu;
			}
		}

		#endregion [ Menu ]

		#region [ Turn On Command ]

		ICommand turnOnCommand;
		public ICommand TurnOnCommand {
			get {
				// The command is created on first access and reused afterwards, so every binding
				// shares one instance.
				return turnOnCommand ?? (turnOnCommand = new DelegateCommand(TurnOnCommandExecuted, TurnOnCommandCanExecute));
			}
		}

		/// <summary>
		/// Turning on requires an idle, fault-free device that is currently Off, with neither the
		/// device itself nor the group containing it blinking.
		/// </summary>
		bool TurnOnCommandCanExecute() {
			return !IsSaving
				&& !IsLoading
				&& FailureState == DaliDeviceFailureState.None
				&& PendingState == DaliDevicePendingState.None
				&& PowerState == DaliDevicePowerState.Off
				&& BlinkingState != DaliDeviceBlinkingState.On
				&& GroupBlinkingState != DaliDeviceBlinkingState.On;
		}

		/// <summary>
		/// PendingState is set before the await, so State becomes OnPending and CanExecute turns
		/// false, which blocks a second click while the request is running. Level 255 is sent for
		/// on.
		/// </summary>
		async void TurnOnCommandExecuted() {
			try {
				PendingState = DaliDevicePendingState.PoweringOn;
				await DaliKnxHelper
					.GetInstance(gateway.Address)
					.SetLightAsync(objectIndex, shortAddress, 255, progress => {
						Console.WriteLine($"On {progress.Percentage} %");
						// Intermediate progress reports are only logged; the device reaches its
						// final On state only when Done arrives.
						if (progress.Done) {
							PendingState = DaliDevicePendingState.None;
							PowerState = DaliDevicePowerState.On;
						}
					});
			} catch (DaliException) {
				// On failure only the pending flag is cleared; PowerState stays as it was, so the
				// same command can be retried.
				PendingState = DaliDevicePendingState.None;
				var text = "An error occured while turning on the light! Please try again later.";
				ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, text, true, Resources_Panel.errTitleError, DialogButtons.Ok, DialogIcon.Error);
			}
		}

		#endregion [ Turn On Command ]

		#region [ Turn Off Command ]

		ICommand turnOffCommand;
		public ICommand TurnOffCommand {
			get {
				return turnOffCommand ?? (turnOffCommand = new DelegateCommand(TurnOffCommandExecuted, TurnOffCommandCanExecute));
			}
		}

		/// <summary>
		/// This mirrors the turn-on check, except that the device must currently be On.
		/// </summary>
		bool TurnOffCommandCanExecute() {
			return !IsSaving
				&& !IsLoading
				&& FailureState == DaliDeviceFailureState.None
				&& PendingState == DaliDevicePendingState.None
				&& PowerState == DaliDevicePowerState.On
				&& BlinkingState != DaliDeviceBlinkingState.On
				&& GroupBlinkingState != DaliDeviceBlinkingState.On;
		}

		/// <summary>
		/// This mirrors the turn-on flow, with level 0 and the OffPending state shown while the
		/// request runs.
		/// </summary>
		async void TurnOffCommandExecuted() {
			try {
				PendingState = DaliDevicePendingState.PoweringOff;
				await DaliKnxHelper
					.GetInstance(gateway.Address)
					.SetLightAsync(objectIndex, shortAddress, 0, progress => {
						Console.WriteLine($"Off {progress.Percentage} %");
						if (progress.Done) {
							PendingState = DaliDevicePendingState.None;
							PowerState = DaliDevicePowerState.Off;
						}
					});
			} catch (DaliException) {
				PendingState = DaliDevicePendingState.None;
				var text = "An error occured while turning off the light! Please try again later.";
				ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, text, true, Resources_Panel.errTitleError, DialogButtons.Ok, DialogIcon.Error);
			}
		}

		#endregion [ Turn Off Command ]

		#region [ Start Blinking Command ]

		ICommand startBlinkingCommand;
		public ICommand StartBlinkingCommand {
			get {
				return startBlinkingCommand ?? (startBlinkingCommand = new DelegateCommand(StartBlinkingCommandExecuted, StartBlinkingCommandCanExecute));
			}
		}

		/// <summary>
		/// No power state is checked here. BlinkingState must be exactly Off, so a device whose
		/// blinking state is None cannot start blinking.
		/// </summary>
		bool StartBlinkingCommandCanExecute() {
			return !IsSaving
				&& !IsLoading
				&& FailureState == DaliDeviceFailureState.None
				&& PendingState == DaliDevicePendingState.None
				&& BlinkingState == DaliDeviceBlinkingState.Off
				&& GroupBlinkingState != DaliDeviceBlinkingState.On;
		}

		/// <summary>
		/// BlinkingStarting marks the device pending, which makes State BlinkingStartPending until
		/// Done arrives or the call fails.
		/// </summary>
		async void StartBlinkingCommandExecuted() {
			try {
				BlinkingStarting();
				await DaliKnxHelper
					.GetInstance(gateway.Address)
					.SetLightBlinkingAsync(objectIndex, shortAddress, true, progress => {
						Console.WriteLine($"StartBlinking {progress.Percentage} %");
						if (progress.Done) {
							PendingState = DaliDevicePendingState.None;
							// Blinking is exclusive: every other loose device, every group and
							// every other grouped device is stopped first. StopBlinking also
							// switches their PowerState to Off.
							foreach (var lamp in gateway.DevicesToConnect) {
								if (lamp != this) {
									lamp.StopBlinking();
								}
							}
							foreach (var group in gateway.DaliGatewayDeviceGroups) {
								group.StopBlinking();
								foreach (var lamp in group.DevicesConnected) {
									if (lamp != this) {
										lamp.StopBlinking();
									}
								}
							}
							// The local countdown timer is started only after the others have been
							// stopped, so this device ends up as the only one shown blinking.
							StartBlinking();
						}
					});
			} catch (DaliException) {
				PendingState = DaliDevicePendingState.None;
				var text = "An error occured while enabling light blinking! Please try again later.";
				ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, text, true, Resources_Panel.errTitleError, DialogButtons.Ok, DialogIcon.Error);
			}
		}

		#endregion [ Start Blinking Command ]

		#region [ Stop Blinking Command ]

		ICommand stopBlinkingCommand;
		public ICommand StopBlinkingCommand {
			get {
				return stopBlinkingCommand ?? (stopBlinkingCommand = new DelegateCommand(StopBlinkingCommandExecuted, StopBlinkingCommandCanExecute));
			}
		}

		/// <summary>
		/// This requires the device's own blinking to be On while its group is not blinking.
		/// </summary>
		bool StopBlinkingCommandCanExecute() {
			return !IsSaving
				&& !IsLoading
				&& FailureState == DaliDeviceFailureState.None
				&& PendingState == DaliDevicePendingState.None
				&& BlinkingState == DaliDeviceBlinkingState.On
				&& GroupBlinkingState != DaliDeviceBlinkingState.On;
		}

		/// <summary>
		/// BlinkingStopping sets the pending flag, so State shows BlinkingStopPending until Done
		/// arrives.
		/// </summary>
		async void StopBlinkingCommandExecuted() {
			try {
				BlinkingStopping();
				await DaliKnxHelper
					.GetInstance(gateway.Address)
					.SetLightBlinkingAsync(objectIndex, shortAddress, false, progress => {
						Console.WriteLine($"StopBlinking {progress.Percentage} %");
						if (progress.Done) {
							Console.WriteLine("x1");
							PendingState = DaliDevicePendingState.None;
							// StopBlinking already sets BlinkingState and PowerState to Off, so
							// the two assignments below find equal values and raise no further
							// change notifications.
							StopBlinking();
							OnPropertyChanged("State");
							BlinkingState = DaliDeviceBlinkingState.Off;
							PowerState = DaliDevicePowerState.Off;
							Console.WriteLine("x2");
						}
					});
			} catch (DaliException) {
				PendingState = DaliDevicePendingState.None;
				var text = "An error occured while disabling light blinking! Please try again later.";
				ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, text, true, Resources_Panel.errTitleError, DialogButtons.Ok, DialogIcon.Error);
			}
		}

		#endregion [ Stop Blinking Command ]

		#region [ Attributes ]

		/// <summary>
		/// The DALI short address is stored as a byte but exposed as an int. The default name shows
		/// it one-based, so short address 0 is named with the number 1.
		/// </summary>
		readonly byte shortAddress;
		public int ShortAddress => shortAddress;

		/// <summary>
		/// The object index is passed together with the short address on every gateway call.
		/// </summary>
		byte objectIndex;
		public int ObjectIndex => objectIndex;

		string imageSource;
		public string ImageSource {
			get { return imageSource; }
			set {
				if (imageSource != value) {
					imageSource = value;
					OnPropertyChanged(nameof(ImageSource));
				}
			}
		}

		/// <summary>
		/// The device type is kept after construction because BlinkingTimer_Elapsed chooses the
		/// blink duration from it.
		/// </summary>
		readonly int deviceType;
		public string TypeToolTip { get; set; } = "typ";

		/// <summary>
		/// The gateway supplies the address used to get the DaliKnxHelper instance, and the device
		/// and group lists that the blinking and group lookups walk.
		/// </summary>
		private DaliGatewayViewModel gateway;

		string name;
		public string Name {
			get {
				return name;
			}
			set {
				if (name != value) {
					name = value;
					OnPropertyChanged(nameof(Name));
				}
			}
		}

		public string SubType { get; set; } = "subtyp";

		ObservableCollection<DaliDeviceViewModel> container;
		/// <summary>
		/// The setter raises no change notification.
		/// </summary>
		public ObservableCollection<DaliDeviceViewModel> Container {
			get {
				return container;
			}
			set {
				container = value;
			}
		}

		/// <summary>
		/// Set if the loading process is running.
		/// </summary>
		bool isLoading;
		public bool IsLoading {
			get { return isLoading; }
			set {
				if (isLoading != value) {
					isLoading = value;
					OnPropertyChanged(nameof(IsLoading));
					OnPropertyChanged(nameof(State));
					OnPropertyChanged(nameof(Menu));
				}
			}
		}

		/// <summary>
		/// Set if the saving process is running.
		/// </summary>
		bool isSaving;
		public bool IsSaving {
			get { return isSaving; }
			set {
				if (isSaving != value) {
					isSaving = value;
					OnPropertyChanged(nameof(IsSaving));
					OnPropertyChanged(nameof(State));
					OnPropertyChanged(nameof(Menu));
				}
			}
		}

		/// <summary>
		/// Indicates that the device is currently in blinking state.
		/// </summary>
		DaliDeviceBlinkingState blinkingState;
		public DaliDeviceBlinkingState BlinkingState {
			get { return blinkingState; }
			set {
				if (blinkingState != value) {
					blinkingState = value;
					OnPropertyChanged(nameof(BlinkingState));
					OnPropertyChanged(nameof(State));
					OnPropertyChanged(nameof(Menu));
				}
			}
		}

		/// <summary>
		/// Indicates that the associated group device is currently in blinking state.
		/// </summary>
		public DaliDeviceBlinkingState GroupBlinkingState {
			// The groups are scanned in order, and the blinking state of the first group that
			// holds this exact instance is returned, or None if no group holds it. No notification
			// is raised when this value changes, so State is refreshed through other properties or
			// StatePropertyChanged.
			get {
				foreach (var group in gateway.DaliGatewayDeviceGroups) {
					if (group.DevicesConnected.Any(g => g == this)) {
						return group.BlinkingState;
					}
				}
				return DaliDeviceBlinkingState.None;
			}
		}

		/// <summary>
		/// Indicates that the associated group device is currently pending.
		/// </summary>
		public DaliDevicePendingState GroupPendingState {
			// This uses the same first-matching-group lookup as GroupBlinkingState and returns
			// None when the device is in no group.
			get {
				foreach (var group in gateway.DaliGatewayDeviceGroups) {
					if (group.DevicesConnected.Any(g => g == this)) {
						return group.PendingState;
					}
				}
				return DaliDevicePendingState.None;
			}
		}

		/// <summary>
		/// Counter for the seconds left of the blinking state.
		/// </summary>
		int blinkingSecondsLeft;
		/// <summary>
		/// The value is written from the timer's Elapsed handler, which System.Timers.Timer raises
		/// on a thread-pool thread.
		/// </summary>
		public int BlinkingSecondsLeft {
			get { return blinkingSecondsLeft; }
			set {
				if (blinkingSecondsLeft != value) {
					blinkingSecondsLeft = value;
					OnPropertyChanged(nameof(BlinkingSecondsLeft));
				}
			}
		}

		/// <summary>
		/// Indicates that the device is currently powered on or off.
		/// </summary>
		DaliDevicePowerState powerState;
		public DaliDevicePowerState PowerState {
			get { return powerState; }
			set {
				if (powerState != value) {
					powerState = value;
					OnPropertyChanged(nameof(PowerState));
					OnPropertyChanged(nameof(State));
					OnPropertyChanged(nameof(Menu));
				}
			}
		}

		/// <summary>
		/// Indicates that some connection request is still pending.
		/// </summary>
		DaliDevicePendingState pendingState;
		public DaliDevicePendingState PendingState {
			get { return pendingState; }
			set {
				if (pendingState != value) {
					pendingState = value;
					OnPropertyChanged(nameof(PendingState));
					OnPropertyChanged(nameof(State));
					OnPropertyChanged(nameof(Menu));
				}
			}
		}


		DaliDeviceFailureState failureState;
		public DaliDeviceFailureState FailureState {
			get { return failureState; }
			set {
				if (failureState != value) {
					failureState = value;
					OnPropertyChanged(nameof(FailureState));
					OnPropertyChanged(nameof(State));
					OnPropertyChanged(nameof(Menu));
				}
			}
		}

		/// <summary>
		/// This lets outside code force State to be re-read, for example after a group's state
		/// changes, because the group-derived values raise no notifications of their own.
		/// </summary>
		public void StatePropertyChanged() {
			OnPropertyChanged("State");
		}

		/// <summary>
		/// Contains the result status from querying the device status (no matter if only or group addressed).
		/// </summary>
		public DaliDeviceState State {
			// The checks run in priority order: loading, saving, the four failure kinds, power
			// pending, blink pending (of the device or its group), and then, only when nothing is
			// pending, blinking, On and Off. For example, IsSaving together with a LampFailure
			// gives Saving. Any combination that reaches the end, such as a PowerState that is
			// neither On nor Off, gives Unknown.
			get {
				Console.WriteLine($"S={IsSaving} F={FailureState} BL={BlinkingState} PW={PowerState} PEND={PendingState} GP={GroupPendingState}");
				if (IsLoading) {
					return DaliDeviceState.Loading;
				}
				if (IsSaving) {
					return DaliDeviceState.Saving;
				}
				if (FailureState == DaliDeviceFailureState.LampFailure) {
					return DaliDeviceState.LampFailure;
				}
				if (FailureState == DaliDeviceFailureState.ECGFailure) {
					return DaliDeviceState.ECGFailure;
				}
				if (FailureState == DaliDeviceFailureState.ConverterFailure) {
					return DaliDeviceState.ConverterFailure;
				}
				if (FailureState == DaliDeviceFailureState.LifetimeExceeded) {
					return DaliDeviceState.LifetimeExceeded;
				}
				if (PendingState == DaliDevicePendingState.PoweringOn) {
					return DaliDeviceState.OnPending;
				}
				if (PendingState == DaliDevicePendingState.PoweringOff) {
					return DaliDeviceState.OffPending;
				}
				// A pending state on the group counts here, so every member of a group that is
				// starting or stopping blinking shows as pending too.
				if (PendingState == DaliDevicePendingState.StartingBlinking || GroupPendingState == DaliDevicePendingState.StartingBlinking) {
					return DaliDeviceState.BlinkingStartPending;
				}
				if (PendingState == DaliDevicePendingState.StoppingBlinking || GroupPendingState == DaliDevicePendingState.StoppingBlinking) {
					return DaliDeviceState.BlinkingStopPending;
				}
				if (PendingState == DaliDevicePendingState.None) {
					if (BlinkingState == DaliDeviceBlinkingState.On || GroupBlinkingState == DaliDeviceBlinkingState.On) {
						return DaliDeviceState.Blinking;
					}
					if (PowerState == DaliDevicePowerState.On) {
						return DaliDeviceState.On;
					}
					if (PowerState == DaliDevicePowerState.Off) {
						Console.WriteLine("Off");
						return DaliDeviceState.Off;
					}
				}
				Console.WriteLine($"UNKNOWN S={IsSaving} F={FailureState} BL={BlinkingState} PW={PowerState} PEND={PendingState} GP={GroupPendingState}");
				return DaliDeviceState.Unknown;
			}
		}

		public int? DeviceGroup { get; }

		public bool IsDropping { get; set; }

		Timer blinkingTimer;
		object blinkingTimerLocker = new object();
		DateTime blinkingStartTime;

		#endregion [ Attributes ]

		#region [ Constructor ]

		/// <summary>
		/// The name defaults to the light text plus the one-based short address. The switch sets
		/// the tooltip and icon for the listed device types; any other type keeps the "typ" tooltip
		/// and gets no image. For type 1, a subtype other than 0 or 128 leaves the image unset.
		/// </summary>
		public DaliDeviceViewModel(DaliGatewayViewModel gateway, byte objectIndex, byte shortAddress, int deviceType, int subType, int association) {
			this.gateway = gateway;
			this.shortAddress = shortAddress;
			this.objectIndex = objectIndex;
			this.deviceType = deviceType;

			name = $"{Resources_Panel.txtLight} {shortAddress + 1}";

			// Norm IEC 62386-251.
			// Publication 5.1.4.1.
			switch (deviceType) {
				case 0: // Fluorescent Lamp
					TypeToolTip = "Fluorescent Lamp";       // 109_TDataDaliType_Type_LTYP_FluorescentLamp
					ImageSource = "/JaldeMex.eConfigure.UI.Dali;component/Assets/DeviceIcons/ltyp-0.png";
					break;
				case 1: // Self Contained Battery Lamp
					TypeToolTip = "Self Contained Battery Lamp";    // 109_TDataDaliType_Type_LTYP_SelfContainedBatteryLamp
					switch (subType) {
						case 0: // Non-switchable Self Contained Battery Lamp
							ImageSource = "/JaldeMex.eConfigure.UI.Dali;component/Assets/DeviceIcons/ltyp-1.png";
							break;
						case 128: // Switchable Self Contained Battery Lamp
							ImageSource = "/JaldeMex.eConfigure.UI.Dali;component/Assets/DeviceIcons/ltyp-81.png";
							break;
					}
					break;
				case 2: // Discharge Lamp
					TypeToolTip = "Discharge Lamp"; // 109_TDataDaliType_Type_LTYP_DischargeLamp
					ImageSource = "/JaldeMex.eConfigure.UI.Dali;component/Assets/DeviceIcons/ltyp-2.png";
					break;
				case 3: // Low Voltage Halogen Lamp
					TypeToolTip = "Low Voltage Halogen Lamp";   // 109_TDataDaliType_Type_LTYP_LowVoltageHalogenLamp
					ImageSource = "/JaldeMex.eConfigure.UI.Dali;component/Assets/DeviceIcons/ltyp-3.png";
					break;
				case 4: // Incandescent Lamp
					TypeToolTip = "Incandescent Lamp";  // 109_TDataDaliType_Type_LTYP_IncandescentLamp
					ImageSource = "/JaldeMex.eConfigure.UI.Dali;component/Assets/DeviceIcons/ltyp-4.png";
					break;
				case 5: // 0..10V Converter
					TypeToolTip = "0..10V Converter";   // 109_TDataDaliType_Type_LTYP_0_10VConverter
					ImageSource = "/JaldeMex.eConfigure.UI.Dali;component/Assets/DeviceIcons/ltyp-5.png";
					break;
				case 6: // LED Module
					TypeToolTip = "LED Module"; // 109_TDataDaliType_Type_LTYP_LEDModule
					ImageSource = "/JaldeMex.eConfigure.UI.Dali;component/Assets/DeviceIcons/ltyp-6.png";
					break;
				case 7: // Relais Module
					TypeToolTip = "Relais Module";  // 109_TDataDaliType_Type_LTYP_RelaisModule
					ImageSource = "/JaldeMex.eConfigure.UI.Dali;component/Assets/DeviceIcons/ltyp-7.png";
					break;
				case 8: // ECG with Colour Control     109_TDataDaliType_Type_LTYP_ECGwithColourControl
					TypeToolTip = "ECG with Colour Control";
					ImageSource = "/JaldeMex.eConfigure.UI.Dali;component/Assets/DeviceIcons/ltyp-8.png";
					break;
				case 65: //109_TDataDaliType_Type_LTYP_SwicthableBatteryLampWithColourControl
					TypeToolTip = "Swicthable Battery Lamp with color control";
					ImageSource = "/JaldeMex.eConfigure.UI.Dali;component/Assets/DeviceIcons/ltyp-0.png";
					break;
				case 129: // Non switchable Battery Lamp
					TypeToolTip = "Non switchable Battery Lamp";
					ImageSource = "/JaldeMex.eConfigure.UI.Dali;component/Assets/DeviceIcons/ltyp-81.png";
					break;
			}
			// The association value is stored as given and never changes after construction.
			DeviceGroup = association;
			// The subtype is formatted as two uppercase hex digits, so 128 becomes "0x80" and 5
			// becomes "0x05".
			SubType = $"0x{subType:X2}";
		}

		#endregion [ Constructor ]

		#region [ Interface ]

		/// <summary>
		/// These methods let other code apply a result that was confirmed elsewhere; each clears
		/// the pending flag together with the state change.
		/// </summary>
		public void PoweredOn() {
			PendingState = DaliDevicePendingState.None;
			PowerState = DaliDevicePowerState.On;
		}

		public void PoweredOff() {
			PendingState = DaliDevicePendingState.None;
			PowerState = DaliDevicePowerState.Off;
		}

		/// <summary>
		/// This changes only the flag; no countdown timer is started, unlike StartBlinking.
		/// </summary>
		public void TurnBlinkingOn() {
			BlinkingState = DaliDeviceBlinkingState.On;
		}

		/// <summary>
		/// Ending blinking also forces PowerState to Off, the same as BlinkingOff and StopBlinking.
		/// </summary>
		public void TurnBlinkingOff() {
			BlinkingState = DaliDeviceBlinkingState.Off;
			PowerState = DaliDevicePowerState.Off;
		}

		public void BlinkingStarting() {
			PendingState = DaliDevicePendingState.StartingBlinking;
		}

		public void BlinkingStopping() {
			PendingState = DaliDevicePendingState.StoppingBlinking;
		}

		public void BlinkingOn() {
			PendingState = DaliDevicePendingState.None;
			BlinkingState = DaliDeviceBlinkingState.On;
		}

		public void BlinkingOff() {
			PendingState = DaliDevicePendingState.None;
			BlinkingState = DaliDeviceBlinkingState.Off;
			PowerState = DaliDevicePowerState.Off;
		}

		/// <summary>
		/// The timer fires every 200 ms, so the countdown is refreshed about five times a second.
		/// The start time recorded here is what BlinkingTimer_Elapsed measures against.
		/// </summary>
		public void StartBlinking() {
			lock (blinkingTimerLocker) {
				blinkingTimer = new Timer();
				blinkingTimer.Interval = 200;
				blinkingTimer.Elapsed += BlinkingTimer_Elapsed;
				blinkingTimer.Start();
				BlinkingState = DaliDeviceBlinkingState.On;
				blinkingStartTime = DateTime.Now;
			}
		}

		/// <summary>
		/// This can be called repeatedly: with no timer it only resets the flags. It runs under the
		/// same lock as StartBlinking, so creating and disposing the timer do not interleave.
		/// </summary>
		public void StopBlinking() {
			lock (blinkingTimerLocker) {
				if (blinkingTimer != null) {
					blinkingTimer.Elapsed -= BlinkingTimer_Elapsed;
					blinkingTimer.Dispose();
					blinkingTimer = null;
				}
				BlinkingState = DaliDeviceBlinkingState.Off;
				PowerState = DaliDevicePowerState.Off;
			}
		}

		/// <summary>
		/// Type 1 blinks for 10 seconds, and every other type, including unlisted ones, blinks for
		/// 60.
		/// </summary>
		private void BlinkingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
			// Getting the current remaining time
			int blinkingActiveLength = 60;
			switch (deviceType) {
				case 0: // Fluorescent Lamp
					blinkingActiveLength = 60;
					break;
				case 1: // Self Contained Battery Lamp
					blinkingActiveLength = 10;
					break;
				case 2: // Discharge Lamp
					blinkingActiveLength = 60;
					break;
				case 3: // Low Voltage Halogen Lamp
					blinkingActiveLength = 60;
					break;
				case 4: // Incandescent Lamp
					blinkingActiveLength = 60;
					break;
				case 5: // 0..10V Converter
					blinkingActiveLength = 60;
					break;
				case 6: // LED Module
					blinkingActiveLength = 60;
					break;
				case 7: // Relais Module
					blinkingActiveLength = 60;
					break;
				case 8: // ECG with Colour Control     109_TDataDaliType_Type_LTYP_ECGwithColourControl
					blinkingActiveLength = 60;
					break;
				case 65: //109_TDataDaliType_Type_LTYP_SwicthableBatteryLampWithColourControl
					blinkingActiveLength = 60;
					break;
				case 129: // Non switchable Battery Lamp
					blinkingActiveLength = 60;
					break;
			}

			// The elapsed seconds are truncated by the int cast. For a type 1 device started 7.8 s
			// ago, this gives 10 - 7 = 3.
			BlinkingSecondsLeft = blinkingActiveLength - (int)(DateTime.Now - blinkingStartTime).TotalSeconds;
			// Once the elapsed time reaches the full duration (10.0 s for type 1), the result is 0
			// or below and the timer is torn down.
			if (BlinkingSecondsLeft <= 0) {
				StopBlinking();
			}
		}

		#endregion [ Interface ]

		#region [ Save ]

		/// <summary>
		/// IsSaving stays true for the whole call, which disables all commands and hides the menu.
		/// The finally block resets it even when the call throws, and the exception still reaches
		/// the caller. The group value, null included, is passed through unchanged.
		/// </summary>
		public async Task Save(byte? group) {
			try {
				IsSaving = true;
				await DaliKnxHelper
					.GetInstance(gateway.Address)
					.SetSingleDeviceConfigurationAsync(objectIndex, shortAddress, group);
			} finally {
				IsSaving = false;
			}
		}

		#endregion [ Save ]
	}

}
