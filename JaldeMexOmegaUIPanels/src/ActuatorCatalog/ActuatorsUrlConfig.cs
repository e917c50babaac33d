using System;
using System.Collections.Generic;

namespace JaldeMex.Omega.UI.Panels.ActuatorCatalog
{
	/// <summary>
	/// User guide links of the actuators, by catalog product id. A product without an entry has
	/// no link.
	/// </summary>
	public class ActuatorsUrlConfig
	{
		public Dictionary<string, string> UserGuides { get; } = new Dictionary<string, string>();

		public Uri GetUserGuideLink(string productId)
		{
			string url;
			if (productId != null && UserGuides.TryGetValue(productId, out url) && !string.IsNullOrEmpty(url))
			{
				return new Uri(url);
			}

			return null;
		}
	}
}
