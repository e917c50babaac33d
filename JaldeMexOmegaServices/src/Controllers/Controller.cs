/*
 * Models one building-automation controller in a project and keeps three things in step: its own
 * settings, the matching bus device in the installation's first building, and the stored
 * configuration. A project-type constructor picks a controller type, finds or creates the device,
 * adds a power supply and only then attaches change handlers. After that, every setting change
 * flows through Configuration_PropertyChanged. That handler compares the value with
 * ControllerManager.ConfiguredController and may mark the device ToConfigure, then saves through
 * ControllerManager unless the property is JsonIgnore. Setting ControllerType rebuilds the device
 * while keeping its bus state, and the IDataErrorInfo indexer validates the administrator password
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using NLog;
using Newtonsoft.Json;
using JaldeMex.Omega.AppPreferences;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.AppSettings;
using JaldeMex.Omega.Services.Converters;
using JaldeMex.Omega.Services.Helpers;
using JaldeMex.Omega.Services.ProjectManagement;
using JaldeMex.Omega.Services.Resources;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;
using BusDeviceBusState = Welsaria.Omega.Core.Model.BusDeviceBusState;

namespace JaldeMex.Omega.Services.Controllers
{
    // A bare AppSettings would bind to this part's own JaldeMex.Omega.Services.AppSettings.
    using AppSettings = JaldeMex.Omega.AppPreferences.AppSettings;

    /// <summary>
    /// Raises change notifications for bindings and, through IDataErrorInfo, gives per-field
    /// password validation text.
    /// </summary>
    public class Controller : NotifyPropertyChangedBase, IDataErrorInfo
    {
        private readonly ObservableCollection<UserAccount> _userAccounts = new ObservableCollection<UserAccount>();
        /// <summary>
        /// Bus device that stands for this controller in the building. It is null until
        /// AddCoreController finds or creates one, and it is cleared again by RemoveCoreController.
        /// Most device-side effects are skipped while it is null.
        /// </summary>
        private BusDevice welsariaDevice;
        /// <summary>
        /// Catalog product chosen by AddCoreController for the current type; UpdateControllerImage
        /// reads its template reference image from here.
        /// </summary>
        private CatalogProduct controllerProduct;
        private string _name;
        private string _password;
        /// <summary>
        /// Static, so the password-change mode is shared by every Controller instance rather than
        /// held per controller.
        /// </summary>
        private static bool _passwordIsChanging;
        private EnumControllerType _type;
        private ControllerReference _controllerType;
        private string _language = "english";
        private ImageSource _image;
        /// <summary>
        /// Product id that AddPowerSupply looks for among the DIN catalog's power-supply entries.
        /// </summary>
        private const string ControllerPowerSupplyProductId = "MTN693003";

        public ObservableCollection<UserAccount> UserAccounts => _userAccounts;

        public string Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// Serialized and deserialized through EncryptionJsonConverter instead of as a plain JSON
        /// string.
        /// </summary>
        [JsonConverter(typeof(EncryptionJsonConverter))]
        public string Password
        {
            get => _password;
            set
            {
                if (_password != value)
                {
                    _password = value;
                    OnPropertyChanged(nameof(Password));
                }
            }
        }

        [JsonIgnore]
        public bool PasswordIsValid
        {
            // Re-evaluated on each read with a new PasswordHelper; true only when the check
            // returns the Ok code.
            get
            {
                var val = new PasswordHelper();
                return val.AdminPasswordCheck(_password).ErrorCode == PasswordValiationCode.Ok;
            }
        }

        [JsonIgnore]
        public string PasswordToolTip
        {
            get
            {
                // Built from four resource strings, giving a title line followed by three bulleted
                // lines.
                var titles = Resources_Preferences.toolTipAdminPasswordTitle;
                var line1 = Resources_Preferences.toolTipAdminPasswordLine1;
                var line2 = Resources_Preferences.toolTipAdminPasswordLine2;
                var line3 = Resources_Preferences.toolTipAdminPasswordLine3;
                return titles + "\n• " + line1 + "\n• " + line2 + "\n• " + line3;
            }
        }

        [JsonIgnore]
        public bool PasswordIsChanging
        {
            get => _passwordIsChanging;
            set
            {
                if (_passwordIsChanging != value)
                {
                    _passwordIsChanging = value;
                    OnPropertyChanged(nameof(PasswordIsChanging));
                }
            }
        }

        [JsonIgnore]
        public string PasswordNew
        {
            get => _passwordNew;
            set
            {
                // Also raises PasswordNewRepeat so that a view bound to the repeat field
                // re-queries the indexer, whose match check depends on this value.
                if (_passwordNew != value)
                {
                    _passwordNew = value;
                    OnPropertyChanged(nameof(PasswordNew));
                    OnPropertyChanged(nameof(PasswordNewRepeat));
                }
            }
        }

        [JsonIgnore]
        public string PasswordNewToolTip
        {
            get
            {
                var titles = Resources_Preferences.toolTipAdminPasswordTitle;
                var line1 = Resources_Preferences.toolTipAdminPasswordLine1;
                var line2 = Resources_Preferences.toolTipAdminPasswordLine2;
                var line3 = Resources_Preferences.toolTipAdminPasswordLine3;
                return titles + "\n• " + line1 + "\n• " + line2 + "\n• " + line3;
            }
        }

        [JsonIgnore]
        public string PasswordNewRepeat
        {
            get => _passwordNewRepeat;
            set
            {
                // The backing field is static, like _passwordNew, so every instance reads and
                // writes the same value.
                if (_passwordNewRepeat != value)
                {
                    _passwordNewRepeat = value;
                    OnPropertyChanged(nameof(PasswordNewRepeat));
                }
            }
        }

        [JsonIgnore]
        public bool NewPasswordIsValid
        {
            get
            {
                var val = new PasswordHelper();
                return val.AdminPasswordCheck(_passwordNew).ErrorCode == PasswordValiationCode.Ok;
            }
        }

        [JsonIgnore]
        public bool NewPasswordIsOk => NewPasswordIsValid && _passwordNew == _passwordNewRepeat;

        public EnumControllerType Type
        {
            get => _type;
            set
            {
                if (_type != value)
                {
                    _type = value;
                    OnPropertyChanged(nameof(Type));
                }
            }
        }

        [JsonIgnore]
        public ControllerReference ControllerType
        {
            get => _controllerType;
            set
            {
                // The equality guard stops re-entry when AddCoreController assigns the same
                // reference it already holds.
                if (_controllerType != value)
                {
                    _controllerType = value;
                    // None leaves Type and the bus device untouched; any other value maps to its
                    // enum and swaps the device in place.
                    if (value != ControllerReference.None)
                    {
                        Type = value.ToEnum();
                        ChangeControllerType();
                    }
                    OnPropertyChanged(nameof(ControllerType));
                    // Availability depends on Type, which the block above may have changed, so
                    // bindings are told to re-read it.
                    OnPropertyChanged(nameof(MobileAppConfigurationAvailable));
                }
            }
        }

        public string Language
        {
            get => _language;
            set
            {
                if (_language != value)
                {
                    _language = value;
                    OnPropertyChanged(nameof(Language));
                }
            }
        }

        [JsonIgnore]
        public ImageSource Image
        {
            get => _image;
            set
            {
                if (!Equals(_image, value))
                {
                    _image = value;
                    OnPropertyChanged(nameof(Image));
                }
            }
        }

        /// <summary>
        /// False while no device is attached; otherwise the designer decides.
        /// </summary>
        public bool IsConfigured => welsariaDevice != null && BusDeviceDesigner.IsConfigured(welsariaDevice);

        public static IEnumerable<ControllerReference> GetAllTypes()
        {
            // Catalog localization FR offers Fellerlynk and Spacelynk; every other localization
            // offers Homelynk and Spacelynk.
            if (CountryCatalog.Instance.CatalogLocalization != AppSettings.CountryCode.FR)
            {
                return new List<ControllerReference> {ControllerReference.Homelynk, ControllerReference.Spacelynk};
            }
            return new List<ControllerReference> {ControllerReference.Fellerlynk, ControllerReference.Spacelynk};
        }

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static Dictionary<string, string> GetAllLanguages()
        {
            var dico = new Dictionary<string, string>();
            // Keys are the lowercased enum names, matching the lowercase form stored in Language.
            // A name with no resource entry maps to itself as its display text.
            foreach (var name in Enum.GetNames(typeof(ControllerLanguage)))
            {
                Resources.ControllerLanguage.ResourceManager.IgnoreCase = true;
                var content = Resources.ControllerLanguage.ResourceManager.GetString(name);
                if (content == null)
                {
                    content = name;
                }
                dico[name.ToLower()] = content;
            }
            return dico;
        }

        public MobileAppConfiguration MobileAppConfiguration { get; set; } = new MobileAppConfiguration();
        public ApiAccessSettings ApiAccessSettings { get; } = new ApiAccessSettings();
        public DateTimeConfiguration DateTimeConfiguration { get; } = new DateTimeConfiguration();
        public EthernetConfiguration EthernetConfiguration { get; } = new EthernetConfiguration();
        public ModbusConfiguration ModbusConfiguration { get; } = new ModbusConfiguration();
        public KnxConfiguration KnxConfiguration { get; } = new KnxConfiguration();

        public bool MobileAppConfigurationAvailable
        {
            get
            {
                // Either the catalog code or the customer country can qualify the project, but the
                // result is then true only for the Homelynk type. Example: catalog "IT" with a
                // Spacelynk gives false, and the same catalog with a Homelynk gives true.
                var customerCountry = ProjectManagerService.CurrentProject.Project.CustomerCountry;
                var catalog = ProjectManagerService.CurrentProject.Project.ProjectPreferences.Catalog;
                var result = false;
                if (catalog == "DE"
                    || catalog == "FR"
                    || catalog == "IT"
                    || catalog == "SE"
                    || catalog == "ES"
                    || customerCountry == AppSettings.CountryEnum.Belgium
                    || customerCountry == AppSettings.CountryEnum.Germany
                    || customerCountry == AppSettings.CountryEnum.Spain
                    || customerCountry == AppSettings.CountryEnum.France
                    || customerCountry == AppSettings.CountryEnum.Sweden)
                {
                    result = true;
                }
                return result && Type == EnumControllerType.Homelynk;
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Controller" /> class.
        ///     For DeferredDeserialization with JSON library.
        /// </summary>
        public Controller()
        {
            // default Data
            Password = "admin";
            // Makes the API settings share this controller's Ethernet configuration object instead
            // of keeping a separate one.
            ApiAccessSettings.EthernetConfiguration = EthernetConfiguration;
        }

        public Controller(ProjectTypeEnum projectType, Installation installation) : this()
        {
            // The type is set first; its setter calls ChangeControllerType, which returns at once
            // because no device exists yet.
            InitializeDefaultControllerType(projectType);
            AddCoreController();
            AddPowerSupply(installation);
            // Handlers are attached last, so the property changes made during setup neither mark
            // the device nor trigger a save.
            AddSubscriptions();
        }

        /// <summary>
        /// Each call attaches the handlers again, so a second call on the same instance makes every
        /// change save and mark twice. Accounts already in the collection get a per-account
        /// handler here; accounts added later get one when they are added.
        /// </summary>
        public void AddSubscriptions()
        {
            PropertyChanged += Configuration_PropertyChanged;
            MobileAppConfiguration.PropertyChanged += Configuration_PropertyChanged;
            DateTimeConfiguration.PropertyChanged += Configuration_PropertyChanged;
            EthernetConfiguration.PropertyChanged += Configuration_PropertyChanged;
            ModbusConfiguration.PropertyChanged += Configuration_PropertyChanged;
            KnxConfiguration.PropertyChanged += Configuration_PropertyChanged;
            ApiAccessSettings.PropertyChanged += Configuration_PropertyChanged;
            UserAccounts.CollectionChanged += UserAccounts_CollectionChanged;

            foreach (var user in _userAccounts)
            {
                user.PropertyChanged += Configuration_PropertyChanged;
            }
        }

        private static void AddPowerSupply(Installation installation)
        {
            // Looks up the one power-supply product with the fixed id in the DIN catalog.
            var catalogPowerSupply = CountryCatalog.Instance.CatalogDIN.FirstOrDefault(p => p.BusType == BusType.PowerSupply && p.ProductId == ControllerPowerSupplyProductId);
            if (catalogPowerSupply == null)
            {
                // On a missing product the error is logged and shown to the user, and no device is
                // created; the constructor still continues.
                logger.Error("Add controller power supply error : " + ControllerPowerSupplyProductId + " not found in catalog.");
                ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources.Resources_Controllers.txtErrorPowerSupply, true, Resources.Resources_Controllers.txtErrorTitle,
                    DialogButtons.OK, DialogIcon.Error, "", "");
                return;
            }
            // The power supply always goes into the installation's first building.
            var domain = installation.GetBuildings().First();
            DomainDesigner.CreateBusDevice(domain, catalogPowerSupply, "controller power supply");
            DomainDesigner.ModifyDomain(domain);
        }

        private void Configuration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs the configure-marking comparison first, so it happens even for properties that
            // are not saved.
            OnPropertyChanged(sender, e);

            // Plain PropertyChangedEventArgs carry no property type, so changed is null, the check
            // below fails and such events always save.
            var changed = e as PropertyChangedExEventArgs;
            // A change to a property that is not stored (marked JsonIgnore) is not saved.
            if (changed?.PropertyType.GetProperty(e.PropertyName)?.IsDefined(typeof(JsonIgnoreAttribute)) == true)
            {
                return;
            }

            // Saves the whole controller on each qualifying change; there is no batching.
            ControllerManager.Save(this);
        }

        private void UserAccounts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Handlers are moved from removed accounts to added ones, so edits inside any account
            // still reach the save path.
            if (e.OldItems != null)
            {
                foreach (UserAccount user in e.OldItems)
                {
                    user.PropertyChanged -= Configuration_PropertyChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (UserAccount user in e.NewItems)
                {
                    user.PropertyChanged += Configuration_PropertyChanged;
                }
            }
            // Raises a synthetic change typed as the collection. OnPropertyChanged has no branch
            // for that type, so the device is not marked. GetProperty("UserAccounts") on the
            // collection type finds nothing, so the change is not treated as ignored and the
            // controller is saved.
            Configuration_PropertyChanged(sender, new PropertyChangedExEventArgs(nameof(UserAccounts), typeof(ObservableCollection<UserAccount>)));
        }

        private void InitializeDefaultControllerType(ProjectTypeEnum projectType)
        {
            // Localization takes precedence over project type: an FR catalog gets Fellerlynk even
            // for a residential project.
            if (CountryCatalog.Instance.CatalogLocalization == AppSettings.CountryCode.FR)
            {
                ControllerType = ControllerReference.Fellerlynk;
            }
            else if (projectType == ProjectTypeEnum.Residential)
            {
                ControllerType = ControllerReference.Homelynk;
            }
            else
            {
                ControllerType = ControllerReference.Spacelynk;
            }
        }

        /// <summary>
        /// Only the first building is used to find or create the controller device.
        /// </summary>
        public void AddCoreController(bool replaceControllerType = false)
        {
            // Retrieving building to add controller
            var buildingDomain = InstallationDesigner.GetInstallation().GetBuildings().First();

            switch (Type)
            {
                case EnumControllerType.Homelynk:
                    ControllerType = ControllerReference.Homelynk;
                    // The product is the first Specific-bus catalog entry whose model contains the
                    // reference's model string. Assigning ControllerType here realigns it with
                    // Type.
                    controllerProduct = LibraryManager.Catalog.FirstOrDefault(p => p.BusType == BusType.Specific && p.Model.Contains(ControllerType.ToModel()));
                    break;
                case EnumControllerType.Spacelynk:
                    ControllerType = ControllerReference.Spacelynk;
                    controllerProduct = LibraryManager.Catalog.FirstOrDefault(p => p.BusType == BusType.Specific && p.Model.Contains(ControllerType.ToModel()));
                    break;
                case EnumControllerType.Fellerlynk:
                    ControllerType = ControllerReference.Fellerlynk;
                    controllerProduct = LibraryManager.Catalog.FirstOrDefault(p => p.BusType == BusType.Specific && p.Model.Contains(ControllerType.ToModel()));
                    break;
                default:
                    // An unknown type throws unless replaceControllerType is set; in that case the
                    // controller falls back to Homelynk.
                    if (!replaceControllerType)
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                    // Replace automatically controller with invalid type.
                    ControllerType = ControllerReference.Homelynk;
                    controllerProduct = LibraryManager.Catalog.FirstOrDefault(p => p.BusType == BusType.Specific && p.Model.Contains(ControllerType.ToModel()));
                    break;
            }

            // one version of controller is already on the bus.
            foreach (var device in buildingDomain.GetBusDevices(BusType.Specific))
            {
                welsariaDevice = device;
                break;
            }

            // else create a new one
            if (welsariaDevice != null)
            {
                UpdateControllerImage();
                return;
            }

            // Creating new controller
            if (controllerProduct != null)
            {
                // Init the name if necessary
                var name = _name ?? string.Empty;
                welsariaDevice = DomainDesigner.CreateBusDevice(buildingDomain, controllerProduct, name); 
                DomainDesigner.ModifyDomain(buildingDomain);
                UpdateControllerImage();
            }
            else
            {
                // Thrown when no catalog product matches the chosen type.
                throw new ArgumentNullException($"Controller of type {Type} not found in catalog.");
            }
        }

        public void RemoveCoreController()
        {
            // Retrieving building to remove controller
            var buildingDomain = InstallationDesigner.GetInstallation().GetBuildings().First();
            // Deletes the device that this instance holds from the first building.
            DomainDesigner.DeleteDevice(buildingDomain, welsariaDevice, true);
            // Clearing the reference is required: if no Specific device remains, AddCoreController
            // keeps a non-null welsariaDevice and returns early instead of creating a new device.
            welsariaDevice = null;
        }

        /// <summary>
        ///     Change Welsaria controller's type
        /// </summary>
        private void ChangeControllerType()
        {
            // Nothing to swap before a device exists, as during constructor setup.
            if (welsariaDevice == null)
            {
                return;
            }

            // The bus state is read before the delete and reapplied to the new device, so a type
            // change does not reset the device's configuration status.
            var state = welsariaDevice.BusState;
            RemoveCoreController();
            AddCoreController();
            BusDeviceDesigner.SetBusState(welsariaDevice, state, false);
            UpdateControllerImage();
        }

        /// <summary>
        /// A null product yields a null image path; otherwise the product's template reference
        /// supplies the image.
        /// </summary>
        private void UpdateControllerImage()
        {
            var productImage = controllerProduct?.References.First(r => r.IsTemplate).Image;
            Image = ProductImageHelper.LoadImage(productImage, false, ImageSize.Large, false);
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var toSet = false;
            // The stored configuration is the baseline: the device is marked only when the new
            // value differs from it. Reverting a value does not clear the mark here.
            var config = ControllerManager.ConfiguredController;
            if (e is PropertyChangedExEventArgs changed)
            {
                if (changed.PropertyType == typeof(Controller))
                {
                    switch (e.PropertyName)
                    {
                        case nameof(Type):
                            toSet = config.Type != Type;
                            break;
                        case nameof(Name):
                            // A rename is pushed onto the bus device itself, and the device is
                            // marked only when its name actually differed.
                            if (welsariaDevice != null && welsariaDevice.Name != _name)
                            {
                                welsariaDevice.Name = _name;
                                BusDeviceDesigner.ModifyDevice(welsariaDevice);
                                toSet = true;
                            }
                            break;
                        case nameof(Language):
                            toSet = config.Language != Language;
                            break;
                        case nameof(Password):
                            toSet = config.Password != Password;
                            break;
                        // Entering password-change mode or editing either new-password field marks
                        // the device only while the mode is on and NewPasswordIsOk holds.
                        case nameof(PasswordIsChanging)
                        : case nameof(PasswordNew)
                            : case nameof(PasswordNewRepeat):
                            toSet = PasswordIsChanging && NewPasswordIsOk;
                            break;
                    }
                }
                else if (changed.PropertyType == typeof(MobileAppConfiguration))
                {
                    // Cloud connectivity and automatic updates are the only mobile-app fields
                    // compared; other property names fall through with toSet still false.
                    switch (e.PropertyName)
                    {
                        case nameof(MobileAppConfiguration.CloudConnectivityEnabled):
                            toSet = config.MobileAppConfiguration.CloudConnectivityEnabled != MobileAppConfiguration.CloudConnectivityEnabled;
                            break;
                        case nameof(MobileAppConfiguration.AutomaticUpdatesEnabled):
                            toSet = config.MobileAppConfiguration.AutomaticUpdatesEnabled != MobileAppConfiguration.AutomaticUpdatesEnabled;
                            break;     
                    }
                }
                else if (changed.PropertyType == typeof(DateTimeConfiguration))
                {
                    switch (e.PropertyName)
                    {
                        case nameof(DateTimeConfiguration.Zone):
                            toSet = config.DateTimeConfiguration.Zone != DateTimeConfiguration.Zone;
                            break;
                    }
                }
                else if (changed.PropertyType == typeof(EthernetConfiguration))
                {
                    // Any differing Ethernet field from this list marks the device. Example: a
                    // configured gateway differing from the edited one sets toSet to true.
                    switch (e.PropertyName)
                    {
                        case nameof(EthernetConfiguration.Protocol):
                            toSet = config.EthernetConfiguration.Protocol != EthernetConfiguration.Protocol;
                            break;
                        case nameof(EthernetConfiguration.IPAddress):
                            toSet = config.EthernetConfiguration.IPAddress != EthernetConfiguration.IPAddress;
                            break;
                        case nameof(EthernetConfiguration.NetworkMask):
                            toSet = config.EthernetConfiguration.NetworkMask != EthernetConfiguration.NetworkMask;
                            break;
                        case nameof(EthernetConfiguration.GatewayIP):
                            toSet = config.EthernetConfiguration.GatewayIP != EthernetConfiguration.GatewayIP;
                            break;
                        case nameof(EthernetConfiguration.Dns1):
                            toSet = config.EthernetConfiguration.Dns1 != EthernetConfiguration.Dns1;
                            break;
                        case nameof(EthernetConfiguration.Dns2):
                            toSet = config.EthernetConfiguration.Dns2 != EthernetConfiguration.Dns2;
                            break;
                    }
                }
                else if (changed.PropertyType == typeof(KnxConfiguration))
                {
                    switch (e.PropertyName)
                    {
                        case nameof(KnxConfiguration.KnxAddress):
                            toSet = config.KnxConfiguration.KnxAddress != KnxConfiguration.KnxAddress;
                            break;
                    }
                }
                else if (changed.PropertyType == typeof(UserAccount))
                {
                    switch (e.PropertyName)
                    {
                        // Account edits always mark the device, with no comparison against the
                        // stored accounts.
                        case nameof(UserAccount.UserName):
                        case nameof(UserAccount.Password):
                        case nameof(UserAccount.RepeatPassword):
                            toSet = true;
                            break;
                    }
                }
            }

            if (toSet)
            {
                // Reached only when one of the branches above found a difference.
                BusDeviceDesigner.SetBusState(welsariaDevice, BusDeviceBusState.ToConfigure, false);
            }
        }

        #region Implementation of IDataErrorInfo

        /// <summary>
        /// Null reports no object-level error; validation happens per field through the indexer.
        /// </summary>
        [JsonIgnore]
        public string Error => null;

        #region Managing the Administrator Account password
        /// <summary>
        /// Set as a side effect of the indexer, giving views message text for the current password.
        /// </summary>
        [JsonIgnore]
        public string MessagePassword {
            get => _messagePassword;
            set
            {
                if (_messagePassword != value)
                {
                    _messagePassword = value;
                    OnPropertyChanged(nameof(MessagePassword));
                }
            }
        }

        [JsonIgnore]
        public string MessagePasswordNew {
            get => _messagePasswordNew;
            set
            {
                if (_messagePasswordNew != value)
                {
                    _messagePasswordNew = value;
                    OnPropertyChanged(nameof(MessagePasswordNew));
                }
            }
        }

        [JsonIgnore]
        public string MessagePasswordNewRepeat {
            get => _messagePasswordNewRepeat;
            set
            {
                if (_messagePasswordNewRepeat != value)
                {
                    _messagePasswordNewRepeat = value;
                    OnPropertyChanged(nameof(MessagePasswordNewRepeat));
                }
            }
        }

        /// <summary>
        /// Message fields start empty, meaning no error is shown until validation runs.
        /// </summary>
        private string _messagePassword = string.Empty;

        private string _messagePasswordNew = string.Empty;

        private string _messagePasswordNewRepeat = string.Empty;
        #endregion

        /// <summary>
        /// Each lookup also refreshes the matching Message property as a side effect.
        /// </summary>
        public string this[string columnName] => DataInfoError(columnName);

        /// <summary>
        /// Static, so an in-progress new password is shared across all Controller instances.
        /// </summary>
        private static string _passwordNew = string.Empty;

        private static string _passwordNewRepeat = string.Empty;

        private string DataInfoError(string columnName)
        {
            var result = string.Empty;
            switch (columnName)
            {
                // The current password gets a fixed weak-password text, whereas the new password
                // below gets the helper's own error message.
                case "Password":
                    var adminPassword = new PasswordHelper().AdminPasswordCheck(Password);
                    if (adminPassword.ErrorCode != PasswordValiationCode.Ok)
                    {
                        result = Resources_Preferences.txtPasswordWeak;
                        MessagePassword = result;
                    }
                    else
                    {
                        result = string.Empty;
                        MessagePassword = string.Empty;
                    }
                    break;
                case "PasswordNew":
                    var newPassword = new PasswordHelper().AdminPasswordCheck(PasswordNew);
                    if (newPassword.ErrorCode != PasswordValiationCode.Ok)
                    {
                        result = newPassword.ErrorMessage;
                        MessagePasswordNew = result;
                    }
                    else
                    {
                        result= string.Empty;
                        MessagePasswordNew = string.Empty;
                    }
                    break;
                case "PasswordNewRepeat":
                    // Compares the repeat with the new value; a mismatch returns the
                    // different-passwords text and stores it in MessagePasswordNewRepeat.
                    if (!PasswordNewRepeat.Equals(PasswordNew))
                    {
                        result = Resources_Preferences.txtDifferentPasswords;
                        MessagePasswordNewRepeat = result;
                    }
                    else
                    {
                        MessagePasswordNewRepeat = string.Empty;
                    }
                    break;
            }

            // Column names not listed return an empty string, which IDataErrorInfo treats as no
            // error.
            return result;
        }
        #endregion
    }
}
