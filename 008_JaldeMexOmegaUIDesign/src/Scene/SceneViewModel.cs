using System.Collections.ObjectModel;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.UI.Design.OmegaProduct;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Design.Scene
{
	/// <summary>
	/// A scene (Scene set) or a central command (Scene null) and the channels in it. Its core side
	/// is a scene link whose members are the channels' functions.
	/// </summary>
	public class SceneViewModel : NotifyPropertyChangedBase
	{
		public SceneViewModel(Link link)
		{
			Link = link;
			Scene = link?.Scene;
			Members = new ObservableCollection<ChannelViewModel>();
		}

		public Link Link { get; }

		public Welsaria.Omega.Core.Model.Scene Scene { get; }

		public string Name => Link?.Name;

		public ObservableCollection<ChannelViewModel> Members { get; }
	}
}
