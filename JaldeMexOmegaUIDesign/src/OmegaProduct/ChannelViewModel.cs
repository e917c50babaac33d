using System.Linq;
using Welsaria.Omega.Core.Design;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Design.OmegaProduct
{
	/// <summary>
	/// One channel (function) of a product on the plan: the end a link is dragged from or to, and
	/// the unit a scene holds. The scene flags are set by SceneHelper, IsCompatible by LinkHelper.
	/// </summary>
	public class ChannelViewModel : SelectableItem
	{
		private bool canShow = true;
		private bool isCompatible;
		private bool isInScene;
		private bool isInSelectedScene;
		private bool isInNewScene;
		private bool isSceneCompatible;
		private bool isInCentralCommand;

		public ChannelViewModel(IFunction function, ProductViewModel parentDevice)
		{
			Function = function;
			ParentDevice = parentDevice;
			if (function != null)
			{
				Id = function.Id;
				Name = function.Name;
				EffectiveDirection = function.Direction;
			}
			var productModel = parentDevice?.ProductModel;
			if (productModel != null)
			{
				BusinessCat = LibraryManager.Categories.FirstOrDefault(c => productModel.IsInCategory(c))?.Id;
			}
		}

		public string Id { get; set; }

		public string Name { get; set; }

		public IFunction Function { get; }

		/// <summary>
		/// The core function when the channel belongs to a bus device, else null.
		/// </summary>
		public BusFunction BusFunction => Function as BusFunction;

		public ProductViewModel ParentDevice { get; }

		/// <summary>
		/// Catalog category of the product, read by the link filter; null when uncategorised.
		/// </summary>
		public string BusinessCat { get; set; }

		/// <summary>
		/// Direction the channel takes in the link being built (a bidirectional channel becomes
		/// input or output).
		/// </summary>
		public FunctionDirection EffectiveDirection { get; set; }

		public bool CanShow
		{
			get { return canShow; }
			set { if (canShow != value) { canShow = value; OnPropertyChanged("CanShow"); } }
		}

		/// <summary>
		/// The channel can be linked to the one being dragged.
		/// </summary>
		public bool IsCompatible
		{
			get { return isCompatible; }
			set { if (isCompatible != value) { isCompatible = value; OnPropertyChanged("IsCompatible"); } }
		}

		public bool IsInScene
		{
			get { return isInScene; }
			set { if (isInScene != value) { isInScene = value; OnPropertyChanged("IsInScene"); } }
		}

		public bool IsInSelectedScene
		{
			get { return isInSelectedScene; }
			set { if (isInSelectedScene != value) { isInSelectedScene = value; OnPropertyChanged("IsInSelectedScene"); } }
		}

		public bool IsInNewScene
		{
			get { return isInNewScene; }
			set { if (isInNewScene != value) { isInNewScene = value; OnPropertyChanged("IsInNewScene"); } }
		}

		public bool IsSceneCompatible
		{
			get { return isSceneCompatible; }
			set { if (isSceneCompatible != value) { isSceneCompatible = value; OnPropertyChanged("IsSceneCompatible"); } }
		}

		/// <summary>
		/// The channel is a member of a central command (a scene link of a DIN product).
		/// </summary>
		public bool IsInCentralCommand
		{
			get { return isInCentralCommand; }
			set { if (isInCentralCommand != value) { isInCentralCommand = value; OnPropertyChanged("IsInCentralCommand"); } }
		}

		/// <summary>
		/// A channel in a scene may still start or end a link when it is a bus channel with scene
		/// slots to spare.
		/// </summary>
		public bool IsLinkableAndSceneCompatible => BusFunction != null && !KnxSceneEngine.HasTooFewSceneSlots(Function);

		/// <summary>
		/// True when the function belongs to at least one link that is not a scene link.
		/// </summary>
		public bool IsLinkedExcludingSceneLink()
		{
			return Function != null && Function.GetLinks().Any(l => l.LinkType != LinkType.Scene);
		}
	}
}
