using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Docnet.Core;
using Docnet.Core.Converters;
using Docnet.Core.Models;
using NLog;

// Callers reach these through `using JaldeMex.Omega.Common.Toolkit;` alone.
namespace JaldeMex.Omega.Common.Toolkit
{
	public static class WpfExtension
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Lets the dispatcher run everything queued above background priority (layout, render)
		/// before the caller goes on.
		/// </summary>
		public static void DoEvents(this System.Windows.Application application)
		{
			application?.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
		}

		/// <summary>
		/// The image encoded as PNG bytes; null for a null image.
		/// </summary>
		public static byte[] GetBytesFromBitmapImage(this BitmapSource image)
		{
			if (image == null)
			{
				return null;
			}
			var encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(image));
			using (var stream = new MemoryStream())
			{
				encoder.Save(stream);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Renders the first page of the PDF file at <paramref name="pdfPath"/> on white, scaled to
		/// fit <paramref name="width"/> x <paramref name="height"/> with its proportions kept.
		/// Returns null when the file cannot be read or rendered.
		/// </summary>
		public static System.Drawing.Image ConvertPdfToBitmap(this string pdfPath, int width, int height)
		{
			try
			{
				using (var document = DocLib.Instance.GetDocReader(pdfPath, new PageDimensions(width, height)))
				{
					if (document.GetPageCount() < 1)
					{
						return null;
					}
					using (var page = document.GetPageReader(0))
					{
						var pageWidth = page.GetPageWidth();
						var pageHeight = page.GetPageHeight();
						// BGRA bytes, with the transparent background made white.
						var pixels = page.GetImage(new NaiveTransparencyRemover(255, 255, 255));

						var bitmap = new Bitmap(pageWidth, pageHeight, PixelFormat.Format32bppArgb);
						var data = bitmap.LockBits(new Rectangle(0, 0, pageWidth, pageHeight), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
						try
						{
							for (int row = 0; row < pageHeight; row++)
							{
								Marshal.Copy(pixels, row * pageWidth * 4, data.Scan0 + row * data.Stride, pageWidth * 4);
							}
						}
						finally
						{
							bitmap.UnlockBits(data);
						}
						return bitmap;
					}
				}
			}
			catch (Exception e)
			{
				logger.Error(e, "Could not render the PDF file {0}", pdfPath);
				return null;
			}
		}
	}
}
