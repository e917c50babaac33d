using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NLog;
using Welsaria.Omega.Core.Library.Products;

namespace JaldeMex.Omega.Common.Toolkit
{
	/// <summary>
	/// Loads product pictures from the catalog folder beside the program.
	/// </summary>
	public static class ProductImageHelper
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The picture at the path (absolute, or relative to the program's Catalog\Images folder);
		/// null when there is none or it can't be read. The picture is decoded at the size's width.
		/// </summary>
		public static BitmapImage LoadImage(string image, bool isIcon = false, ImageSize size = ImageSize.Medium, bool freeze = true)
		{
			if (string.IsNullOrEmpty(image))
			{
				return null;
			}
			string path = Path.IsPathRooted(image) ? image : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Catalog", "Images", image);
			if (!File.Exists(path))
			{
				return null;
			}
			try
			{
				var bitmap = new BitmapImage();
				bitmap.BeginInit();
				bitmap.CacheOption = BitmapCacheOption.OnLoad;
				bitmap.UriSource = new Uri(path);
				bitmap.DecodePixelWidth = Width(size);
				bitmap.EndInit();
				if (freeze)
				{
					bitmap.Freeze();
				}
				return bitmap;
			}
			catch (Exception e)
			{
				logger.Warn(e, "Picture {0} can't be read", path);
				return null;
			}
		}

		/// <summary>
		/// The picture a commercial reference carries, at medium size.
		/// </summary>
		public static ImageSource LoadImage(ProductReference reference)
		{
			return LoadImage(reference?.Image);
		}

		/// <summary>
		/// A preset's or product's icon at the medium size.
		/// </summary>
		public static ImageSource LoadIcon(string icon, bool freeze)
		{
			return LoadImage(icon, true, ImageSize.Medium, freeze);
		}

		/// <summary>
		/// The picture shown for a device without a product picture of its own (an unknown
		/// device): Default.png, or DefaultIcon.png for an icon, in the catalog's pictures.
		/// </summary>
		public static ImageSource GetDefaultImage(bool isIcon, ImageSize size)
		{
			return LoadImage(isIcon ? "DefaultIcon.png" : "Default.png", isIcon, size, true);
		}

		private static int Width(ImageSize size)
		{
			switch (size)
			{
				case ImageSize.thumbnail: return 32;
				case ImageSize.Small: return 64;
				case ImageSize.Medium: return 128;
				case ImageSize.Large: return 256;
				default: return 512;
			}
		}
	}
}
