using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace JaldeMex.Omega.Modules.Import
{
	/// <summary>
	/// Floor plan import: picking the plan file and turning plan images into bytes (PNG) and back.
	/// </summary>
	public static class Import
	{
		/// <summary>
		/// The plan as a frozen WPF image; null when there are no bytes.
		/// </summary>
		public static BitmapImage ByteArrayToBitmapImage(byte[] bytes)
		{
			if (bytes == null || bytes.Length == 0)
			{
				return null;
			}
			var image = new BitmapImage();
			using (var stream = new MemoryStream(bytes))
			{
				image.BeginInit();
				image.CacheOption = BitmapCacheOption.OnLoad;
				image.StreamSource = stream;
				image.EndInit();
			}
			image.Freeze();
			return image;
		}

		public static Image ByteArrayToImage(byte[] bytes)
		{
			using (var stream = new MemoryStream(bytes))
			{
				// The stream is closed on return, so the image is copied off it.
				using (var image = Image.FromStream(stream))
				{
					return new Bitmap(image);
				}
			}
		}

		public static byte[] ImageToByteArray(Image image)
		{
			using (var stream = new MemoryStream())
			{
				image.Save(stream, ImageFormat.Png);
				return stream.ToArray();
			}
		}

		public static Image ResizeImage(Image image, Size size)
		{
			var result = new Bitmap(size.Width, size.Height);
			using (var graphics = Graphics.FromImage(result))
			{
				graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
				graphics.DrawImage(image, 0, 0, size.Width, size.Height);
			}
			return result;
		}

		/// <summary>
		/// True when the file exists and another program holds it open.
		/// </summary>
		public static bool IsFileLocked(string path)
		{
			if (!File.Exists(path))
			{
				return false;
			}
			try
			{
				using (File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
				{
					return false;
				}
			}
			catch (IOException)
			{
				return true;
			}
		}

		/// <summary>
		/// Asks for a floor plan (an image or a PDF); "" when the user cancels.
		/// </summary>
		public static string SelectFloorPlan()
		{
			var dialog = new OpenFileDialog
			{
				Filter = "Floor plans|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff;*.pdf|All files|*.*",
				Multiselect = false
			};
			return dialog.ShowDialog() == true ? dialog.FileName : string.Empty;
		}
	}
}
