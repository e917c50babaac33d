/*
 * Models one floor plan in the design editor: its plan image, its zones (each may hold subzones),
 * the products placed on it (bus devices and power devices) and the link cards drawn between
 * product channels. Every structural change goes through the core model via DomainDesigner,
 * DeviceDesigner and LinkDesigner, so the view model collections and the stored project stay in
 * step. The constructor reads the core floor and its saved view settings, then attaches a handler
 * that saves those settings again whenever zoom, offsets or opacities change. Zone creation, moves
 * and resizes all pass through RepositionZoneIfPossible. That method checks the nesting rules,
 * then moves products, subzones and link nodes between the floor and its zones before it applies
 * the new geometry. Device drops, moves and removals place each product in the zone or subzone
 * under the point, or on the floor, and a two-second one-shot timer briefly highlights the icons
 * involved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Media.Imaging;
using JaldeMex.Omega.AppPreferences;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Controls.Catalog;
using JaldeMex.Omega.Common.Controls.Parameters;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Modules.Import;
using JaldeMex.Omega.Services.AppSettings;
using JaldeMex.Omega.Services.Controllers;
using JaldeMex.Omega.Services.KnxTopology;
using JaldeMex.Omega.Services.ProjectManagement;
using JaldeMex.Omega.Services.ProjectManagement.UiState;
using JaldeMex.Omega.UI.Design.OmegaProduct;
using JaldeMex.Omega.UI.Design.Resources;
using JaldeMex.Omega.UI.Design.Solution;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.ChannelTypes;
using Welsaria.Omega.Core.Library.Preset;
using Welsaria.Omega.Core.Library.Products;
using Welsaria.Omega.Core.Model;
using Welsaria.Omega.Core.Design;
using ProductViewModel = JaldeMex.Omega.UI.Design.OmegaProduct.ProductViewModel;
using ChannelViewModel = JaldeMex.Omega.UI.Design.OmegaProduct.ChannelViewModel;
using LinkViewModel = JaldeMex.Omega.UI.Design.OmegaProduct.LinkViewModel;
using NLog;
using JaldeMex.Omega.CommonProtocol;


namespace JaldeMex.Omega.UI.Design.Domains
{
    public class FloorViewModel : NotifyPropertyChangedBase, IDisposable
    {
        #region Properties

        /// <summary>
        /// Shared logger for floor extraction failures, unknown product types and failed link
        /// deletions.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private string name;
        /// <summary>
        /// Notifies only on a real change; InitFloorProperties sets it from the core floor during
        /// construction.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private int id;
        /// <summary>
        /// Mirrors the core floor's Id; the saved view-state blob is keyed by floor.Id read
        /// directly, not by this property.
        /// </summary>
        public int Id
        {
            get { return id; }
            set
            {
                if (id != value)
                {
                    id = value;
                    OnPropertyChanged("Id");
                }
            }
        }

        private string description;
        public string Description
        {
            get { return description; }
            set
            {
                if (description != value)
                {
                    description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        private BitmapImage plan;
        /// <summary>
        /// Holds the decoded floor image; MoveDevice uses its PixelWidth and PixelHeight as the
        /// bounds a dragged device must stay within.
        /// </summary>
        public BitmapImage Plan
        {
            get { return plan; }
            set
            {
                if (!Equals(plan, value))
                {
                    plan = value;
                    OnPropertyChanged("Plan");
                }
            }
        }

        private Domain floor;
        /// <summary>
        /// Unlike the other setters, this one notifies even when the same domain is assigned again.
        /// Most methods here read the backing field floor directly, so assigning a new domain also
        /// changes what they act on, while Name, Id and Plan keep their old values.
        /// </summary>
        public Domain Floor
        {
            get { return floor; }
            set
            {
                floor = value;
                OnPropertyChanged("Floor");
            }
        }

        private IList<SelectableItem> selectedItems = new List<SelectableItem>();
        /// <summary>
        /// Starts as an empty list so selection calls work before anything is picked;
        /// UpdateSelectedItemOnFloor adds and removes entries and UnselectItems empties it.
        /// </summary>
        public IList<SelectableItem> SelectedItems
        {
            get
            {
                return selectedItems;
            }
            set
            {
                if (!Equals(selectedItems, value))
                {
                    selectedItems = value;
                    OnPropertyChanged("SelectedItems");
                }
            }
        }

        private ObservableCollection<ZoneViewModel> _zones;
        /// <summary>
        /// Holds top-level zones only, while subzones live in each zone's SubZones. Hierarchy
        /// changes edit the _zones field directly, so they raise collection events but no Zones
        /// property change; only UpdateProductsAndLinks and Dispose replace the whole collection.
        /// </summary>
        public ObservableCollection<ZoneViewModel> Zones
        {
            get { return _zones; }
            set
            {
                if (!Equals(_zones, value))
                {
                    _zones = value;
                    OnPropertyChanged("Zones");
                }
            }
        }

        private ZoneViewModel selectedZone;
        /// <summary>
        /// Set by UpdateSelectedItemOnFloor when a zone is clicked and cleared by DeleteZone after
        /// a top-level zone is removed.
        /// </summary>
        public ZoneViewModel SelectedZone
        {
            get { return selectedZone; }
            set
            {
                if (selectedZone != value)
                {
                    selectedZone = value;
                    OnPropertyChanged("SelectedZone");
                }
            }
        }

        private ObservableCollection<ProductViewModel> products;
        /// <summary>
        /// Holds products placed directly on the floor, with no parent zone; products inside zones
        /// are held by those zones, and GetAllProducts merges all three levels.
        /// </summary>
        public ObservableCollection<ProductViewModel> Products
        {
            get { return products; }
            set
            {
                if (products != value)
                {
                    products = value;
                    OnPropertyChanged("Products");
                }
            }
        }

        private ProductViewModel selectedProduct;
        /// <summary>
        /// Set by UpdateSelectedItemOnFloor when the clicked item is a product; that method then
        /// uses it to find the links touching the selected device.
        /// </summary>
        public ProductViewModel SelectedProduct
        {
            get { return selectedProduct; }
            set
            {
                if (selectedProduct != value)
                {
                    selectedProduct = value;
                    OnPropertyChanged("SelectedProduct");
                }
            }
        }

        private ObservableCollection<LinkViewModel> links;
        /// <summary>
        /// Link cards shown on this floor; cleared and rebuilt by UpdateProductsAndLinks, extended
        /// by CreateZoneForSolution, and shrunk by RemoveLinkMember.
        /// </summary>
        public ObservableCollection<LinkViewModel> Links
        {
            get { return links; }
            set
            {
                if (links != value)
                {
                    links = value;
                    OnPropertyChanged("Links");
                }
            }
        }

        private LinkViewModel selectedLink;
        /// <summary>
        /// Assigned by UpdateSelectedLinkMember and reset to null by UnSelectAllLink and
        /// RemoveLinkMember.
        /// </summary>
        public LinkViewModel SelectedLink
        {
            get { return selectedLink; }
            set
            {
                if (selectedLink != value)
                {
                    selectedLink = value;
                    OnPropertyChanged("SelectedLink");
                }
            }
        }

        private ChannelViewModel selectedLinkMember;
        /// <summary>
        /// The channel picked inside the selected link; UpdateSelectedLinkMember falls back to the
        /// link's first member when no channel is given.
        /// </summary>
        public ChannelViewModel SelectedLinkMember
        {
            get { return selectedLinkMember; }
            set
            {
                if (selectedLinkMember != value)
                {
                    selectedLinkMember = value;
                    OnPropertyChanged("SelectedLinkMember");
                }
            }
        }

        /// <summary>
        /// Floor opacity kept in the saved view state; GetFloorUiState defaults it to 70, and
        /// UpdateSelectedItemOnFloor compares it with 100, so it works on a 0 to 100 scale.
        /// </summary>
        private double selectedOpacityForFloor;

        public double SelectedOpacityForFloor
        {
            get { return selectedOpacityForFloor; }
            set
            {
                if (selectedOpacityForFloor != value)
                {
                    selectedOpacityForFloor = value;
                    OnPropertyChanged("SelectedOpacityForFloor");
                }
            }
        }

        /// <summary>
        /// Opacity applied to every link card. A change is saved and pushed to all links by
        /// FloorViewModel_PropertyChanged, and UnSelectAllLink resets any link that drifted from
        /// it.
        /// </summary>
        private double selectedLinkOpacityForFloor;

        public double SelectedLinkOpacityForFloor
        {
            get { return selectedLinkOpacityForFloor; }
            set
            {
                if (selectedLinkOpacityForFloor != value)
                {
                    selectedLinkOpacityForFloor = value;
                    OnPropertyChanged("SelectedLinkOpacityForFloor");
                }
            }
        }

        private double zoom;
        /// <summary>
        /// Changes under 0.001 are ignored. For example, setting 1.0005 when the zoom is 1.0 raises
        /// no notification and does not save the view state again.
        /// </summary>
        public double Zoom
        {
            get { return zoom; }
            set
            {
                if (Math.Abs(zoom - value) > 0.001)
                {
                    zoom = value;
                    OnPropertyChanged("Zoom");
                }
            }
        }

        private double horizontalOffset;
        /// <summary>
        /// Compared with Equals, so any difference at all, however small, raises a notification and
        /// saves the view state.
        /// </summary>
        public double HorizontalOffset
        {
            get { return horizontalOffset; }
            set
            {
                if (!horizontalOffset.Equals(value))
                {
                    horizontalOffset = value;
                    OnPropertyChanged("HorizontalOffset");
                }
            }
        }

        private double verticalOffset;
        /// <summary>
        /// Same exact comparison as HorizontalOffset; every distinct value triggers a save of the
        /// floor view state.
        /// </summary>
        public double VerticalOffset
        {
            get { return verticalOffset; }
            set
            {
                if (!verticalOffset.Equals(value))
                {
                    verticalOffset = value;
                    OnPropertyChanged("VerticalOffset");
                }
            }
        }

        /// <summary>
        /// Starts from the constructor argument and is forced to true by GetFloorUiState when no
        /// view state has been saved for this floor.
        /// </summary>
        public bool IsNewPlan { get; set; }

        /// <summary>
        /// Copied into ShowName of each zone, subzone and product view model created here; being an
        /// auto-property, changing it later does not touch those already built.
        /// </summary>
        public bool ShowNames { get; set; }

        /// the reference to current project model
        private readonly OmegaProject omegaProject;

        /// <summary>
        /// The product most recently passed to MoveDevice; the highlight helpers change its shadow
        /// and opacity.
        /// </summary>
        private ProductViewModel existingProduct;

        /// <summary>
        /// A one-shot System.Timers.Timer that CreateShadowTimer replaces for each highlight; its
        /// Elapsed handler restores the icons.
        /// </summary>
        private Timer shadowTimer;

        /// <summary>
        /// Created on first use; each highlight appends the product it changed, and Timer_Elapsed
        /// resets every entry to no shadow and full opacity.
        /// </summary>
        private List<ProductViewModel> alteredProducts;

        /// <summary>
        /// The product last dropped into a zone by AddDeviceToMap; its shadow is switched on
        /// whenever a highlight starts and off when the timer fires.
        /// </summary>
        private ProductViewModel addedProduct;

        #endregion

        #region Constructor

        /// <summary>
        /// The order of steps matters. The collections exist before InitFloorProperties and
        /// GetFloorUiState run, and the PropertyChanged handler is attached last, so the zoom,
        /// offsets and opacities restored from the saved state are not written straight back to
        /// storage.
        /// </summary>
        public FloorViewModel(Domain domFloor, OmegaProject omegaProject, bool newPlan = false)
        {
            this.omegaProject = omegaProject;

            _zones = new ObservableCollection<ZoneViewModel>();
            Products = new ObservableCollection<ProductViewModel>();
            Links = new ObservableCollection<LinkViewModel>();
            floor = domFloor;
            IsNewPlan = newPlan;
            InitFloorProperties();
            GetFloorUiState();
            PropertyChanged += FloorViewModel_PropertyChanged;
        }

        private void InitFloorProperties()
        {
            if (floor != null)
            {
                try
                {
                    Name = floor.Name;
                    Id = floor.Id;
                    Description = floor.Description;
                    // Writes the field rather than the property, so no Plan notification is raised
                    // during construction.
                    plan = Import.ByteArrayToBitmapImage(floor.GetImage());
                }
                catch (Exception e)
                {
                    // A failure reading the core floor, including decoding the image, is logged
                    // and shown in a modal error. Properties assigned before the failure keep
                    // their values, and construction continues.
                    logger.Error(e);
                    ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow,
                                                      Resources_Design.msgDatabaseExtractionFloorError,
                                                      true,
                                                      Resources_Design.tittleDatabaseExtractionError,
                                                      DialogButtons.Ok,
                                                      DialogIcon.Error);
                }
            }
        }

        /// <summary>
        /// Each of the five view-state properties triggers a full save on its own, so restoring
        /// them one by one would cause five writes if this handler were already attached.
        /// </summary>
        private void FloorViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(HorizontalOffset) ||
                e.PropertyName == nameof(VerticalOffset) ||
                e.PropertyName == nameof(SelectedOpacityForFloor) ||
                e.PropertyName == nameof(SelectedLinkOpacityForFloor) ||
                e.PropertyName == nameof(Zoom))
            {
                SetFloorUiState();
            }

            if (e.PropertyName == nameof(SelectedLinkOpacityForFloor))
            {
                //Update Opacity on Offscreen links only and not the offscreen channels
                Links.ToList().ForEach(l => l.Opacity = SelectedLinkOpacityForFloor);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Public method to Update Products, Zones and Links ViewModels on the floor from Database
        /// </summary>
        public void UpdateProductsAndLinks()
        {
            // Wall-clock timing printed to the console, for diagnostics only.
            var stopWatch = Stopwatch.StartNew();

            //Don't call a subMethode becauce this method may be de called from SceneDisplayer when Display a scene with showLink and has link
            UpdateFloorProducts();
            // Zones are collected into a fresh collection and assigned in one step at the end, so
            // bindings see a single Zones replacement instead of one event per zone.
            var zones = new ObservableCollection<ZoneViewModel>();

            // Links are emptied before the zones reload; InitializeLinks runs only after every
            // zone and subzone has loaded its products, so it receives the complete product set.
            Links.Clear();
            if (floor.GetChildren().Count != 0)
            {
                // Only Zone children of the floor and SubZone children of those zones are loaded;
                // other domain types and deeper levels are skipped.
                foreach (var domain in floor.GetChildren())
                {
                    // 1 - Update Zones ViewModels
                    if (domain.DomainType == DomainType.Zone)
                    {
                        var currentZone = new ZoneViewModel(domain)
                        {
                            ShowName = ShowNames
                        };

                        //Update products and Links in Zone
                        currentZone.UpdateZone(this, false);
                        zones.Add(currentZone);

                        //2 - Update SubZones and Products ViewModels
                        foreach (var subDomain in domain.GetChildren())
                        {
                            if (subDomain.DomainType == DomainType.SubZone)
                            {
                                // Each subzone keeps a reference to its parent zone; MoveDevice
                                // and LiberateProductsThatAreNoLongerIncluded rely on it to move
                                // products up a level.
                                var currentSubZone = new ZoneViewModel(subDomain) { ParentZone = currentZone, ShowName = ShowNames };
                                //Update products and Links in Subzone
                                currentSubZone.UpdateZone(this, false);
                                currentZone.SubZones.Add(currentSubZone);
                            }
                        }
                    }
                }
            }
            // A new collection instance, so the setter always raises a Zones notification here.
            Zones = zones;

            InitializeLinks();

            stopWatch.Stop();
            Console.WriteLine("== FloorVM.UpdateProductsAndLinks for {0}: {1} ms", Name, stopWatch.ElapsedMilliseconds);
        }

        private void InitializeLinks()
        {
            // Passes the core floor, every product from all three levels and a one-element list
            // holding this floor.
            LinkHelper.InitializeLinks(this.floor, GetAllProducts(), new List<FloorViewModel>() { this });
        }

        /// <summary>
        /// Get All products from the floor, potentially zone and subzone
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<ProductViewModel> GetAllProducts()
        {
            // Starts from the Products collection itself, so with no zones the returned instance
            // is the floor's own Products, and changes to it change the floor. Each Union builds a
            // new collection and drops duplicates using the product type's default equality.
            // Example: 2 floor products, 3 in a zone and 1 in its subzone give a new collection of
            // 6.
            var allProducts = Products;
            foreach (var zone in Zones)
            {
                allProducts = new ObservableCollection<ProductViewModel>(allProducts.Union(zone.Products));
                foreach (var subZone in zone.SubZones)
                {
                    allProducts = new ObservableCollection<ProductViewModel>(allProducts.Union(subZone.Products));
                }
            }
            return allProducts;
        }

        /// <summary>
        /// Called only when initializing a floor
        /// </summary>
        private void UpdateFloorProducts()
        {
            //Update products on the representation from core data products
            Products.Clear();

            // Bus devices become DeviceProduct entries and power devices LoadProduct entries, all
            // with no zone parent. GetBusDevices also returns the devices of the zones, which the
            // zones load themselves, so only the floor's own are taken.
            if (floor.GetBusDevices().Count > 0)
            {
                foreach (var busDevice in floor.GetBusDevices().Where(d => d.Domain == floor))
                {
                    var currentProduct = new ProductViewModel()
                    {
                        ShowName = ShowNames
                    };
                    currentProduct.UpdateProductFromCore(busDevice, ProductType.DeviceProduct, floor);
                    Products.Add(currentProduct);
                }
            }
            if (floor.GetPowerDevices().Count > 0)
            {
                foreach (var powerDevice in floor.GetPowerDevices().Where(d => d.Domain == floor))
                {
                    var currentProduct = new ProductViewModel()
                    {
                        ShowName = ShowNames
                    };
                    currentProduct.UpdateProductFromCore(powerDevice, ProductType.LoadProduct, floor);
                    Products.Add(currentProduct);
                }
            }
        }
        #endregion

        #region Zones

        #region Add, Move, Resize Zones

        /// <summary>
        /// Add a new zone to the floor.
        /// </summary>
        /// <param name="x">X coordinates</param>
        /// <param name="y">Y coordinates</param>
        /// <param name="width">Zone width</param>
        /// <param name="height">Zone height</param>
        /// <returns>The View</returns>
        public ZoneViewModel AddNewZone(double x, double y, double width, double height)
        {
            // Builds the corners clockwise from the top-left (x, y). For x = 10, y = 20, width =
            // 30 and height = 40 the points are (10,20), (40,20), (40,60) and (10,60).
            var points = new List<Point>
                         {
                             new Point(x, y),
                             new Point(x + width, y),
                             new Point(x + width, y + height),
                             new Point(x, y + height)
                         };
            return AddNewZone(x, y, width, height, points, ZoneShapeType.Rectangle);
        }

        public ZoneViewModel AddNewZone(IList<Point> points)
        {
            // Polygon zones are defined by their points only; the zero x, y, width and height are
            // ignored by PerformActualZoneReposition for polygons.
            return AddNewZone(0, 0, 0, 0, points, ZoneShapeType.Polygon);
        }

        /// <summary>
        /// The core zone is created first so the view model gets an Id and a Zone. If placement is
        /// rejected, that core child is deleted again and null is returned, so the floor is left
        /// unchanged.
        /// </summary>
        private ZoneViewModel AddNewZone(double x, double y, double width, double height, IList<Point> points, ZoneShapeType shape, bool fromCopy = false)
        {
            /* Create Zone */
            var coreZone = DomainDesigner.CreateChild(Floor, "zone", null);

            var zoneVM = new ZoneViewModel
            {
                ShapeType = shape,
                IsSelected = true,
                CanEdit = true,
                Name = "zone",
                Id = coreZone.Id,
                Zone = coreZone,
                ShowName = ShowNames
            };

            // The displacement is zero for a new zone, so nothing is shifted. Unless this is a
            // copy, top-level zones, floor products and products of other zones that fall inside
            // the shape are still absorbed into it.
            if (RepositionZoneIfPossible(zoneVM, x, y, width, height, points, 0, 0, fromCopy))
            {
                // The name is computed after placement so ComputeNextZoneName sees the zone's
                // final type and, for a subzone, its parent.
                zoneVM.UpdateAndSaveName(ComputeNextZoneName(zoneVM));

                UpdateSelectedItemOnFloor(zoneVM, null);

                // Creating a zone clears the one-time create-zone-first flag, so AddDeviceToMap no
                // longer shows that warning.
                if (omegaProject.Project.CreateZoneFirstWarning)
                {
                    omegaProject.Project.CreateZoneFirstWarning = false;
                }
                return zoneVM;
            }
            DomainDesigner.DeleteChild(Floor, coreZone);

            return null;
        }

        /// <summary>
        /// Get the next Zone or SubZone name.
        /// </summary>
        /// <param name="newZone">Zone</param>
        /// <param name="currentName">Zone current name</param>
        /// <returns>The name</returns>
        public string ComputeNextZoneName(ZoneViewModel newZone, string currentName = "")
        {
            decimal idx = decimal.One;
            string zoneName = "";

            // Only siblings are counted: the top-level zones for a Zone, or the parent zone's
            // subzones for a SubZone. From each sibling the first run of digits is read, and the
            // result is one more than the highest number among siblings with the default prefix,
            // or 1 when none match.
            switch (newZone.Type)
            {
                case ZoneType.Zone:
                    foreach (var p in Zones)
                    {
                        var res = decimal.TryParse(Regex.Match(p.Name, @"\d+").Value, out decimal convertedNumber);
                        // Gaps are not reused: siblings numbered 1 and 3 give 4. A name without
                        // digits fails TryParse and is ignored.
                        if (p.Name.StartsWith(Resources_Design.defaultRoomName) & res && convertedNumber >= idx)
                        {
                            idx = convertedNumber + decimal.One;
                        }
                    }
                    zoneName = Resources_Design.defaultRoomName + " " + idx;

                    break;

                case ZoneType.SubZone:
                    // A custom name is kept when a zone becomes a subzone. Only an empty name, or
                    // one made of the default room name, a space and a number, is replaced by the
                    // next default subzone name. For example, a plain name such as Kitchen
                    // survives unchanged.
                    if (currentName != "" && !new Regex("^" + Resources_Design.defaultRoomName + @"\s\d+$").Match(currentName).Success)
                    {
                        return currentName;
                    }
                    else
                    {
                        // This path dereferences ParentZone, so a SubZone must already be attached
                        // to its parent before it is named.
                        foreach (var p in newZone.ParentZone.SubZones)
                        {
                            var res = decimal.TryParse(Regex.Match(p.Name, @"\d+").Value, out decimal convertedNumber);
                            if (p.Name.StartsWith(Resources_Design.defaultZoneName) & res && convertedNumber >= idx)
                            {
                                idx = convertedNumber + decimal.One;
                            }
                        }

                        zoneName = Resources_Design.defaultZoneName + " " + idx;
                    }

                    break;
            }

            // Any other zone type falls through with an empty name.
            return zoneName;
        }

        public string ComputeNextProductName(string category)
        {
            // A null category becomes empty, and then every product name passes the StartsWith
            // test below.
            if (category == null) category = string.Empty;

            int num = 1;
            string name = category + " 1";

            // copie de la collection des devices contenus dans le floor
            var products = Products.ToList();

            //on ajoute les devices des Zones et subzones
            if (Zones != null)
            {
                foreach (var zone in Zones)
                {
                    products.AddRange(zone.Products);
                    if (zone.SubZones != null)
                    {
                        foreach (ZoneViewModel subZone in zone.SubZones)
                        {
                            products.AddRange(subZone.Products);
                        }
                    }
                }
            }

            foreach (ProductViewModel p in products)
            {
                if (p.Name != null)
                {
                    // The number is the last space-separated token, and the prefix test is plain
                    // StartsWith. With Dimmer 1 and Dimmer 4 present, the category Dimmer yields
                    // Dimmer 5; a product named Dimmers 7 also matches and would push the result
                    // to Dimmer 8.
                    if (p.Name.StartsWith(category) && int.TryParse(p.Name.Split(' ').Last(), out int number) && number >= num)
                    {
                        num = number + 1;
                        name = category + " " + num;
                    }
                }
                else
                {
                    // A nameless product sets the result to device, but any later matching product
                    // in the scan replaces it with the numbered name again.
                    name = "device";
                }
            }

            return name;
        }

        /// <summary>
        /// Every point is shifted by the displacement; x and y matter only for rectangles, and
        /// polygons get zero (default) because their geometry comes from the points. Example: a
        /// rectangle at (10,10) moved by (5,-2) is checked at (15,8) with its size unchanged.
        /// </summary>
        public bool MoveZoneIfPossible(ZoneViewModel zone, double displacementX, double displacementY, bool fromCopy = false, bool moveZoneContent = true)
        {
            var futurePoints = new List<Point>();

            foreach (var p in zone.Points)
            {
                futurePoints.Add(new Point(p.X + displacementX, p.Y + displacementY));
            }

            double x = zone.ShapeType == ZoneShapeType.Rectangle ? zone.X + displacementX : default;
            double y = zone.ShapeType == ZoneShapeType.Rectangle ? zone.Y + displacementY : default;

            return RepositionZoneIfPossible(zone, x, y, zone.Width, zone.Height, futurePoints, displacementX, displacementY, fromCopy, moveZoneContent);
        }

        public bool ResizeZoneIfPossible(ZoneViewModel zone, IList<Point> points)
        {
            // Zero displacement means no content is shifted, and IsRepositionPossible also makes
            // sure the new outline does not cross any of the zone's own subzones.
            return RepositionZoneIfPossible(zone, 0, 0, 0, 0, points, 0, 0);
        }

        public bool ResizeZoneIfPossible(ZoneViewModel zone, double x, double y, double width, double height)
        {
            // Same clockwise corner order as AddNewZone, so rectangle resizes and creations
            // produce matching point lists.
            var points = new List<Point>
                         {
                             new Point(x, y),
                             new Point(x + width, y),
                             new Point(x + width, y + height),
                             new Point(x, y + height)
                         };

            return RepositionZoneIfPossible(zone, x, y, width, height, points, 0, 0);
        }

        /// <summary>
        /// Re position the zone with new x, y, width and height computed for a new rotation with a creation or modification of current rotation
        /// </summary>
        /// <param name="zone">zone to rotate</param>
        /// <param name="x">new x coordinate</param>
        /// <param name="y">new y coordinate</param>
        /// <param name="width">new width</param>
        /// <param name="height">new </param>
        /// <returns></returns>
        private bool RepositionZoneIfPossible(ZoneViewModel zone,
                                              double x,
                                              double y,
                                              double width,
                                              double height,
                                              IList<Point> points,
                                              double displacementX,
                                              double displacementY,
                                              bool fromCopy = false, bool moveZoneContent = true)
        {
            // A copy skips validation and is always accepted; otherwise IsRepositionPossible
            // decides, and nothing changes when it refuses.
            bool toRepos = fromCopy;

            if (!fromCopy)
            {
                toRepos = IsRepositionPossible(zone, points, displacementX, displacementY);
            }

            if (toRepos)
            {
                // With moveZoneContent false, only the zone's own geometry is updated; products,
                // subzones and links stay where they are.
                if (moveZoneContent)
                {
                    // Shifting content first means the products and subzones carried along already
                    // sit inside the new points, so the liberate steps below do not push them out.
                    // Absorbing comes before liberating, and the zone's own parent is settled last
                    // with the final points.
                    CompensateProductsForOriginDisplacement(zone, displacementX, displacementY);
                    CompensateSubZonesForOriginDisplacement(zone, displacementX, displacementY);

                    //block called when not fromCopy
                    if (!fromCopy)
                    {
                        // Link nodes are picked using the zone's stored outline, which still holds
                        // the old position, so this must run before PerformActualZoneReposition.
                        CompensateLinkNodesForOriginDisplacement(zone, displacementX, displacementY);

                        IncorporateFloorLevelZonesAsSubZones(zone, points);
                        IncorporateProductsIncludedInZone(zone, points);

                        LiberateProductsThatAreNoLongerIncluded(zone, points);
                        LiberateSubZonesThatAreNoLongerIncluded(zone, points);

                        UpdateZoneHierarchy(zone, points);
                    }
                }

                // Geometry is applied last; every containment test above uses the points argument,
                // not the zone's stored shape.
                PerformActualZoneReposition(zone, x, y, width, height, points);
            }

            return toRepos;
        }

        private bool IsRepositionPossible(ZoneViewModel zone, IList<Point> points, double displacementX, double displacementY)
        {
            // Both outputs are null only when the new shape crosses another top-level zone's
            // outline, and then the change is refused.
            FindCandidateForParentDomain(zone, points, out var parentFloor, out var parentZone);

            if (parentFloor == null && parentZone == null)
            {
                return false;
            }

            // Placing on the floor may turn zones into subzones, so the two-level rules are
            // checked there.
            if (parentFloor != null)
            {
                if (!IsRepositionPossibleOnFloor(zone, points, displacementX, displacementY))
                {
                    return false;
                }
            }

            // Placing inside a zone makes this zone a subzone, which has its own rules.
            if (parentZone != null)
            {
                if (!IsRepositionPossibleInZone(zone, points, parentZone))
                {
                    return false;
                }
            }

            // A pure resize (zero displacement) leaves the subzones in place, so the new outline
            // must not cross any of them. A move carries them along, so no such check is needed.
            if (displacementX == 0 && displacementY == 0)
            {
                foreach (var sz in zone.SubZones)
                {
                    if (DesignZoneHelper.PointCollectionsOverlap(points, sz.Points))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Zones whose first point falls inside the new shape would become subzones. If any of them
        /// already has subzones, a third level would appear, so the change is refused. Those zones
        /// must also be disjoint from the moving zone's own subzones after they are shifted by the
        /// displacement.
        /// </summary>
        private bool IsRepositionPossibleOnFloor(ZoneViewModel zone, IList<Point> points, double displacementX, double displacementY)
        {
            var existingSubZones = FindFutureSubZones(zone, points);

            foreach (var susz in existingSubZones)
            {
                if (susz.SubZones.Any())
                {
                    return false;
                }
            }

            if (!DesignZoneHelper.AreAreaSetsEntirelyDisjoint(existingSubZones.Select(fsz => fsz.Points),
                                                              DesignZoneHelper.MassTranslate(zone.SubZones.Select(sz => sz.Points), displacementX, displacementY)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A zone with subzones cannot itself become a subzone, which keeps nesting at two levels.
        /// The zone is excluded from its future siblings, so a subzone resized within its current
        /// parent is not compared with itself.
        /// </summary>
        private static bool IsRepositionPossibleInZone(ZoneViewModel zone, IList<Point> points, ZoneViewModel futureParentZone)
        {
            if (zone.SubZones.Any())
            {
                return false;
            }

            if (!DesignZoneHelper.AreAreaSetsEntirelyDisjoint(futureParentZone.SubZones.Where(sz => sz != zone).Select(sz => sz.Points),
                                                              new[] { points }))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Examines top-level zones in collection order. The first one whose outline crosses the
        /// new points ends the search with both outputs null. The first one containing the new
        /// shape's first point becomes the parent zone, and later zones are not checked. If neither
        /// happens, this floor is the parent. Empty points can only lead to the floor.
        /// </summary>
        private void FindCandidateForParentDomain(ZoneViewModel zone, IList<Point> futurePoints, out FloorViewModel parentFloor, out ZoneViewModel parentZone)
        {
            parentFloor = null;
            parentZone = null;

            foreach (var z in Zones)
            {
                if (z != zone)
                {
                    if (DesignZoneHelper.PointCollectionsOverlap(z.Points, futurePoints))
                    {
                        return;
                    }

                    if (futurePoints.Any() && DesignZoneHelper.IsPointInsidePolygone(z.Points, futurePoints[0]))
                    {
                        parentZone = z;
                        return;
                    }
                }
            }
            parentFloor = this;
        }

        /// <summary>
        /// A top-level zone counts as a future subzone when its first point lies inside the new
        /// shape; zones without points are skipped, and the zone itself is never included.
        /// </summary>
        private IList<ZoneViewModel> FindFutureSubZones(ZoneViewModel zone, IList<Point> futurePoints)
        {
            var subzones = new List<ZoneViewModel>();

            foreach (var z in Zones)
            {
                if (z != zone)
                {
                    if (z.Points.Any() && DesignZoneHelper.IsPointInsidePolygone(futurePoints, z.Points[0]))
                    {
                        subzones.Add(z);
                    }
                }
            }

            return subzones;
        }

        /// <summary>
        /// Adds the displacement to each product of the zone and of its subzones. Because those
        /// products already have that parent, SaveProductInZone only rewrites their map
        /// coordinates. A zero displacement does nothing.
        /// </summary>
        private void CompensateProductsForOriginDisplacement(ZoneViewModel zone, double displacementX, double displacementY)
        {
            //compensate the displacement
            if (displacementX != 0 || displacementY != 0)
            {
                foreach (var prod in zone.Products)
                {
                    prod.X += displacementX; //the zone own products need compensation for the next two lines
                    prod.Y += displacementY;

                    //needed when dealing with multiple lvl of nested zones (compensation applies only for own zone products)
                    SaveProductInZone(prod, zone);
                }

                foreach (var subZone in zone.SubZones)
                {
                    foreach (var prod in subZone.Products)
                    {
                        prod.X += displacementX; //the subzone own products need compensation for the next two lines
                        prod.Y += displacementY;

                        //needed when dealing with multiple lvl of nested zones (compensation applies only for own subzone products)
                        SaveProductInZone(prod, subZone);
                    }
                }
            }
        }

        /// <summary>
        /// Rectangle subzones move through X and Y, polygon subzones point by point;
        /// UpdatePointsCollection then refreshes each subzone's point collection.
        /// </summary>
        private static void CompensateSubZonesForOriginDisplacement(ZoneViewModel zone, double displacementX, double displacementY)
        {
            //compensate the displacement
            if (displacementX != 0 || displacementY != 0)
            {
                foreach (var subZone in zone.SubZones)
                {
                    //needed when dealing with multiple lvl of nested zones (compensation applies only for own subzone products)
                    if (subZone.ShapeType == ZoneShapeType.Rectangle)
                    {
                        subZone.X += displacementX;
                        subZone.Y += displacementY;
                    }
                    else if (subZone.ShapeType == ZoneShapeType.Polygon)
                    {
                        for (var i = 0; i < subZone.Points.Count; i++)
                        {
                            subZone.Points[i] = new Point(subZone.Points[i].X + displacementX, subZone.Points[i].Y + displacementY);
                        }
                    }

                    subZone.UpdatePointsCollection();
                }
            }
        }

        /// <summary>
        /// Example: a link node at (50,50) inside a zone moved by (10,0) is saved on the floor at
        /// (60,50). Nodes outside the old outline stay put.
        /// </summary>
        private void CompensateLinkNodesForOriginDisplacement(ZoneViewModel zone, double displacementX, double displacementY)
        {
            if (displacementX != 0 || displacementY != 0)
            {
                foreach (var link in Links)
                {
                    if (DesignZoneHelper.IsPointInsidePolygone(zone.Points, new Point(link.X, link.Y)))
                    {
                        link.X += displacementX;
                        link.Y += displacementY;
                        link.SaveCoordinates(Floor);
                    }
                }
            }
        }

        /// <summary>
        /// Matches are collected first and moved afterwards, because SaveProductInZone removes
        /// products from the collection being scanned. Floor products and products of other
        /// top-level zones are taken; products of subzones are not scanned here.
        /// </summary>
        private void IncorporateProductsIncludedInZone(ZoneViewModel zone, IList<Point> points)
        {
            var productsToIncorporate = new List<ProductViewModel>();

            foreach (var prod in Products)
            {
                if (DesignZoneHelper.IsPointInsidePolygone(points, new Point(prod.X, prod.Y)))
                {
                    productsToIncorporate.Add(prod);
                }
            }

            foreach (var prod in productsToIncorporate)
            {
                Products.Remove(prod);
                SaveProductInZone(prod, zone);
            }

            foreach (var z in Zones)
            {
                if (z != zone)
                {
                    productsToIncorporate.Clear();
                    foreach (var prod in z.Products)
                    {
                        if (DesignZoneHelper.IsPointInsidePolygone(points, new Point(prod.X, prod.Y)))
                        {
                            productsToIncorporate.Add(prod);
                        }
                    }
                    foreach (var prod in productsToIncorporate)
                    {
                        z.Products.Remove(prod);
                        SaveProductInZone(prod, zone);
                    }
                }
            }
        }

        /// <summary>
        /// Each absorbed zone becomes a subzone of this zone, leaves the top-level list, moves into
        /// this zone in the core model, and is renamed unless it has a custom name. If the moving
        /// zone is still listed under a parent, it is detached from that parent here, and
        /// UpdateZoneHierarchy later attaches it to the floor.
        /// </summary>
        private void IncorporateFloorLevelZonesAsSubZones(ZoneViewModel zone, IList<Point> points)
        {
            var zonesToIncorporate = FindFutureSubZones(zone, points);

            foreach (var subZone in zonesToIncorporate)
            {
                subZone.Type = ZoneType.SubZone;

                if (zone.ParentZone != null)
                {
                    zone.ParentZone.SubZones.Remove(zone);
                }
                subZone.ParentZone = zone;

                zone.SubZones.Add(subZone);
                _zones.Remove(subZone);
                DomainDesigner.MoveInto(subZone.Zone, zone.Zone);

                subZone.UpdateAndSaveName(ComputeNextZoneName(subZone, subZone.Name));
            }
        }

        /// <summary>
        /// A product left outside the new shape moves up one level: into the parent zone when this
        /// is a subzone, otherwise onto the floor.
        /// </summary>
        private void LiberateProductsThatAreNoLongerIncluded(ZoneViewModel zone, IList<Point> points)
        {
            var productsToLiberate = new List<ProductViewModel>();
            foreach (var prod in zone.Products)
            {
                if (!DesignZoneHelper.IsPointInsidePolygone(points, new Point(prod.X, prod.Y)))
                {
                    productsToLiberate.Add(prod);
                }
            }

            foreach (var prod in productsToLiberate)
            {
                zone.Products.Remove(prod);
                if (zone.ParentZone != null)
                {
                    SaveProductInZone(prod, zone.ParentZone);
                }
                else
                {
                    SaveProductInFloor(prod);
                }
            }
        }

        /// <summary>
        /// Each subzone is tested by its first point only, which assumes every subzone has at least
        /// one point. A released subzone becomes a top-level zone in both the view model and the
        /// core floor.
        /// </summary>
        private void LiberateSubZonesThatAreNoLongerIncluded(ZoneViewModel zone, IList<Point> points)
        {
            var subZonesToLiberate = new List<ZoneViewModel>();
            foreach (var subZone in zone.SubZones)
            {
                if (!DesignZoneHelper.IsPointInsidePolygone(points, subZone.Points[0]))
                {
                    subZonesToLiberate.Add(subZone);
                }
            }

            foreach (var subZone in subZonesToLiberate)
            {
                subZone.Type = ZoneType.Zone;
                subZone.ParentZone = null;
                zone.SubZones.Remove(subZone);
                _zones.Add(subZone);

                DomainDesigner.MoveInto(subZone.Zone, Floor);
            }
        }

        /// <summary>
        /// Re-runs the parent search with the final points. Entering a different zone detaches this
        /// zone from its old parent, or from the top-level list, and attaches it to the new one.
        /// Landing on the floor only acts when the zone is not already a top-level Zone. A zone
        /// keeping the same parent is left alone.
        /// </summary>
        private void UpdateZoneHierarchy(ZoneViewModel zone, IList<Point> points)
        {
            FindCandidateForParentDomain(zone, points, out var parentFloor, out var parentZone);

            if (parentZone != null && parentZone != zone.ParentZone)
            {
                zone.Type = ZoneType.SubZone;
                if (zone.ParentZone != null)
                {
                    zone.ParentZone.SubZones.Remove(zone);
                }
                else
                {
                    _zones.Remove(zone);
                }
                zone.ParentZone = parentZone;

                parentZone.SubZones.Add(zone);

                DomainDesigner.MoveInto(zone.Zone, parentZone.Zone);
            }
            else if (parentFloor != null && zone.Type != ZoneType.Zone)
            {
                zone.Type = ZoneType.Zone;
                if (zone.ParentZone != null)
                {
                    zone.ParentZone.SubZones.Remove(zone);
                }
                zone.ParentZone = null;

                // parentFloor can only be this floor, as FindCandidateForParentDomain never
                // returns another.
                parentFloor.Zones.Add(zone);

                DomainDesigner.MoveInto(zone.Zone, parentFloor.Floor);
            }
        }

        /// <summary>
        /// Rectangles take x, y, width and height and ignore the points; polygons take the points
        /// and ignore the rest.
        /// </summary>
        private static void PerformActualZoneReposition(ZoneViewModel zone, double x, double y, double width, double height, IList<Point> points)
        {
            if (zone.ShapeType == ZoneShapeType.Rectangle)
            {
                zone.Width = width;
                zone.Height = height;
                zone.X = x;
                zone.Y = y;
            }
            else if (zone.ShapeType == ZoneShapeType.Polygon)
            {
                zone.SetPoints(points);
            }

            zone.UpdatePointsCollection();
        }
        #endregion

        #region Delete Zones
        /// <summary>
        /// Removes the subzone from the first top-level zone that lists it; only the view model
        /// collections change, not the core model.
        /// </summary>
        public static void RemoveSubzone(ObservableCollection<ZoneViewModel> zones, ZoneViewModel selectedSubzoneToRemove)
        {
            foreach (ZoneViewModel zone in zones)
            {
                if (zone.SubZones.Contains(selectedSubzoneToRemove))
                {
                    zone.SubZones.Remove(selectedSubzoneToRemove);
                    break;
                }
            }
        }

        public void DeleteZone(ZoneViewModel selectedZoneToRemove)
        {
            // Links touching products of the zone and of each of its subzones are removed before
            // any domain is deleted.
            RemoveLinskInZone(selectedZoneToRemove);
            if (selectedZoneToRemove.SubZones.Count > 0)
            {
                foreach (ZoneViewModel subzone in selectedZoneToRemove.SubZones)
                {
                    RemoveLinskInZone(subzone);
                }
            }

            // Not in the top-level list means it is a subzone. It is detached from its parent view
            // model, then deleted in the core model under its parent's domain, and the method
            // returns without clearing SelectedZone. If those core domains are not found, it falls
            // through to the top-level path.
            if (!_zones.Contains(selectedZoneToRemove))
            {
                RemoveSubzone(_zones, selectedZoneToRemove);
                var coreDomains = DomainDesigner.GetAllChildren(floor);
                foreach (Domain d in coreDomains)
                {
                    if (selectedZoneToRemove.ParentZone != null && d.Id == selectedZoneToRemove.ParentZone.Id)
                    {
                        foreach (Domain sz in DomainDesigner.GetAllChildren(floor))
                        {
                            if (sz.Id == selectedZoneToRemove.Id)
                            {
                                DomainDesigner.DeleteChild(d, sz);
                                return;
                            }
                        }
                    }
                }
            }

            // A top-level zone is removed from the list, and the first floor child with its Id is
            // deleted from the floor domain.
            _zones.Remove(selectedZoneToRemove);
            var domains = DomainDesigner.GetAllChildren(floor);
            foreach (Domain d in domains)
            {
                if (d.Id == selectedZoneToRemove.Id)
                {
                    DomainDesigner.DeleteChild(floor, d);
                    break;
                }
            }

            SelectedZone = null;
        }

        /// <summary>
        /// For each product in the zone, every link holding one of its channels loses that device's
        /// first member. Links are copied to a list first, because RemoveLinkMember can remove a
        /// link from Links. The member is selected before removal, since RemoveLinkMember deletes
        /// the whole link when the link ends up marked as selected.
        /// </summary>
        private void RemoveLinskInZone(ZoneViewModel selectedZoneToRemove)
        {
            foreach (var device in selectedZoneToRemove.Products)
            {
                var links = Links.ToList();
                foreach (var link in links)
                {
                    foreach (var channel in device.Channels)
                    {
                        //Select first Channel
                        var selectedLinkMember = link.Members.FirstOrDefault(m => m.ParentDevice == channel.ParentDevice);
                        if (selectedLinkMember != null)
                        {
                            ProjectManagerService.CloseWindowsWithTag(link);
                            UnSelectAllLink();
                            UpdateSelectedLinkMember(selectedLinkMember, link);
                            RemoveLinkMember(selectedLinkMember, link);
                            UnSelectAllLink();
                            break;
                        }
                    }
                }
            }
        }

        #endregion

        #region Add, Move and Delete Device

        public void MoveDevice(ProductViewModel device, double x, double y)
        {
            // Returns true when the device moves between the floor and a zone, or between two
            // different top-level zones; a move within one zone's family is not a change.
            bool DeviceZoneChanged(ZoneViewModel fromZone, ZoneViewModel toZone)
            {
                if (fromZone == null && toZone != null)
                {
                    return true;
                }
                if (fromZone != null && toZone == null)
                {
                    return true;
                }
                if (fromZone == null && toZone == null)
                {
                    return false;
                }

                //a subzone counts as its parent zone
                if (fromZone.Type == ZoneType.SubZone)
                {
                    fromZone = fromZone.ParentZone;
                }
                if (toZone.Type == ZoneType.SubZone)
                {
                    toZone = toZone.ParentZone;
                }

                return fromZone != toZone;
            }

            // Only for the catalog product id compared here, the controller device is flagged as
            // needing configuration again; with no controller there is nothing to do.
            void UnconfigureController(ProductViewModel product)
            {
                if (product != null && product.Device != null && product.Device.CatalogProduct != null && product.Device.CatalogProduct.ProductId == "airzone.di6Flexa3App")
                {
                    var controllerDevice = ControllerManager.GetControllerDevice();
                    if (controllerDevice == null)
                    {
                        return;
                    }
                    BusDeviceDesigner.SetBusState(controllerDevice, BusDeviceBusState.DeviceConfigurationNeeded, false);
                }
            }

            // Recorded before the bounds check so the highlight helpers act on this device.
            existingProduct = device;

            // Captures whether the device had a parent zone before the move, so a move out of a
            // zone can be shown at half opacity afterwards.
            bool isInside = device.Parent != null;

            //do not allow to move a device outside the map
            if (x < 0 || x > Plan.PixelWidth || y < 0 || y > Plan.PixelHeight)
            {
                // An out-of-bounds drop is ignored entirely, leaving coordinates, parent and core
                // map unchanged. On an 800-pixel-wide plan, x = 801 is rejected while x = 800 is
                // accepted.
                return;
            }
            device.X = x;
            device.Y = y;

            //Behaviour to move one device in all zone
            //Must stop main loop in case of found
            foreach (var zone in Zones)
            {
                // Subzones are tested before their zone so the innermost container wins, and the
                // first match ends the method.
                foreach (var subZone in zone.SubZones)
                {
                    if (DesignZoneHelper.IsPointInsidePolygone(subZone.Points, new Point(x, y)))
                    {
                        if (existingProduct.Parent != subZone)
                        {
                            // The highlight starts only when the device actually changes
                            // container; repositioning within the same zone just saves the new
                            // coordinates.
                            ShadowWhenDeviceEntersInZone();
                        }
                        var oldZone = device.Parent;
                        SaveProductInZone(device, subZone);
                        var newZone = device.Parent;
                        if (DeviceZoneChanged(oldZone, newZone))
                        {
                            UnconfigureController(device);
                        }
                        return;
                    }
                }
                if (DesignZoneHelper.IsPointInsidePolygone(zone.Points, new Point(x, y)))
                {
                    if (existingProduct.Parent != zone)
                    {
                        ShadowWhenDeviceEntersInZone();
                    }
                    var oldZone = device.Parent;
                    SaveProductInZone(device, zone);
                    var newZone = device.Parent;
                    if (DeviceZoneChanged(oldZone, newZone))
                    {
                        UnconfigureController(device);
                    }
                    return;
                }
            }
            {
                // No zone contains the point, so the device belongs to the floor;
                // SaveProductInFloor always rewrites the core map coordinates.
                var oldZone = device.Parent;
                SaveProductInFloor(device);
                var newZone = device.Parent;
                if (DeviceZoneChanged(oldZone, newZone))
                {
                    UnconfigureController(device);
                }
            }

            // Only reached when the device ended on the floor, so a device that left a zone shows
            // at half opacity until the timer fires.
            if (isInside)
            {
                HalfOpacityOutOfZone();
            }
        }

        /// <summary>
        /// This method is called when a device is moved outside a zone, it will create a timer to remove the shadow and half the opacity
        /// </summary>
        private void HalfOpacityOutOfZone()
        {
            // Replacing the timer cancels any pending restore, but the new timer restores every
            // product already listed in alteredProducts when it fires.
            CreateShadowTimer();

            existingProduct.IconRepresentation.Shadow = 0;
            //half opacity
            existingProduct.IconRepresentation.ImageOpacity = 0.5;
            if (alteredProducts == null)
            {
                alteredProducts = new List<ProductViewModel>();
            }
            alteredProducts.Add(existingProduct);

            // Elapsed is raised on a thread-pool thread, since no SynchronizingObject is set on
            // the timer.
            shadowTimer.Elapsed += Timer_Elapsed;
            shadowTimer.Start();
        }

        /// <summary>
        /// This method is called when a device is moved inside a zone, it will create a timer to set a shadow and then remove it, also remove the opacity if necessary
        /// </summary>
        private void ShadowWhenDeviceEntersInZone()
        {
            // Gives the moved product a shadow at full opacity and also shadows the last product
            // dropped into a zone; both are cleared when the timer fires.
            CreateShadowTimer();
            if (existingProduct != null)
            {
                existingProduct.IconRepresentation.Shadow = 1;
                existingProduct.IconRepresentation.ImageOpacity = 1;

                if (alteredProducts == null)
                {
                    alteredProducts = new List<ProductViewModel>();
                }
                alteredProducts.Add(existingProduct);
            }

            if (addedProduct != null)
            {
                addedProduct.IconRepresentation.Shadow = 1;
            }

            shadowTimer.Elapsed += Timer_Elapsed;
            shadowTimer.Start();
        }

        /// <summary>
        /// Create a timer to wait for setting back the shadows/opacity, it will call Timer_Elapsed at the end of the timer
        /// </summary>
        private void CreateShadowTimer()
        {
            // A running timer is stopped and unhooked before being replaced, so it never fires; a
            // timer that has already fired has unhooked itself in Timer_Elapsed.
            if (shadowTimer != null && shadowTimer.Enabled)
            {
                shadowTimer.Elapsed -= Timer_Elapsed;
                shadowTimer.Stop();
            }

            // Fires once, 2000 ms after Start, because AutoReset is false.
            shadowTimer = new Timer(2000)
            {
                AutoReset = false
            };
        }

        /// <summary>
        /// This method is called when the timer is elapsed, it will remove the shadow and remove the opacity if necessary
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Restores the shadow of the dropped product and, for every altered product, removes
            // the shadow and sets full opacity, then stops and unhooks the current timer.
            if (addedProduct != null)
            {
                addedProduct.IconRepresentation.Shadow = 0;
            }

            if (alteredProducts != null && alteredProducts.Any())
            {
                foreach (var alteredProduct in alteredProducts)
                {
                    alteredProduct.IconRepresentation.Shadow = 0;
                    alteredProduct.IconRepresentation.ImageOpacity = 1;
                }
            }

            shadowTimer.Stop();
            shadowTimer.Elapsed -= Timer_Elapsed;
        }

        public void SaveProductInZone(ProductViewModel device, ZoneViewModel zone)
        {
            // Same parent: only the core map coordinates are rewritten. New parent: the product
            // leaves its old zone or the floor list, its core device or load moves into the zone's
            // domain, its coordinates are saved, and it is appended to the zone's products.
            if (device.Parent == zone)
            {
                if (device.Type == ProductType.DeviceProduct)
                {
                    DeviceDesigner.SetMap(device.Device, device.X, device.Y);
                }
                if (device.Type == ProductType.LoadProduct)
                {
                    DeviceDesigner.SetMap(device.Load, device.X, device.Y);
                }
            }
            else
            {
                if (device.Parent != null)
                {
                    device.Parent.RemoveDevice(device);
                }
                else
                {
                    Products.Remove(device);
                }
                device.Parent = zone;
                // Type selects the core object, Device for DeviceProduct and Load for LoadProduct;
                // any other type only changes the view model collections.
                if (device.Type == ProductType.DeviceProduct)
                {
                    DomainDesigner.MoveDevice(zone.Zone, device.Device);
                    DeviceDesigner.SetMap(device.Device, device.X, device.Y);
                }
                if (device.Type == ProductType.LoadProduct)
                {
                    DomainDesigner.MoveDevice(zone.Zone, device.Load);
                    DeviceDesigner.SetMap(device.Load, device.X, device.Y);
                }

                zone.Products.Add(device);
            }
        }

        private void SaveProductInFloor(ProductViewModel device)
        {
            // Only a product that had a zone is moved back into the floor domain and added to
            // Products; a product already on the floor just gets its coordinates rewritten, so it
            // is never added twice.
            if (device.Parent != null)
            {
                device.Parent.RemoveDevice(device);
                device.Parent = null;
                if (device.Type == ProductType.DeviceProduct)
                {
                    DomainDesigner.MoveDevice(floor, device.Device);
                }
                if (device.Type == ProductType.LoadProduct)
                {
                    DomainDesigner.MoveDevice(floor, device.Load);
                }

                Products.Add(device);
            }

            if (device.Type == ProductType.DeviceProduct)
            {
                DeviceDesigner.SetMap(device.Device, device.X, device.Y);
            }

            if (device.Type == ProductType.LoadProduct)
            {
                DeviceDesigner.SetMap(device.Load, device.X, device.Y);
            }
        }

        /// <summary>
        /// Add a given device to this map
        /// a default name is affected to this device
        /// </summary>
        /// <param name="projectType">The project type</param>
        /// <param name="device">The device to be added</param>
        /// <param name="x">X coordinate</param>
        /// <param name="y">Y coordinate</param>
        public void AddDeviceToMap(ProjectTypeEnum projectType, ProductViewModel device, double X, double Y, bool isZoomOut, bool isEyeChecked, bool fromCopy = false)
        {
            //Set the product position on the floor
            device.X = X;
            device.Y = Y;

            // Position is already set on the view model here, so the caller's product keeps the
            // drop coordinates even when the add is abandoned below.
            var installation = InstallationDesigner.GetInstallation();
            // A line numbered 0 is created for every drop; AddBusDevice uses it only for bus types
            // without a dedicated branch.
            var line = KnxTopologyManager.CreateLine(0);

            // While this flag is set, the first drop only shows the warning, clears the flag and
            // adds nothing; the next drop proceeds normally.
            if (omegaProject.Project.CreateZoneFirstWarning)
            {
                ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources_Design.msgCreateZoneFirst, true, Resources_Design.titleCreateZoneFirst, DialogButtons.Ok, DialogIcon.UserWarning);
                omegaProject.Project.CreateZoneFirstWarning = false;
                return;
            }
            // This bus type needs a controller in the installation. If none loads, the user may
            // create and save one, which is then loaded, or cancel the drop.
            if (device.ProductModel?.BusType == BusType.KnxFreePolarAndAutoEmission)
            {
                if (ControllerManager.Load(installation, false) == null)
                {
                    var result = ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources_Design.msgAddControler,
                                                      true, Resources_Design.titleAddController, DialogButtons.OkCancel, DialogIcon.UserWarning);
                    if (result == DialogButtonResult.Ok)
                    {
                        ControllerManager.Save(new Controller(projectType, installation));
                        ControllerManager.Load(installation, false);
                    }
                    else
                    {
                        return;
                    }
                }
            }

            //check if PointInsidePolygone
            foreach (var zone in Zones)
            {
                // Subzones are tried before their zone. If AddProductToZone fails on an unknown
                // type, the search goes on, and the product can still end up on the floor.
                foreach (var subZone in zone.SubZones)
                {
                    //Check if location is in subzone or zone
                    if (DesignZoneHelper.IsPointInsidePolygone(subZone.Points, new Point(X, Y)))
                    {
                        // Recorded so ShadowWhenDeviceEntersInZone and the timer highlight this
                        // newly added product.
                        addedProduct = device;

                        ShadowWhenDeviceEntersInZone();
                        if (AddProductToZone(device, line, subZone, fromCopy, isEyeChecked))
                        {
                            return;
                        }
                    }
                }
                if (DesignZoneHelper.IsPointInsidePolygone(zone.Points, new Point(X, Y)))
                {
                    addedProduct = device;

                    ShadowWhenDeviceEntersInZone();
                    if (AddProductToZone(device, line, zone, fromCopy, isEyeChecked))
                    {
                        return;
                    }
                }
            }

            // Applies only when zones exist and the floor holds no products. deviceInSomeZone
            // becomes true when some zone or subzone already holds a product; the flag is then
            // cleared silently and the product goes to the floor. Otherwise the warning is shown
            // once, the flag cleared, and this drop abandoned.
            if (Zones.Count > 0 && Products.Count == 0)
            {
                if (omegaProject.Project.CreateDeviceInZoneWarning)
                {
                    var deviceInSomeZone = false;

                    foreach (var zone in Zones)
                    {
                        if (zone.Products.Any())
                        {
                            deviceInSomeZone = true;
                            omegaProject.Project.CreateDeviceInZoneWarning = false;
                            break;
                        }

                        foreach (var subZone in zone.SubZones)
                        {
                            if (subZone.Products.Any())
                            {
                                deviceInSomeZone = true;
                                omegaProject.Project.CreateDeviceInZoneWarning = false;
                                break;
                            }
                        }
                    }

                    if (!deviceInSomeZone)
                    {
                        ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, Resources_Design.msgCreateDeviceInZone, true, Resources_Design.titleCreateDeviceInZone, DialogButtons.Ok, DialogIcon.UserWarning);
                        omegaProject.Project.CreateDeviceInZoneWarning = false;
                        return;
                    }
                }
            }

            // no Zone detected, product added normal mode
            if (device.Type == ProductType.DeviceProduct)
            {
                // A copied product already carries its core device, so only a fresh drop creates
                // one in the floor domain.
                if (!fromCopy)
                {
                    device.Device = AddBusDevice(floor, device.ProductModel, X, Y, line);
                }

                // Named from the localized short label of the product plus the next free number
                // across all levels.
                var label = LocalizationManager.ShortLabel(device.Device.Product);
                device.Name = ComputeNextProductName(label);
                device.Id = device.Device.Id;
                device.GetInfoForTooltip(device.Device);

                // One channel view model per core function; CanShow is the inverse of the eye
                // toggle.
                foreach (var function in device.Device.GetFunctions())
                {
                    var channel = new ChannelViewModel(function, device) { CanShow = !isEyeChecked };
                    device.Channels.Add(channel);
                    device.ChannelsDescription.Add(new ChannelDescriptionViewModel(channel));
                }

                device.InitializeIconRepresentation();
                device.ComputeNumberRowsAndColumns();
            }
            if (device.Type == ProductType.LoadProduct)
            {
                // As for bus devices, a copy reuses its existing core load instead of creating
                // one.
                if (!fromCopy)
                {
                    device.Load = AddPowerDevice(floor, device.LoadModel, X, Y);
                }
                var label = LocalizationManager.ShortLabel(device.Load.Product);
                device.Name = ComputeNextProductName(label);
                device.Id = device.Load.Id;

                // A load has a single channel, built from its first function.
                var channel = new ChannelViewModel(device.Load.GetFunctions().FirstOrDefault(), device) { CanShow = !isEyeChecked };
                device.Channels.Add(channel);
                device.ChannelsDescription.Add(new ChannelDescriptionViewModel(device.Channels.First()));
            }
            // Floor-level products carry no parent zone, which SaveProductInZone and
            // SaveProductInFloor rely on.
            device.Parent = null;
            Products.Add(device);
        }

        private bool AddProductToZone(ProductViewModel device, Line line, ZoneViewModel zone, bool fromCopy, bool isEyeChecked)
        {
            // Parent is set before the type check, so a product of unknown type is left pointing
            // at the zone even though the method returns false.
            device.Parent = zone;

            if (device.Type == ProductType.DeviceProduct)
            {
                if (!fromCopy)
                {
                    device.Device = AddBusDevice(zone.Zone, device.ProductModel, device.X, device.Y, line);
                }
                // Without a catalog model (a copy), the product keeps the core device's own name
                // instead of a computed one.
                if (device.ProductModel != null)
                {
                    var label = LocalizationManager.ShortLabel(device.Device.Product);
                    device.Name = ComputeNextProductName(label);
                }
                else
                {
                    device.Name = device.Device.Name;
                }
                device.Id = device.Device.Id;
                foreach (var function in device.Device.GetFunctions())
                {
                    var channel = new ChannelViewModel(function, device) { CanShow = !isEyeChecked };
                    device.Channels.Add(channel);
                    device.ChannelsDescription.Add(new ChannelDescriptionViewModel(channel));
                }
                device.GetInfoForTooltip(device.Device);
                device.InitializeIconRepresentation();
                device.ComputeNumberRowsAndColumns();

                zone.Products.Add(device);

                // A device placed in a zone permanently clears the device-in-zone warning flag.
                if (omegaProject.Project.CreateDeviceInZoneWarning)
                {
                    omegaProject.Project.CreateDeviceInZoneWarning = false;
                }

                // Adding the product with the catalog id compared here flags the controller device
                // as needing configuration again, unless no controller exists.
                if (device.Device != null && device.Device.CatalogProduct != null && device.Device.CatalogProduct.ProductId == "airzone.di6Flexa3App")
                {
                    var controllerDevice = ControllerManager.GetControllerDevice();
                    if (controllerDevice == null)
                    {
                        return true;
                    }
                    BusDeviceDesigner.SetBusState(controllerDevice, BusDeviceBusState.DeviceConfigurationNeeded, false);
                }

                return true;
            }
            if (device.Type == ProductType.LoadProduct)
            {
                if (!fromCopy)
                {
                    device.Load = AddPowerDevice(zone.Zone, device.LoadModel, device.X, device.Y);
                }
                // As for bus devices, a copied load without a model keeps the core load's name.
                if (device.LoadModel != null)
                {
                    var label = LocalizationManager.ShortLabel(device.Load.Product);
                    device.Name = ComputeNextProductName(label);
                }
                else
                {
                    device.Name = device.Load.Name;
                }
                device.Id = device.Load.Id;

                var function = device.Load.GetFunctions().FirstOrDefault();
                device.Channels.Add(new ChannelViewModel(function, device) { CanShow = !isEyeChecked });
                device.ChannelsDescription.Add(new ChannelDescriptionViewModel(device.Channels.First()));
                zone.Products.Add(device);

                if (omegaProject.Project.CreateDeviceInZoneWarning)
                {
                    omegaProject.Project.CreateDeviceInZoneWarning = false;
                }

                return true;
            }
            logger.Error(@"Method AddDeviceToMap : unknow device type => adding the device is cancelled");
            return false;
        }

        public string CreateZoneForSolution(CatalogProductViewModel product, out List<SelectableItem> createdItems, double x, double y, bool isZoomOut, bool isEyeChecked)
        {
            // Instantiates a saved solution at (x, y). Items are shifted so the solution's minimum
            // corner lands on the drop point: with MinX 100 and a device at X 130, a drop at x =
            // 400 places it at 430. Returns an empty string on success or an error naming the
            // first device missing from the current catalog; items created before that error
            // remain.
            createdItems = new List<SelectableItem>();

            var stopWatch = Stopwatch.StartNew();

            //define a line where to create the solution. Don't take ite line number from mmi, mmi take it from line ids
            var line = KnxTopologyManager.CreateLine(0);
            // The cast throws if the catalog entry is not a solution.
            var solutionVM = (SolutionCatalogProductViewModel)product;
            // The container is chosen once from the drop point, so every item joins that zone or
            // the floor even if it lies beyond the zone's edge.
            var zone = GetTheZoneOfTheItem(x, y);
            var solutionToAdd = solutionVM.Solution.ItemsToSave;
            var busProductsSelected = new List<Tuple<ProductViewModel, SDevice>>();
            var powProductsSelected = new List<Tuple<ProductViewModel, SDevice>>();
            var x_ref = solutionToAdd.MinX;
            var y_ref = solutionToAdd.MinY;

            var innerStopWatch = Stopwatch.StartNew();
            foreach (var busDevice in solutionToAdd.BusDevices)
            {
                //define device product
                var busProductVM = new ProductViewModel() { ProductModel = RetrieveCatalogProductFromIdBus(busDevice.ProductId), ShowName = ShowNames };
                // A bus product unknown to the current country catalog stops the whole import, and
                // the message names both catalog localizations.
                if (busProductVM.ProductModel == null)
                {
                    var currentCountry = CountryCatalog.Instance.CatalogLocalization;
                    var countryBuildSolution = solutionVM.Solution.CountryCatalogLocalization;
                    return string.Format(Resources_Design.errorProductInSolution, busDevice.Name, currentCountry, countryBuildSolution);
                }
                busProductVM.Type = ProductType.DeviceProduct;
                busProductVM.X = busDevice.X + x - x_ref;
                busProductVM.Y = busDevice.Y + y - y_ref;
                AddProductforSolution(busProductVM, line, busDevice, zone, isZoomOut, isEyeChecked);
                busProductsSelected.Add(new Tuple<ProductViewModel, SDevice>(busProductVM, busDevice));
                createdItems.Add(busProductVM);
            }
            innerStopWatch.Stop();
            Console.WriteLine("_ Add busDevices takes {0} ms", innerStopWatch.ElapsedMilliseconds);

            innerStopWatch = Stopwatch.StartNew();
            foreach (var powerDevice in solutionToAdd.PowerDevices)
            {
                //define device product

                var powProductVM = new ProductViewModel() { ShowName = ShowNames };

                // Power products are looked up by Id in the library's power products rather than
                // in the ambient catalog.
                Product powerProduct = LibraryManager.PowerProducts.FirstOrDefault(l => l.Id == powerDevice.ProductId);
                powProductVM.LoadModel = powerProduct;
                if (powProductVM.LoadModel == null)
                {
                    var currentCountry = CountryCatalog.Instance.CatalogLocalization;
                    var countryBuildSolution = solutionVM.Solution.CountryCatalogLocalization;
                    return string.Format(Resources_Design.errorProductInSolution, powerDevice.Name, currentCountry, countryBuildSolution);
                }
                powProductVM.Type = ProductType.LoadProduct;
                powProductVM.X = powerDevice.X + x - x_ref;
                powProductVM.Y = powerDevice.Y + y - y_ref;
                AddProductforSolution(powProductVM, line, powerDevice, zone, isZoomOut, isEyeChecked);
                powProductsSelected.Add(new Tuple<ProductViewModel, SDevice>(powProductVM, powerDevice));
                createdItems.Add(powProductVM);
            }
            innerStopWatch.Stop();
            Console.WriteLine("_ Add powerDevices takes {0} ms", innerStopWatch.ElapsedMilliseconds);

            innerStopWatch = Stopwatch.StartNew();
            // Links from all bus devices are gathered and then grouped by Id, so a link listed
            // under several devices is built only once.
            var links = new List<SLink>();
            foreach (var busProdSelected in busProductsSelected)
            {
                links.AddRange(busProdSelected.Item2.Links);
            }
            foreach (var solutionLink in links.GroupBy(l => l.Id).Select(l => l.First()))
            {
                // Only scene links are rebuilt; other link types are skipped.
                if (solutionLink.Type == LinkType.Scene)
                {
                    var linkMembers = new List<object>();
                    var linkVM = new LinkViewModel() { Opacity = SelectedLinkOpacityForFloor };
                    // The core link is created up front, and its members are added only if the
                    // view model collects at least two.
                    var link = LinkDesigner.CreateLink(floor, "Link");
                    foreach (var member in solutionLink.Members)
                    {
                        //select correct BusProduct for the link and channel
                        foreach (var busProductSelected in busProductsSelected)
                        {
                            foreach (var busFunction in busProductSelected.Item2.BusFunctions)
                            {
                                if (busFunction.FunctionId == member.LinkFunctionId && member.FunctionType == "Bus")
                                {
                                    // A bus member maps to the product channel at the same index
                                    // as its function within the saved device's BusFunctions,
                                    // which relies on Channels following that saved order.
                                    var channel = busProductSelected.Item1.Channels[busProductSelected.Item2.BusFunctions.IndexOf(busFunction)];
                                    linkVM.Members.Add(channel);
                                    if (channel.Function != null)
                                    {
                                        linkMembers.Add(new BusLinkMember(channel.BusFunction));
                                    }
                                }
                            }
                        }

                        //Power has only LoadFunction
                        foreach (var powerProductSelected in powProductsSelected)
                        {
                            // A power device has a single load function, so members are matched
                            // against its first power function Id.
                            if (member.LinkFunctionId == powerProductSelected.Item2.PowerFunctions.FirstOrDefault().Id && member.FunctionType == "Power")
                            {
                                var channel = powerProductSelected.Item1.Channels.FirstOrDefault();
                                linkVM.Members.Add(channel);
                                if (channel.ParentDevice?.Load != null)
                                {
                                    linkMembers.Add(new PowerLinkMember(channel.ParentDevice.Load));
                                }
                            }
                        }
                    }
                    // A card with fewer than two members is not added to the floor.
                    if (linkVM.Members.Count > 1)
                    {
                        foreach (var memberCore in linkMembers)
                        {
                            LinkDesigner.AddConnectionMember(link, memberCore as AbstractLinkMember, true);
                        }

                        // The link node is shifted by the same offset as the devices, keeping the
                        // layout of the saved solution.
                        linkVM.X = solutionLink.X + x - x_ref;
                        linkVM.Y = solutionLink.Y + y - y_ref;

                        LinkDesigner.SetMap(link, floor, linkVM.X, linkVM.Y);

                        linkVM.CoreLink = link;
                        linkVM.CanShow = !isEyeChecked;
                        Links.Add(linkVM);
                        createdItems.Add(linkVM);
                    }
                }
            }
            innerStopWatch.Stop();
            Console.WriteLine("_ Add links takes {0} ms", innerStopWatch.ElapsedMilliseconds);

            stopWatch.Stop();
            Console.WriteLine("==> Create solution takes {0} ms", stopWatch.ElapsedMilliseconds);

            return string.Empty;
        }

        /// <summary>
        /// Unlike MoveDevice, this keeps scanning, and a later match overwrites an earlier one. A
        /// zone containing the point replaces its own subzone found just before. Example: a point
        /// inside subzone S of zone Z returns Z, not S.
        /// </summary>
        private ZoneViewModel GetTheZoneOfTheItem(double X, double Y)
        {
            //check if PointInsidePolygone
            ZoneViewModel zone = null;
            foreach (var z in Zones)
            {
                foreach (var subZone in z.SubZones)
                {
                    //Check if location is in subzone or zone
                    if (DesignZoneHelper.IsPointInsidePolygone(subZone.Points, new Point(X, Y)))
                    {
                        zone = subZone;
                    }
                }
                if (DesignZoneHelper.IsPointInsidePolygone(z.Points, new Point(X, Y)))
                {
                    zone = z;
                }
            }
            return zone;
        }

        private bool AddProductforSolution(ProductViewModel productVM, Line line, SDevice serializedDevice, ZoneViewModel zoneTheProductIsIn, bool isZoomOut, bool isEyeChecked)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Restart();

            // The core device is created in the zone's domain when there is one, otherwise in the
            // floor domain.
            var domain = zoneTheProductIsIn != null ? zoneTheProductIsIn.Zone : this.Floor;

            if (productVM.Type == ProductType.DeviceProduct)
            {
                var stopwatchInner = new Stopwatch();
                stopwatchInner.Start();
                var device = AddBusDevice(domain, productVM.ProductModel, productVM.X, productVM.Y, line);
                productVM.Device = device;

                var processor = new ActivationProcessor(device);

                // Saved device parameters unknown to the processor are skipped without error.
                foreach (var savedParameter in serializedDevice.Parameters)
                {
                    ProcessingParameter parameter = processor.GetProcessingParameter(null, savedParameter.Id);
                    if (parameter != null)
                    {
                        parameter.Value = savedParameter.Value;
                        processor.AddUpdatedParameter(parameter, false);
                    }
                }

                // The preset is written only when it differs, avoiding an unneeded save.
                if (device.PresetId != serializedDevice.PresetId)
                {
                    device.PresetId = serializedDevice.PresetId;
                    device.Save();
                }

                var functions = device.GetAllFunctions();
                foreach (var function in serializedDevice.BusFunctions)
                {
                    // Saved functions are matched to core functions by channel Id; unmatched ones
                    // are ignored.
                    var busFunction = functions.FirstOrDefault(c => c.Channel.Id == function.ChannelId);
                    if (busFunction != null)
                    {
                        //added to update function parameters in processor
                        foreach (var param in function.ChannelParameters)
                        {
                            ProcessingParameter channelProcessing = processor.GetProcessingParameter(busFunction.Channel.Id, param.Id);
                            if (channelProcessing != null)
                            {
                                channelProcessing.Value = param.Value;
                                processor.AddUpdatedParameter(channelProcessing, false);
                            }
                        }

                        if (busFunction.PresetId != function.ChannelPresetValue)
                        {
                            busFunction.PresetId = function.ChannelPresetValue;
                            busFunction.Save();
                        }
                    }
                }
                // Activation is computed once, after every device and channel parameter has been
                // queued, and then committed.
                processor.ComputeActivation(true);
                processor.Commit();

                stopwatchInner.Stop();
                Console.WriteLine("__ AddBusDevice takes {0} ms", stopwatchInner.ElapsedMilliseconds);

                stopwatchInner.Restart();

                var label = LocalizationManager.ShortLabel(productVM.Device.Product);
                productVM.Name = ComputeNextProductName(label);
                productVM.GetInfoForTooltip(productVM.Device);

                stopwatchInner.Stop();
                Console.WriteLine("__ Compute name takes {0} ms", stopwatchInner.ElapsedMilliseconds);
                stopwatchInner.Restart();

                productVM.InitializeProductIcon();
                productVM.InitializeIconRepresentation();
                // When zoomed out, the icon uses the extra-small size so it matches icons already
                // on the floor.
                if (isZoomOut)
                {
                    productVM.IconRepresentation.Width = ProductIconRepresentation.XSmallWidth;
                    productVM.IconRepresentation.Height = ProductIconRepresentation.XSmallHeight;
                }

                stopwatchInner.Stop();
                Console.WriteLine("__ Init icon takes {0} ms", stopwatchInner.ElapsedMilliseconds);

                stopwatchInner.Restart();
                productVM.ComputeNumberRowsAndColumns();
                stopwatchInner.Stop();
                Console.WriteLine("__ Compute rows and columns takes {0} ms", stopwatchInner.ElapsedMilliseconds);
                stopwatchInner.Restart();

                foreach (var function in device.GetFunctions())
                {
                    ChannelViewModel channelVM = new ChannelViewModel(function, productVM) { CanShow = !isEyeChecked };
                    productVM.Channels.Add(channelVM);
                    productVM.ChannelsDescription.Add(new ChannelDescriptionViewModel(channelVM));
                }

                if (zoneTheProductIsIn != null)
                {
                    productVM.Parent = zoneTheProductIsIn;
                    zoneTheProductIsIn.Products.Add(productVM);
                }
                else
                {
                    Products.Add(productVM);
                }

                return true;
            }
            if (productVM.Type == ProductType.LoadProduct)
            {
                var powDevice = AddPowerDevice(domain, productVM.LoadModel, productVM.X, productVM.Y);
                productVM.Load = powDevice;

                var processor = new ActivationProcessor(powDevice);
                // A power device replays only the parameters of its first saved power function,
                // against its single channel.
                foreach (var savedParameter in serializedDevice.PowerFunctions.First().Parameters)
                {
                    ProcessingParameter parameter = processor.GetProcessingParameter(powDevice.Channel.Id, savedParameter.Id);
                    if (parameter != null)
                    {
                        parameter.Value = savedParameter.Value;
                        processor.AddUpdatedParameter(parameter, false);
                    }
                }

                processor.ComputeActivation(true);
                processor.Commit();

                // Unlike the bus path, the preset is applied after the processor commits.
                if (powDevice.PresetId != serializedDevice.PresetId)
                {
                    powDevice.PresetId = serializedDevice.PresetId;
                    powDevice.Save();
                }

                var label = LocalizationManager.ShortLabel(productVM.Load.Product);
                productVM.Name = ComputeNextProductName(label);

                // The icon comes from the preset of the first channel type whose Id equals the
                // load's PresetId; First throws if none matches.
                productVM.IconRepresentation.IconSource = ProductImageHelper.LoadIcon(productVM.Load.Product.Channels.First().Type.Presets.First(p => p.Id == productVM.Load.PresetId).Icon.ImageMedium, true);
                if (isZoomOut)
                {
                    productVM.IconRepresentation.Width = ProductIconRepresentation.XSmallWidth;
                    productVM.IconRepresentation.Height = ProductIconRepresentation.XSmallHeight;
                }

                // The channel view model is built from the power device itself rather than from
                // one of its functions.
                var channelVM = new ChannelViewModel(powDevice, productVM) { CanShow = !isEyeChecked };
                productVM.Channels.Add(channelVM);
                productVM.ChannelsDescription.Add(new ChannelDescriptionViewModel(productVM.Channels.First()));

                if (zoneTheProductIsIn != null)
                {
                    productVM.Parent = zoneTheProductIsIn;
                    zoneTheProductIsIn.Products.Add(productVM);
                }
                else
                {
                    Products.Add(productVM);
                }
                return true;
            }

            logger.Error(@"Method AddDeviceToMap : unknown device type => adding the device is cancelled");
            return false;
        }

        public static CatalogProduct RetrieveCatalogProductFromIdBus(string productId)
        {
            // A device keeps its catalog product's ProductId.
            var busProduct = CountryCatalog.Instance.CatalogAmbient.FirstOrDefault(
                            prod => prod.ProductId == productId);
            // Returns null when the ambient catalog has no product with that id;
            // CreateZoneForSolution turns that into an error message.
            return busProduct;
        }

        /// <summary>
        /// Add a new device to this map
        /// </summary>
        /// <param name="projectType">The project type</param>
        /// <param name="device">The device to be added</param>
        /// <param name="x">X coordinate</param>
        /// <param name="y">Y coordinate</param>
        public string AddNewDeviceToMap(ProjectTypeEnum projectType, CatalogProductViewModel product, double X, double Y, bool isZoomOut, bool isEyeChecked)
        {
            // Starts from the catalog icon, which is resized when zoomed out.
            var newProduct = new ProductViewModel
            {
                IconRepresentation = { IconSource = product.IconMediumSource },
                ShowName = ShowNames
            };

            if (isZoomOut)
            {
                newProduct.IconRepresentation.Width = ProductIconRepresentation.XSmallWidth;
                newProduct.IconRepresentation.Height = ProductIconRepresentation.XSmallHeight;
            }

            //affect the device/load informations
            if (product.DeviceModel != null)
            {
                newProduct.Type = ProductType.DeviceProduct;
                newProduct.ProductModel = product.DeviceModel;
                newProduct.ProductId = product.DeviceModel.ProductId;
            }
            // If a catalog entry carries both models, the load settings win because they are
            // applied second.
            if (product.LoadModel != null)
            {
                newProduct.Type = ProductType.LoadProduct;
                newProduct.LoadModel = product.LoadModel;
                newProduct.ProductId = product.LoadModel.Id;
            }

            // Always returns an empty string, even when AddDeviceToMap abandons the add after a
            // warning or a cancelled controller prompt.
            AddDeviceToMap(projectType, newProduct, X, Y, isZoomOut, isEyeChecked);
            return string.Empty;
        }

        public static BusDevice AddBusDevice(Domain domain, CatalogProduct productModel, double x, double y, Line line)
        {
            BusDevice device;

            // Enocean and the free-polarity KNX type are created through DomainDesigner and get
            // the product's default preset when it has presets; any other type goes through
            // DeviceHelper with the given line.
            switch (productModel.BusType)
            {
                case BusType.Enocean:
                    device = DomainDesigner.CreateBusDevice(domain, productModel, "aux");
                    if (device.Product.Presets.Count > 0)
                    {
                        BusDeviceDesigner.ApplyPreset(device, device.Product.Presets.First(p => p.IsDefault), null, true);
                    }
                    break;
                case BusType.KnxFreePolarAndAutoEmission:
                    device = DomainDesigner.CreateBusDevice(domain, productModel, productModel.Model);
                    if (device.Product.Presets.Count > 0)
                    {
                        BusDeviceDesigner.ApplyPreset(device, device.Product.Presets.First(p => p.IsDefault), null, true);
                    }
                    break;
                default:
                    device = DeviceHelper.CreateDevice(domain, productModel, "device", line, 4);
                    break;
            }

            // Every bus device is placed at the given map coordinates before being returned.
            DeviceDesigner.SetMap(device, x, y);
            return device;
        }

        public static PowerDevice AddPowerDevice(Domain domain, Product loadModel, double x, double y)
        {
            // Power devices share one creation route, and their map position is set right away.
            var device = DomainDesigner.CreatePowerDevice(domain, loadModel, "power");
            DeviceDesigner.SetMap(device, x, y);
            return device;
        }

        /// <summary>
        /// Remove a given device from this map
        /// </summary>
        /// <param name="device">The device to be removed</param>
        public void RemoveDeviceFromMap(ProductViewModel device)
        {
            // Links are copied to a list because removing a member can remove the whole card from
            // Links; as in RemoveLinskInZone, the member is selected first.
            var links = Links.ToList();
            foreach (var link in links)
            {
                foreach (var member in device.Channels)
                {
                    var linkToDelete = link.Members.FirstOrDefault(m => m.ParentDevice == member.ParentDevice);
                    if (linkToDelete != null)
                    {
                        UnSelectAllLink();
                        UpdateSelectedLinkMember(linkToDelete, link);
                        RemoveLinkMember(linkToDelete, link);
                        UnSelectAllLink();
                    }
                }
            }
            // Removing the product with the catalog id compared here flags the controller as
            // needing configuration, when a controller exists.
            if (device.Device is not null && device.Device.CatalogProduct is not null && device.Device.CatalogProduct.ProductId == "airzone.di6Flexa3App")
            {
                var controllerDevice = ControllerManager.GetControllerDevice();
                if (controllerDevice != null)
                {
                    BusDeviceDesigner.SetBusState(controllerDevice, BusDeviceBusState.DeviceConfigurationNeeded, false);
                }
            }

            if (device.Type == ProductType.DeviceProduct)
            {
                // The core device is deleted through the floor domain even when the product sits
                // in a zone; its custom parameters are then dropped by device Id.
                RemoveBusDevice(floor, device.Device);
                var customParameterHelper = new DeviceCustomParameterHelper();
                customParameterHelper.RemoveDevice(device.Device.Id);
            }
            if (device.Type == ProductType.LoadProduct)
            {
                RemovePowerDevice(floor, device.Load);
            }

            if (device.Parent != null)
            {
                device.Parent.RemoveDevice(device);

                // must offset, in hierarchy, if parent then relative dessin position
                device.X += device.Parent.X;
                // Example: a product at (5,5) in a parent at X 100, Y 50 ends at (105,55).
                device.Y += device.Parent.Y;

                device.Parent = null;
            }
            else
            {
                Products.Remove(device);

            }
        }

        public static void RemoveBusDevice(Domain domain, BusDevice busDevice)
        {
            //if the device has been fully configured then we need to come back to a configuration needed state
            if (busDevice is not null && BusDeviceDesigner.IsConfigured(busDevice))
            {
                // With no controller, the bus state is left as it is and the device is still
                // deleted.
                var controllerDevice = ControllerManager.GetControllerDevice();
                if (controllerDevice is not null)
                {
                    BusDeviceDesigner.SetBusState(controllerDevice, BusDeviceBusState.DeviceConfigurationNeeded, false);
                }
            }
            DomainDesigner.DeleteDevice(domain, busDevice);
        }

        public static void RemovePowerDevice(Domain domain, PowerDevice powerDevice)
        {
            DomainDesigner.DeleteDevice(domain, powerDevice);
        }
        #endregion

        #region Link design

        public void DisableLinkMemberCompatibility()
        {
            // Clears compatibility on every channel of every product, at all levels, and on every
            // link.
            var products = GetAllProducts();

            products.ToList().ForEach(p =>
            {
                p.Channels.ToList().ForEach(c =>
                {
                    c.IsCompatible = false;
                });
            });

            Links.ToList().ForEach(l => l.IsCompatible = false);
        }

        public void UnSelectAllLink()
        {
            // Clears link selection state and puts every card back at the floor link opacity.
            SelectedLink = null;
            SelectedLinkMember = null;

            foreach (var link in Links)
            {
                link.IsSelected = false;
                link.HasSelectedChannel = false;
                foreach (var member in link.Members)
                {
                    member.IsSelected = false;
                }

                //force card opacity to match floor opacity
                if (link.Opacity != SelectedLinkOpacityForFloor)
                {
                    link.Opacity = SelectedLinkOpacityForFloor;
                }
            }
        }

        public void UpdateSelectedLinkMember(ChannelViewModel newSelectedLinkMember, LinkViewModel parentLink)
        {
            //allows links selection without channel selection
            parentLink!.HasSelectedChannel = true;
            SelectedLink = parentLink;

            if (newSelectedLinkMember != null)
            {
                SelectedLinkMember = newSelectedLinkMember;
                // With a member, the link's selected state comes from LinkHelper.SelectAllLink for
                // that member's function.
                SelectedLink.IsSelected = LinkHelper.SelectAllLink(newSelectedLinkMember.Function, parentLink);
            }
            else
            {
                //fallback to first channel of the link
                SelectedLinkMember = parentLink.Members.First();
                SelectedLink.IsSelected = true;
            }
        }

        public void RemoveLinkMember(ChannelViewModel linkMemberToRemove, LinkViewModel parentLink)
        {
            try
            {
                if (parentLink != null)
                {

                    // Computed before any removal. Example: members on floors A, A and B give two
                    // distinct floors, so the link spans floors.
                    var multipleFloorLink = parentLink.Members.Select(LinkHelper.GetFloorDomain).Distinct().Count() > 1;

                    // The core member is deleted first, then the view model member.
                    var member = parentLink.CoreLink.GetMember(linkMemberToRemove.Function);
                    if (member != null)
                    {
                        LinkDesigner.DeleteMember(parentLink.CoreLink, member);
                    }
                    parentLink.Members.Remove(linkMemberToRemove);
                    if (parentLink.IsSelected)
                    {
                        // A selected link is deleted entirely, from the core floor and from the
                        // cards.
                        var linkCore = this.floor.GetLinks().FirstOrDefault(l => l.Id == parentLink.CoreLink.Id);
                        if (linkCore != null)
                        {
                            LinkDesigner.DeleteLink(floor, linkCore);
                        }

                        Links.Remove(parentLink);
                    }
                    else if (multipleFloorLink && parentLink.Members.Count(c =>
                    {
                        // A member's floor is the floor above its device's domain (zones included).
                        return LinkHelper.GetFloorDomain(c).Id == floor.Id;
                    }) == 0)
                    {
                        // For a link spanning floors, the card leaves this floor once no remaining
                        // member is on it; the core link is kept.
                        Links.Remove(parentLink);
                    }

                    SelectedLink = null;
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and shown to the user; a null parentLink does nothing.
                ModalDialogWindow.ShowModalDialog(Application.Current.MainWindow, "this link could not be deleted, please contact support", true,
                    Resources_Design.errorModalTitle, DialogButtons.Ok, DialogIcon.Error);
                logger.Error(e.ToString());
            }
        }

        public void HideShowLinks(bool canShow, bool sceneMode = false)
        {
            // Links show only when canShow is true and scene mode is off, while channels show when
            // either is true. Example: with sceneMode true, every link is hidden and every channel
            // shown.
            Links.ToList().ForEach(l => { l.CanShow = !sceneMode & canShow; });
            GetAllProducts().ToList().ForEach(p =>
            {
                p.Channels.ToList().ForEach(c =>
                {
                    c.CanShow = (canShow | sceneMode);
                });
            });
        }

        public void FilterLinks(IEnumerable<string> filters)
        {
            // Hides every channel first, then lets each link and each product show again what
            // matches the filters; each GetAllProducts call builds a fresh merged list.
            GetAllProducts().ToList().ForEach(p =>
            {
                p.Channels.ToList().ForEach(c => { c.CanShow = false; });
            });

            Links.ToList().ForEach(l => { l.FilterLink(filters); });

            GetAllProducts().ToList().ForEach(p =>
            {
                p.FilterChannel(filters);
            });
        }

        /// <summary>
        /// Manage all selection by passing all selectable Items on the floor
        /// </summary>
        public void UpdateSelectedItemOnFloor(SelectableItem newSelectedItem, LinkViewModel parentLink = null, bool multiSelection = false, bool selectTool = false)
        {
            // Without multiSelection, the previous item and link selections are cleared first.
            if (!multiSelection)
            {
                UnselectItems();
                UnSelectAllLink();
            }

            // A null item with a parent link uses the link's first member as the item to select.
            SelectableItem newItemToSelect = newSelectedItem is null && parentLink != null ? parentLink.Members.First() : newSelectedItem;
            // == new selection ==
            // change selected item
            if (newItemToSelect != null)
            {
                // The select tool always adds the item; a normal click toggles it in and out of
                // SelectedItems.
                if (selectTool)
                {
                    newItemToSelect.IsSelected = true;
                    SelectedItems.Add(newItemToSelect);
                }
                else
                {
                    if (newItemToSelect.IsSelected)
                    {
                        newItemToSelect.IsSelected = false;
                        SelectedItems.Remove(newItemToSelect);
                    }
                    else
                    {
                        newItemToSelect.IsSelected = true;
                        SelectedItems.Add(newItemToSelect);
                    }
                }

            }

            // change selected Zone and Device
            SelectedZone = newSelectedItem is ZoneViewModel zoneViewModel ? zoneViewModel : null;
            SelectedProduct = newSelectedItem is ProductViewModel productViewModel ? productViewModel : null;

            // == Manage Link Card and their Channels visibility == (+ if a device is selected)
            if (newSelectedItem is ProductViewModel)
            {
                // Each link holding a channel of the selected product is made visible together
                // with its members, and the product's channels are shown.
                foreach (var link in Links.Where(l => l.Members.Any(m => m.ParentDevice == SelectedProduct)).ToList())
                {
                    //only show the selected device
                    SelectedProduct.Channels.ToList().ForEach(c => c.CanShow = true);

                    //show possible selected device linkmember
                    if (link != null)
                    {
                        if (!link.CanShow)
                        {
                            link.CanShow = true;
                            link.Members.ToList().ForEach(m => m.CanShow = true);
                        }

                        //we need to set opacity to 100 otherwise the else if in the hide/show link will set to 70 the link opacity and then the animation will not work
                        if (SelectedLinkOpacityForFloor != 100)
                        {
                            link.Opacity = 100;
                        }
                    }
                }
            }

            // A channel, or a null item with a parent link, also updates the link selection; the
            // null case falls back to the first member.
            if ((newSelectedItem is ChannelViewModel) || (newSelectedItem == null))
            {
                if (parentLink is not null)
                {
                    UpdateSelectedLinkMember((ChannelViewModel)newSelectedItem, parentLink);
                }
            }
        }

        public void UnselectItems()
        {
            // Null entries are skipped, and the list is emptied afterwards.
            foreach (var si in SelectedItems)
            {
                if (si is not null)
                {
                    si.IsSelected = false;
                    //necessary to be unselect correctly after a floor change
                    si.CanEdit = false;
                }
            }
            SelectedItems.Clear();
        }

        #endregion

        #region persistence

        private void SetFloorUiState()
        {
            // All five view settings are saved as one blob keyed by the floor Id, so each floor
            // keeps its own view.
            var state = new FloorUiState(zoom, horizontalOffset, verticalOffset, selectedOpacityForFloor, SelectedLinkOpacityForFloor);

            ProjectManagerService.SaveBlob(omegaProject.Installation, BlobIdentifiers.GetFloorsUiStateBlobId(floor.Id), state);
        }

        private void GetFloorUiState()
        {
            // Runs before the change handler is attached, so the values set below are not saved
            // back.
            var state = ProjectManagerService.GetBlob<FloorUiState>(omegaProject.Installation, BlobIdentifiers.GetFloorsUiStateBlobId(floor.Id));

            var previousAppVersion = new Version("1.2.0.0");
            // Get the project application version because there is a modification on the opacity min value in the version 1.2.0.0
            var isApplicationVersionBeforeMinOpacityChanges = !Version.TryParse(omegaProject.Project.ProjectApplicationVersion, out var  projectApplicationVersion) || projectApplicationVersion <= previousAppVersion;

            if (state == null)
            {
                // With no saved state, the floor opens as a new plan at zoom 1 with both opacities
                // at 70.
                IsNewPlan = true;
                Zoom = 1;
                SelectedOpacityForFloor = 70;
                SelectedLinkOpacityForFloor = 70;
            }
            else
            {
                if (state is FloorUiState floorUiState)
                {
                    Zoom = floorUiState.Zoom;

                    // if the opacity is <= to 10, it needs to be reset to what it should be
                    SelectedOpacityForFloor = floorUiState.Opacity <= 10 && isApplicationVersionBeforeMinOpacityChanges ? 70 : floorUiState.Opacity;

                    // A link opacity below 10 is always reset to 70, whatever the project version;
                    // exactly 10 is kept.
                    SelectedLinkOpacityForFloor = floorUiState.LinkOpacity < 10 ? 70 : floorUiState.LinkOpacity;
                    HorizontalOffset = floorUiState.HorizontalOffset;
                    VerticalOffset = floorUiState.VerticalOffset;
                }
            }
        }

        #endregion

        //On close
        public void Dispose()
        {
            // Top-level zones are disposed individually. The collections are then emptied and set
            // to null, so most members fail if called afterwards.
            foreach (var zone in Zones)
            {
                zone.Dispose();
            }

            Zones.Clear();
            Zones = null;

            Links.Clear();
            Links = null;

            Products.Clear();
            Products = null;
        }

        #endregion
    }
}
