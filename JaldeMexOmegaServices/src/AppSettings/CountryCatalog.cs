/*
 * Builds country-specific product lists from the shared library catalog. On first access, Instance
 * reads an encrypted JSON map from country names to allowed product ids, and a version string from
 * Config.txt, into static fields. Initialize then picks that country's id list and installs it as
 * the LibraryManager catalog filter, where third-party products always pass. It then exposes
 * ambient, DIN and power subsets. Dispose clears the filter and the instance, so the next Instance
 * access rereads both files; ReloadCatalogFromFile does that reread and a forced Initialize in one
 * step.
 */
using JaldeMex.Omega.Configuration;
using JaldeMex.Omega.Modules.AESEncrypteDecrypte;
using Newtonsoft.Json;
using NLog;
using Welsaria.Omega.Core.Library.Catalog;
using Welsaria.Omega.Core.Library.Products;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JaldeMex.Omega.Services.AppSettings
{
    using AppSettings = JaldeMex.Omega.AppPreferences.AppSettings;

    public class CountryCatalog
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private CountryCatalog() { }

        public static CountryCatalog Instance
        {
            get
            {
                // The instance is stored before the file is read, so if LoadCatalogFromFile
                // throws, later accesses return this object without trying the load again.
                if (instance == null)
                {
                    instance = new CountryCatalog
                    {
                        CatalogAmbient = null,
                        CatalogPower = null,
                        CatalogLocalization = AppSettings.CountryCode.International
                    };
                    LoadCatalogFromFile();
                }

                return instance;
            }
        }
        public IEnumerable<CatalogProduct> CatalogAmbient { get; private set; }
        public IEnumerable<CatalogProduct> CatalogDIN { get; private set; }
        public IEnumerable<CatalogProduct> CatalogDINWithoutObsolete 
        { 
            get 
            { 
                // Keeps products whose every reference is non-deprecated; a product with no
                // references passes because All is true on an empty list. CatalogDIN is null until
                // Initialize has run.
                return CatalogDIN.Where(p => p.References.All(r => r.IsDeprecated == false));
            } 
        }
        public AppSettings.CountryCode CatalogLocalization { get; private set; }
        public string CatalogVersion => catalogVersion;

        public IEnumerable<Product> CatalogPower { get; private set; }
        public static void Initialize(AppSettings.CountryCode catalog = AppSettings.CountryCode.International, bool reload = false)
        {
            // The first call always runs because CatalogAmbient starts null, even when the country
            // is the default International; later calls with the same country do nothing unless
            // reload is true.
            if ((Instance.CatalogLocalization != catalog || Instance.CatalogAmbient == null) || reload == true)
            {
                Instance.CatalogLocalization = catalog;

                // Looks up by the enum name, so the file's keys must match CountryCode names; a
                // missing key throws KeyNotFoundException after CatalogLocalization has already
                // been changed.
                var products = countryCatalog[Instance.CatalogLocalization.ToString()];

                logger.Info("Initialize catalog for country {0}", catalog);

                // change catalog filter for manager
                LibraryManager.SetCatalogFilter(prod => prod.IsThirdParty || products.Contains(prod.Id));

                // Where is deferred, so these properties re-run their filter over the sequence
                // returned here each time they are enumerated, including the Count and foreach
                // below.
                Instance.CatalogAmbient = LibraryManager.Catalog.Where(p0 => p0.Mounting == Mounting.Ambient && p0.BusType != BusType.CommunicationAdapter);
                logger.Info("CatalogAmbient countains {0} products", Instance.CatalogAmbient.Count());
                foreach (var catalogAmbient in Instance.CatalogAmbient)
                {
                    logger.Info("\tlabel=" + catalogAmbient.Model + ", model=" + catalogAmbient.Model);
                }
                Instance.CatalogDIN = LibraryManager.Catalog.Where(p0 => p0.Mounting == Mounting.DIN);
                logger.Info("CatalogDIN countains {0} products", Instance.CatalogDIN.Count());
                // Power products are matched against the id list directly rather than through the
                // catalog filter, so a third-party item appears here only if its id is in the
                // list.
                Instance.CatalogPower = LibraryManager.PowerProducts.Where(p => products.Contains(p.Id));
                logger.Info("CatalogPower countains {0} products", Instance.CatalogPower.Count());
            }
        }
        public static void Dispose()
        {
            LibraryManager.SetCatalogFilter(null);
            instance = null;
        }
        public static void ReloadCatalogFromFile(AppSettings.CountryCode catalog = AppSettings.CountryCode.International)
        {
            instance = new CountryCatalog
            {
                CatalogAmbient = null,
                CatalogPower = null,
                CatalogLocalization = catalog
            };
            LoadCatalogFromFile();
            Initialize(catalog, true);
        }
        public static bool IsCountryCatalogLoaded()
        {
            try
            {
                // Reaching Instance may read the files, so a read or decryption failure is caught
                // below; "0.0.0" is what GetCatalogVersion returns when Config.txt cannot be read
                // or parsed.
                if (Instance.CatalogVersion == null || Instance.CatalogVersion == "0.0.0")
                { return false; }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        private static void LoadCatalogFromFile()
        {
            string text;
            using (var streamReader = new StreamReader(Path.Combine(ConfigSettings.CountryCatalogFolderPath, "CountryCatalog.json")))
            {
                text = streamReader.ReadToEnd();
                streamReader.Close();
            }
            var aesKey = ConfigSettings.GlobalAESKey;
            countryCatalog = JsonConvert.DeserializeObject<Dictionary<string, string[]>>(AESEncrypteDecrypte.DecrypteStringWithPassword(text, aesKey));
            catalogVersion = GetCatalogVersion(Path.Combine(ConfigSettings.CatalogFolderPath, "Config.txt"));
        }
        private static string GetCatalogVersion(string filePath)
        {
            try
            {
                var fileText = File.ReadAllText(filePath);
                return GetCatalogVersionFromString(fileText);
            }
            catch (Exception)
            {
                return "0.0.0";
            }
        }
        private static string GetCatalogVersionFromString(string fileText)
        {
            try
            {
                // Uses only the text between the first and second colon; with no colon the index
                // throws and the catch returns "0.0.0".
                var version = fileText.Split(':')[1].Trim();
                var zeroSplit = version.Split('.');
                // Pads the version to three parts: "Version: 7" gives "0.0.7" and "Version: 2.4"
                // gives "0.2.4". Three or more parts, such as "1.2.3", are returned unchanged.
                switch (zeroSplit.Length)
                {
                    case 1:
                        return "0.0." + version;
                    case 2:
                        return "0." + version;
                    default:
                        return version;
                }
            }
            catch (Exception)
            {
                return "0.0.0";
            }
        }
        private static CountryCatalog instance;
        private static Dictionary<string, string[]> countryCatalog;
        private static string catalogVersion;
    }
}
