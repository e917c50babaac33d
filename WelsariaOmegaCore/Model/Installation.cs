using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Welsaria.Omega.Core.Library.Products;

namespace Welsaria.Omega.Core.Model
{
	/// <summary>
	/// The root of a project's domain tree, with its group addresses and named blobs (data the
	/// screens keep with the project). It lives in the project file DatabaseFactory opens; saving a
	/// blob writes that file.
	/// </summary>
	public class Installation : Domain
	{
		public Dictionary<string, byte[]> Blobs { get; set; } = new Dictionary<string, byte[]>();
		public List<GroupAddress> GroupAddresses { get; set; } = new List<GroupAddress>();
		public List<Scene> Scenes { get; set; } = new List<Scene>();

		/// <summary>
		/// The project file this installation was read from; null for one not kept in a file.
		/// </summary>
		[JsonIgnore]
		public string Path { get; internal set; }

		public Installation()
		{
			DomainType = DomainType.Installation;
		}

		public void SaveBlob(string blobId, byte[] data)
		{
			Blobs[blobId] = data;
			Save();
		}

		/// <summary>
		/// Null when no blob has that id.
		/// </summary>
		public byte[] GetBlob(string blobId)
		{
			return Blobs.TryGetValue(blobId, out byte[] data) ? data : null;
		}

		public void DeleteBlob(string blobId)
		{
			if (Blobs.Remove(blobId))
			{
				Save();
			}
		}

		public void Save()
		{
			DatabaseFactory.Save(this);
		}

		/// <summary>
		/// Every domain under the installation (not the installation itself).
		/// </summary>
		public IReadOnlyCollection<Domain> GetAllDomains()
		{
			return Children.SelectMany(Flatten).ToList();
		}

		public List<Domain> GetBuildings()
		{
			return GetAllDomains().Where(d => d.DomainType == DomainType.Building).ToList();
		}

		/// <summary>
		/// The panels (electrical distribution boards); 0 gives every panel.
		/// </summary>
		public IReadOnlyCollection<Domain> GetPanels(DomainType panelType = 0)
		{
			return GetAllDomains().Where(d => d.DomainType == DomainType.Panel && (panelType == 0 || d.DomainType == panelType)).ToList();
		}

		public IReadOnlyCollection<AbstractDevice> GetDevices(DeviceType deviceType = DeviceType.All)
		{
			IEnumerable<AbstractDevice> devices = GetAllDevices();
			switch (deviceType)
			{
				case DeviceType.Bus:
					devices = devices.OfType<BusDevice>();
					break;
				case DeviceType.Load:
					devices = devices.OfType<PowerDevice>();
					break;
			}
			return devices.ToList();
		}

		public IReadOnlyCollection<GroupAddress> GetGroupAddresses()
		{
			return GroupAddresses.ToList();
		}

		/// <summary>
		/// Group addresses chosen by kind: onlyForced keeps the forced ones, withLinks those of
		/// links, withSupervision the supervision ones, onlyConfigured those written to devices.
		/// </summary>
		public IReadOnlyCollection<GroupAddress> GetGroupAddresses(bool onlyForced, bool withLinks, bool withSupervision, bool onlyConfigured)
		{
			return GroupAddresses.Where(g => (!onlyForced || g.IsForced) && (!onlyConfigured || g.IsConfigured)
				&& ((withLinks && g.Link != null) || (withSupervision && g.IsSupervision))).OrderBy(g => g.Address).ToList();
		}

		public IEnumerable<Scene> GetScenes()
		{
			return Scenes.ToList();
		}

	}
}
