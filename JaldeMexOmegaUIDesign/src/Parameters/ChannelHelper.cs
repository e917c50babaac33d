using System;
using System.Linq;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.UI.Design.OmegaProduct;
using NLog;
using Welsaria.Omega.Core.Design;

namespace JaldeMex.Omega.UI.Design.Parameters
{
	/// <summary>
	/// Brings a product's channels up to date after a preset or parameter change.
	/// </summary>
	public static class ChannelHelper
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Computes and commits the processor's changes, then refreshes the product: a load's icon
		/// follows its new preset, every channel is re-announced so its controls redraw. Returns
		/// false (and logs) when the change could not be committed.
		/// </summary>
		public static bool TryUpdateChannels(bool isPower, ProductViewModel product, ActivationProcessor processor)
		{
			try
			{
				processor?.ComputeActivation(true);
				processor?.Commit();
				if (product == null)
				{
					return true;
				}
				if (isPower && product.Load != null)
				{
					var preset = product.Load.Product?.Channels.First().Type.Presets.FirstOrDefault(p => p.Id == product.Load.PresetId);
					if (preset != null)
					{
						product.IconRepresentation.IconSource = ProductImageHelper.LoadIcon(preset.Icon.ImageMedium, true);
					}
				}
				else
				{
					product.InitializeProductIcon();
				}
				foreach (var channel in product.Channels)
				{
					channel.Name = channel.Function?.Name;
					channel.OnPropertyChanged(string.Empty);
				}
				return true;
			}
			catch (Exception ex)
			{
				logger.Error(ex, "Channels of product {0} could not be updated", product?.Name);
				return false;
			}
		}
	}
}
