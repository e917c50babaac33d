using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using JaldeMex.Omega.Common.Controls;
using JaldeMex.Omega.Common.Controls.Toaster;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.Events;
using JaldeMex.Omega.Services.ProjectManagement;
using JaldeMex.Omega.UI.Design.Domains;
using JaldeMex.Omega.UI.Design.OmegaProduct;
using JaldeMex.Omega.UI.Design.Scene;
using JaldeMex.Omega.UI.Design.Scene.Catalog;
using NLog;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Design
{
	/// <summary>
	/// Data context of the design view: the floors of the project's building, the selected one,
	/// scenes, copy/paste buffers, link filters and the view switches the floors read.
	/// </summary>
	public class DesignViewModel : NotifyPropertyChangedBase
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();
		private const string LinkFiltersBlobId = "DesignLinkFilters";

		private readonly OmegaProject omegaProject;
		private FloorViewModel selectedFloor;
		private SceneViewModel selectedScene;
		private bool isFloorLoading;

		public event EventHandler<NotificationToasterEventArgs> NotifyToast;

		public event EventHandler NotifySceneParamChanged;

		public event Action OnEmptyAndCloseParametersPanel;

		public DesignViewModel(OmegaProject omegaProject)
		{
			this.omegaProject = omegaProject;
			var installation = omegaProject.Installation;
			DefaultBuilding = DomainDesigner.GetAllChildren(installation).FirstOrDefault(d => d.DomainType == DomainType.Building) ?? installation;
			Floors = new ObservableCollection<FloorViewModel>(DefaultBuilding.GetChildren()
				.Where(d => d.DomainType == DomainType.Floor)
				.Select(d => new FloorViewModel(d, omegaProject)));
			Scenes = new ObservableCollection<SceneViewModel>(DomainDesigner.GetAllChildren(installation)
				.SelectMany(d => d.GetLinks())
				.Where(l => l.LinkType == LinkType.Scene)
				.Distinct()
				.Select(l => new SceneViewModel(l)));
			SceneCatalog = new SceneCatalogViewModel(Scenes);
			SelectedItemsForCopy = new List<SelectableItem>();
			CopiedLoads = new List<Tuple<ProductViewModel, int>>();
			CopiedBuses = new List<Tuple<ProductViewModel, int>>();
			MultifloorChannelVM = new MultifloorChannelViewModel();
			// The link filter offers the catalog's categories and "other" (links of uncategorised
			// products), the ones FloorViewModel.FilterLinks filters by.
			LinkFilters = LibraryManager.Categories.Select(c => new CheckInput(c.Name, c.Id, false))
				.Concat(new[] { new CheckInput("Other", "other", false) }).ToList();
			SelectedFilters = ProjectManagerService.GetBlob<List<string>>(installation, LinkFiltersBlobId) as List<string>;
			CheckSelectedFilters();
			AddNewFloor = new DelegateCommand(ExecuteAddNewFloor);
			EditFloor = new DelegateCommand(ExecuteEditFloor, () => SelectedFloor != null);
			AddScene = new DelegateCommand(ExecuteAddScene);
			ApplySceneTemplate = new DelegateCommand<string>(ExecuteApplySceneTemplate, t => SelectedScene != null);
			DeleteSelection = new DelegateCommand(() => DeleteItems(SelectedFloor?.SelectedItems.ToList() ?? new List<SelectableItem>(), true));
			SelectedFloor = Floors.FirstOrDefault();
		}

		public DesignView View { get; set; }

		public Domain DefaultBuilding { get; }

		public ObservableCollection<FloorViewModel> Floors { get; }

		public FloorViewModel SelectedFloor
		{
			get { return selectedFloor; }
			set
			{
				if (selectedFloor != value)
				{
					selectedFloor = value;
					OnPropertyChanged("SelectedFloor");
				}
			}
		}

		public bool IsFloorLoading
		{
			get { return isFloorLoading; }
			set { isFloorLoading = value; OnPropertyChanged("IsFloorLoading"); }
		}

		/// <summary>
		/// Zoom at which the whole plan fits the workspace.
		/// </summary>
		public double MinimumZoom { get; set; }

		public bool IsZoomOut { get; set; }

		/// <summary>
		/// Links are hidden (channels start with CanShow false).
		/// </summary>
		public bool IsEyeChecked { get; set; }

		/// <summary>
		/// Counts the zones drawn in this session.
		/// </summary>
		public int ZoneIndex { get; set; }

		/// <summary>
		/// Where the last drop on the plan happened, in plan units.
		/// </summary>
		public double FloorXPosition { get; set; }

		public double FloorYPosition { get; set; }

		public MultifloorChannelViewModel MultifloorChannelVM { get; }

		public ObservableCollection<SceneViewModel> Scenes { get; }

		public SceneCatalogViewModel SceneCatalog { get; }

		public SceneViewModel SelectedScene
		{
			get { return selectedScene; }
			set
			{
				if (selectedScene != value)
				{
					selectedScene = value;
					OnPropertyChanged("SelectedScene");
				}
			}
		}

		/// <summary>
		/// Categories of the link filter; null shows every link.
		/// </summary>
		public List<string> SelectedFilters { get; set; }

		/// <summary>
		/// The link filter's choices: Label is shown, Description is the category id.
		/// </summary>
		public List<CheckInput> LinkFilters { get; }

		public List<SelectableItem> SelectedItemsForCopy { get; set; }

		public List<LinkViewModel> SelectedLinksForCopy { get; set; }

		/// <summary>
		/// Pasted loads and bus devices with the id of the device they copy.
		/// </summary>
		public List<Tuple<ProductViewModel, int>> CopiedLoads { get; set; }

		public List<Tuple<ProductViewModel, int>> CopiedBuses { get; set; }

		public ICommand AddNewFloor { get; }

		/// <summary>
		/// Opens the floor dialog on the selected floor and keeps what it gives.
		/// </summary>
		public ICommand EditFloor { get; }

		public ICommand AddScene { get; }

		/// <summary>
		/// Fills the selected scene from a template of the whole building: Arrive, Leave, LightsOn,
		/// LightsOff, BlindsUp or BlindsDown (SceneHelper's templates).
		/// </summary>
		public ICommand ApplySceneTemplate { get; }

		public ICommand DeleteSelection { get; }

		public void ShowNames(bool show)
		{
			foreach (var floor in Floors)
			{
				floor.ShowNames = show;
				foreach (var zone in floor.Zones ?? new ObservableCollection<ZoneViewModel>())
				{
					zone.ShowName = show;
				}
				foreach (var product in floor.GetAllProducts())
				{
					product.ShowName = show;
				}
			}
		}

		/// <summary>
		/// Makes the scene picked in the scene panel the edited one, marks the channels of every
		/// floor against it and tells the view to show its parameters.
		/// </summary>
		public void SelectSceneFromCatalog()
		{
			SelectedScene = SceneCatalog.SelectedCatalogItem as SceneViewModel;
			SceneHelper.CheckSceneCompatibility(SelectedScene, Scenes, Floors, SceneCatalog);
			NotifySceneParamChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Makes a scene: a link on the building and the installation's scene on it, numbered with
		/// the others (SceneDesigner.ApplyScenes makes the link a scene link). It joins the scene
		/// list and becomes the one edited; channels are then added by clicking them.
		/// </summary>
		private void ExecuteAddScene()
		{
			var installation = omegaProject.Installation;
			var link = LinkDesigner.CreateLink(DefaultBuilding, "Scene " + (installation.Scenes.Count + 1));
			installation.Scenes.Add(new Welsaria.Omega.Core.Model.Scene { Id = link.Id, Name = link.Name, Link = link });
			SceneDesigner.ApplyScenes(installation);
			var scene = new SceneViewModel(link);
			Scenes.Add(scene);
			SceneCatalog.AllProducts.Add(scene);
			SceneCatalog.SelectedCatalogItem = scene;
			if (SelectedFloor != null)
			{
				SceneHelper.SceneAnimation(SelectedFloor, true);
			}
		}

		private void ExecuteApplySceneTemplate(string template)
		{
			switch (template)
			{
				case "Arrive":
					SceneHelper.ApplyEnterBuildingTemplate(Floors, SelectedScene, Scenes);
					break;
				case "Leave":
					SceneHelper.ApplyLeaveBuildingTemplate(Floors, SelectedScene, Scenes);
					break;
				case "LightsOn":
				case "LightsOff":
					SceneHelper.ApplyLightBuildingTemplate(Floors, SelectedScene, Scenes, template == "LightsOff");
					break;
				case "BlindsUp":
				case "BlindsDown":
					SceneHelper.ApplyBlindBuildingTemplate(Floors, SelectedScene, Scenes, template == "BlindsDown");
					break;
			}
			SelectedScene.OnPropertyChanged("MemberValues");
			NotifySceneParamChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Gives each scene the channels of the floors whose functions are members of its link.
		/// </summary>
		private void LoadSceneMembers()
		{
			var channels = Floors.SelectMany(f => f.GetAllProducts()).SelectMany(p => p.Channels).ToList();
			foreach (var scene in Scenes)
			{
				scene.LoadMembers(channels);
			}
		}

		/// <summary>
		/// Reads every floor's zones, products and links from the core (a floor picked later, the
		/// scene marks and the screenshots need them), then the multi-floor links kept on the
		/// building, each shown on the floors of its members.
		/// </summary>
		public void LoadFloorProductsAndLinks()
		{
			foreach (var floor in Floors)
			{
				floor.UpdateProductsAndLinks();
			}
			LinkHelper.InitializeLinks(DefaultBuilding, new ObservableCollection<ProductViewModel>(Floors.SelectMany(f => f.GetAllProducts())), Floors.ToList());
			LoadSceneMembers();
			Filtering();
		}

		public void UnloadFloorProductsAndLinks()
		{
			if (SelectedFloor != null)
			{
				SelectedFloor.UnselectItems();
				OnEmptyAndCloseParametersPanel?.Invoke();
			}
		}

		/// <summary>
		/// A third-party product joined the catalog: the plan's products are read again.
		/// </summary>
		public void UpdateThirdPartyDeviceCatalog(UpdateThirdPartyCatalogEventMessage message)
		{
			LoadFloorProductsAndLinks();
		}

		public void SetScenePanelOpen()
		{
			omegaProject.Project.CurrentOpenSidePanel = SidePanelEnum.Scene;
		}

		public void SetCatalogPanelOpen()
		{
			omegaProject.Project.CurrentOpenSidePanel = SidePanelEnum.Catalog;
		}

		/// <summary>
		/// Applies the link filter saved with the installation.
		/// </summary>
		public void SelectFilterFromBlob()
		{
			SelectedFilters = ProjectManagerService.GetBlob<List<string>>(omegaProject.Installation, LinkFiltersBlobId) as List<string>;
			CheckSelectedFilters();
			Filtering();
		}

		/// <summary>
		/// Checks the filter's choices that are saved; with none saved, every one (all links show).
		/// </summary>
		private void CheckSelectedFilters()
		{
			foreach (var filter in LinkFilters)
			{
				filter.IsChecked = SelectedFilters == null || SelectedFilters.Contains(filter.Description);
			}
		}

		/// <summary>
		/// Takes the checked choices as the link filter, saves it and applies it.
		/// </summary>
		public void CategoriesChanged()
		{
			SelectedFilters = LinkFilters.Where(f => f.IsChecked).Select(f => f.Description).ToList();
			ProjectManagerService.SaveBlob(omegaProject.Installation, LinkFiltersBlobId, SelectedFilters);
			Filtering();
		}

		public void Filtering()
		{
			if (SelectedFloor != null && SelectedFilters != null)
			{
				SelectedFloor.FilterLinks(SelectedFilters);
			}
		}

		/// <summary>
		/// Selects the products of the floor whose name contains the keyword (none for an empty
		/// keyword).
		/// </summary>
		public void SearchProducts(string keyword)
		{
			if (SelectedFloor == null)
			{
				return;
			}
			SelectedFloor.UnselectItems();
			if (string.IsNullOrWhiteSpace(keyword))
			{
				return;
			}
			foreach (var product in SelectedFloor.GetAllProducts().Where(p => p.Name != null && p.Name.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0))
			{
				SelectedFloor.UpdateSelectedItemOnFloor(product, null, true);
			}
		}

		/// <summary>
		/// Keeps the links of a copied product's channels to copy them with it.
		/// </summary>
		public void GetLinksWhenCopying(ProductViewModel product)
		{
			if (SelectedLinksForCopy == null)
			{
				SelectedLinksForCopy = new List<LinkViewModel>();
			}
			foreach (var link in SelectedFloor.Links.Where(l => l.Members.Any(m => m.ParentDevice == product)))
			{
				if (!SelectedLinksForCopy.Contains(link))
				{
					SelectedLinksForCopy.Add(link);
				}
			}
		}

		/// <summary>
		/// Removes zones, subzones, products and links. withConfirmation is not read: no caller's
		/// question text exists in Resources_Design.
		/// </summary>
		public void DeleteItems(List<SelectableItem> items, bool withConfirmation)
		{
			if (SelectedFloor == null || items == null || !items.Any())
			{
				return;
			}
			foreach (var item in items)
			{
				switch (item)
				{
					case ZoneViewModel zone:
						SelectedFloor.DeleteZone(zone);
						break;
					case ProductViewModel product:
						SelectedFloor.RemoveDeviceFromMap(product);
						break;
					case ChannelViewModel member when SelectedFloor.SelectedLink != null:
						SelectedFloor.RemoveLinkMember(member, SelectedFloor.SelectedLink);
						break;
					case LinkViewModel link:
						foreach (var member in link.Members.ToList())
						{
							SelectedFloor.RemoveLinkMember(member, link);
						}
						break;
				}
			}
			SelectedFloor.UnselectItems();
			OnEmptyAndCloseParametersPanel?.Invoke();
			EventAggregator.Instance.Publish(new UpdateBomDevicesCountEventMessage());
		}

		/// <summary>
		/// Pastes the copied products (those not travelling inside a pasted zone) so the copied
		/// block's top-left lands on the pointer; each new device keeps the model of its original.
		/// </summary>
		public void CopyDevices(double mousePosX, double mousePosY, double minX, double minY, double zoom)
		{
			double dx = mousePosX / zoom - minX;
			double dy = mousePosY / zoom - minY;
			foreach (var original in SelectedItemsForCopy.OfType<ProductViewModel>())
			{
				if (original.Parent != null && SelectedItemsForCopy.Contains(original.Parent))
				{
					continue;
				}
				var copy = new ProductViewModel
				{
					Type = original.Type,
					ProductModel = original.ProductModel,
					LoadModel = original.LoadModel,
					ProductId = original.ProductId,
					ShowName = original.ShowName
				};
				copy.IconRepresentation.IconSource = original.IconRepresentation.IconSource;
				SelectedFloor.AddDeviceToMap(omegaProject.Project.ProjectType, copy, original.X + dx, original.Y + dy, IsZoomOut, IsEyeChecked);
				if (original.Load != null)
				{
					CopiedLoads.Add(Tuple.Create(copy, original.Id));
				}
				else
				{
					CopiedBuses.Add(Tuple.Create(copy, original.Id));
				}
			}
		}

		/// <summary>
		/// Recreates the copied links between the pasted products: each member whose device was
		/// pasted becomes the channel at the same position on the copy; links with fewer than two
		/// such members are skipped. The link card moves by the paste offset.
		/// </summary>
		public void CreateLinksOnCopiedObjects(double differenceMouseX, double differenceMouseY)
		{
			if (SelectedLinksForCopy == null)
			{
				return;
			}
			var copies = CopiedBuses.Concat(CopiedLoads).ToList();
			foreach (var link in SelectedLinksForCopy)
			{
				var members = new List<ChannelViewModel>();
				foreach (var member in link.Members)
				{
					var copy = copies.FirstOrDefault(c => member.ParentDevice != null && c.Item2 == member.ParentDevice.Id);
					if (copy != null)
					{
						int index = member.ParentDevice.Channels.IndexOf(member);
						if (index >= 0 && index < copy.Item1.Channels.Count)
						{
							members.Add(copy.Item1.Channels[index]);
						}
					}
				}
				if (members.Count < 2)
				{
					continue;
				}
				var cardPoint = new System.Windows.Point(link.X + differenceMouseX, link.Y + differenceMouseY);
				// As a drag does: a new link is selected and the second member checked against the
				// first; the others then join the created link's card.
				SelectedFloor.UnSelectAllLink();
				SelectedFloor.SelectedLink = new LinkViewModel { Opacity = SelectedFloor.SelectedLinkOpacityForFloor };
				LinkHelper.CheckLinkMemberCompatibility(members[0], members[1].ParentDevice, null, SelectedFloor.Links);
				for (int i = 1; i < members.Count && (i == 1 || SelectedFloor.SelectedLink?.CoreLink != null); i++)
				{
					var first = i == 1 ? members[0] : members[i];
					LinkHelper.AddOrUpdateLink(SelectedFloor.Floor, SelectedFloor, first, members[i], cardPoint, i > 1, out string warning);
					if (!string.IsNullOrEmpty(warning))
					{
						logger.Warn("Copied link {0}: {1}", link.CoreLink?.Name, warning);
					}
				}
			}
			SelectedLinksForCopy = null;
		}

		/// <summary>
		/// Shows the floor dialog, on the floor given or for a new one (null); what it was given, or
		/// null when it was not confirmed.
		/// </summary>
		private Floor.FloorInformationViewModel ShowFloorInformation(FloorViewModel floor)
		{
			var floorInformation = new Floor.FloorInformation(omegaProject.ProjectMetadata.Path, Floors.Select(f => f.Name), floor);
			var window = new JaldeMex.Omega.Common.Controls.ModalDialogWindow(View != null ? System.Windows.Window.GetWindow(View) : null, floorInformation, true,
				string.Empty, JaldeMex.Omega.Common.Controls.DialogButtons.None);
			floorInformation.ViewModel.CloseModal = window.Close;
			window.ShowDialog();
			return floorInformation.ViewModel.ButtonResult == JaldeMex.Omega.Common.Controls.DialogButtonResult.Ok ? floorInformation.ViewModel : null;
		}

		/// <summary>
		/// Opens the floor dialog and adds the floor it describes to the building.
		/// </summary>
		private void ExecuteAddNewFloor()
		{
			var floorInformation = ShowFloorInformation(null);
			if (floorInformation != null)
			{
				var domain = DomainDesigner.CreateChild(DefaultBuilding, floorInformation.Name, floorInformation.Description);
				domain.DomainType = DomainType.Floor;
				DomainDesigner.SetImage(domain, floorInformation.Plan);
				var floor = new FloorViewModel(domain, omegaProject, true);
				Floors.Add(floor);
				omegaProject.Project.Floors = Floors.Count;
				SelectedFloor = floor;
			}
		}

		private void ExecuteEditFloor()
		{
			var floorInformation = ShowFloorInformation(SelectedFloor);
			if (floorInformation != null)
			{
				var domain = SelectedFloor.Floor;
				domain.Name = floorInformation.Name;
				domain.Description = floorInformation.Description;
				DomainDesigner.SetImage(domain, floorInformation.Plan);
				SelectedFloor.Name = domain.Name;
				SelectedFloor.Description = domain.Description;
				SelectedFloor.Plan = JaldeMex.Omega.Modules.Import.Import.ByteArrayToBitmapImage(domain.Image);
			}
		}

		internal void RaiseToast(Criticity criticity, string message, string title)
		{
			NotifyToast?.Invoke(this, new NotificationToasterEventArgs { Criticity = criticity, Message = message, Title = title });
		}
	}
}
