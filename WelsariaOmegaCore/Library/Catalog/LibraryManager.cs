using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;
using NLog;
using Welsaria.Omega.Core.Library.Products;

namespace Welsaria.Omega.Core.Library.Catalog
{
	/// <summary>
	/// The product library: the device catalog the program ships (JSON files, each an array of
	/// products), the loads (power products) and third-party packages (zip files of such JSON
	/// files). Catalog shows the devices the catalog filter lets through.
	/// </summary>
	public static class LibraryManager
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();
		private static readonly List<CatalogProduct> products = new List<CatalogProduct>();
		private static readonly List<Product> powerProducts = new List<Product>();
		private static Func<CatalogProduct, bool> catalogFilter;

		/// <summary>
		/// Devices let through by the catalog filter (all of them without one). Read again at each
		/// enumeration.
		/// </summary>
		public static IEnumerable<CatalogProduct> Catalog => products.Where(p => catalogFilter == null || catalogFilter(p));

		public static IEnumerable<Product> PowerProducts => powerProducts;

		internal static IEnumerable<CatalogProduct> AllProducts => products;

		private static readonly List<Welsaria.Omega.Core.Library.ProductCategories.ProductCategory> categories = new List<Welsaria.Omega.Core.Library.ProductCategories.ProductCategory>();

		/// <summary>
		/// The categories the loaded devices are in.
		/// </summary>
		public static IEnumerable<Welsaria.Omega.Core.Library.ProductCategories.ProductCategory> Categories =>
			products.SelectMany(p => p.Categories).Distinct().Where(id => !categories.Any(c => c.Id == id))
				.Select(id => new Welsaria.Omega.Core.Library.ProductCategories.ProductCategory { Id = id, Name = id }).Concat(categories).ToList();

		/// <summary>
		/// A channel type of a loaded product or load by its id; null when none.
		/// </summary>
		public static Welsaria.Omega.Core.Library.ChannelTypes.ChannelType FindChannelType(string id)
		{
			return products.Cast<Product>().Concat(powerProducts).SelectMany(p => p.Channels).Select(c => c.Type).FirstOrDefault(t => t.Id == id);
		}

		/// <summary>
		/// Null removes the filter.
		/// </summary>
		public static void SetCatalogFilter(Func<CatalogProduct, bool> filter)
		{
			catalogFilter = filter;
		}

		public static void Clear()
		{
			products.Clear();
			powerProducts.Clear();
			categories.Clear();
		}

		/// <summary>
		/// Loads every JSON device file of the folder; a missing folder loads nothing.
		/// </summary>
		public static void LoadDirectory(string folderPath)
		{
			foreach (string file in JsonFiles(folderPath))
			{
				Add(JsonConvert.DeserializeObject<List<CatalogProduct>>(File.ReadAllText(file)), false);
			}
		}

		/// <summary>
		/// Loads every JSON file of loads (power products) of the folder.
		/// </summary>
		public static void LoadGlobalLibraries(string folderPath)
		{
			foreach (string file in JsonFiles(folderPath))
			{
				var loads = JsonConvert.DeserializeObject<List<Product>>(File.ReadAllText(file)) ?? new List<Product>();
				powerProducts.RemoveAll(p => loads.Any(l => l.Id == p.Id));
				powerProducts.AddRange(loads);
				logger.Info("{0} loads read from {1}", loads.Count, file);
			}
		}

		/// <summary>
		/// Loads a third-party package: a zip whose JSON entries hold devices.
		/// </summary>
		public static void LoadFile(string zipPath)
		{
			using (ZipArchive archive = ZipFile.OpenRead(zipPath))
			{
				foreach (ZipArchiveEntry entry in archive.Entries.Where(e => e.Name.EndsWith(".json", StringComparison.OrdinalIgnoreCase)))
				{
					using (var reader = new StreamReader(entry.Open()))
					{
						Add(JsonConvert.DeserializeObject<List<CatalogProduct>>(reader.ReadToEnd()), true);
					}
				}
			}
		}

		private static void Add(List<CatalogProduct> loaded, bool isThirdParty)
		{
			if (loaded == null)
			{
				return;
			}
			foreach (CatalogProduct product in loaded)
			{
				product.IsThirdParty = product.IsThirdParty || isThirdParty;
			}
			// A product read again replaces the one of the same id.
			products.RemoveAll(p => loaded.Any(l => l.Id == p.Id));
			products.AddRange(loaded);
			logger.Info("{0} products added to the library", loaded.Count);
		}

		private static IEnumerable<string> JsonFiles(string folderPath)
		{
			return Directory.Exists(folderPath) ? Directory.GetFiles(folderPath, "*.json").OrderBy(f => f) : Enumerable.Empty<string>();
		}
	}
}
