using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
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
			Members.CollectionChanged += (s, e) => OnPropertyChanged("MemberValues");
		}

		public Link Link { get; }

		public Welsaria.Omega.Core.Model.Scene Scene { get; }

		public string Name => Link?.Name;

		public ObservableCollection<ChannelViewModel> Members { get; }

		/// <summary>
		/// Takes as members the channels whose functions are members of the link, marked as in a
		/// central command (and in a scene when the scene is set) as SceneHelper marks them.
		/// </summary>
		public void LoadMembers(IEnumerable<ChannelViewModel> channels)
		{
			Members.Clear();
			foreach (var channel in channels.Where(c => c.Function != null && Link.GetMember(c.Function) != null))
			{
				Members.Add(channel);
				channel.IsInCentralCommand = true;
				channel.IsInScene |= Scene != null;
			}
		}

		/// <summary>
		/// Each member with the values it takes in the scene ("Device / Channel: 1 / 100"); a
		/// central command holds none.
		/// </summary>
		public IEnumerable<string> MemberValues => Members.Select(m =>
			m.ParentDevice?.Name + " / " + m.Name + (Scene != null && m.Function != null && Scene.ActuatorValues.TryGetValue(m.Function.Id, out var values)
				? ": " + string.Join(" / ", values.OrderBy(v => v.Key).Select(v => v.Value)) : string.Empty)).ToList();
	}
}
