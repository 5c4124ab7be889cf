using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RenraRa.AllaBex.Common.Preferences
{
    /// <summary>
    /// Reads BrandInfoAttribute data from the Brand enum fields by reflection. The dictionary is
    /// rebuilt on every call.
    /// </summary>
    public static class BrandExtension
    {
        /// <summary>
        /// Get the RegionCode by SalesOrg code
        /// </summary>
        /// <param name="salesOrgCode">Region SalesOrg code (e.g. 500001)</param>
        /// <returns>Region code including country code (e.g. EMEA-FR)</returns>
        public static string GetRegionCode(string salesOrgCode)
        {
            var allBrandInfo = GetAllBrandsInfo();
            // Also returns null when no brand carries a BrandInfoAttribute.
            if (!allBrandInfo.Any())
            {
                return null;
            }

            // No match yields a default KeyValuePair whose Value is null, so ?. returns null
            // instead of throwing. If several brands share a SalesOrg, which one wins depends on
            // dictionary enumeration order.
            return allBrandInfo
                .FirstOrDefault(b => b.Value.SalesOrg == salesOrgCode)
                .Value?.Region;
        }

        /// <summary>
        /// Get brands info that the user has chosen one or more of
        /// </summary>
        /// <param name="userPreferences">User chosen preferences</param>
        /// <returns>Preferred brands info</returns>
        public static PreferredBrandsInfo GetPreferredBrandsInfo(UserPreferences userPreferences)
        {
            // Null preferences, no annotated brands and no chosen brands all return null, never an
            // empty PreferredBrandsInfo.
            if (userPreferences == null)
            {
                return null;
            }

            var allBrandInfo = GetAllBrandsInfo();
            if (!allBrandInfo.Any())
            {
                return null;
            }

            var preferredBrands = GetPreferredBrands(userPreferences, allBrandInfo);
            if (!preferredBrands.Any())
            {
                return null;
            }

            // Each list drops blanks and duplicates on its own. The lists may therefore differ in
            // length, and the same index does not refer to the same brand across them.
            var preferredBrandsInfo = new PreferredBrandsInfo()
            {
                Names = GetPreferredNames(allBrandInfo, preferredBrands),
                Regions = GetPreferredRegions(allBrandInfo, preferredBrands),
                SalesOrgs = GetPreferredSalesOrgs(allBrandInfo, preferredBrands),
                KBMDescriptions = GetPreferredKBMDescriptions(allBrandInfo, preferredBrands),
            };

            return preferredBrandsInfo;
        }

        /// <summary>
        /// Get extension information about all available brands
        /// </summary>
        /// <returns>Brands' information</returns>
        private static Dictionary<int, BrandInfo> GetAllBrandsInfo()
        {
            var result = new Dictionary<int, BrandInfo>();
            var fields = typeof(Brand).GetFields();
            if (fields == null || fields.Length == 0)
            {
                return result;
            }

            for (int i = 0; i < fields.Length; i++)
            {
                var attribute = Attribute.GetCustomAttribute(fields[i], typeof(BrandInfoAttribute)) as BrandInfoAttribute;
                // Skipping fields without the attribute also skips the enum's public instance
                // field value__. Calling GetValue(null) on that field would throw.
                if (attribute == null)
                {
                    continue;
                }

                // The unboxing cast to int holds only while Brand's underlying type is int.
                var fieldValue = (int)fields[i].GetValue(null);
                var brandInfo = new BrandInfo()
                {
                    Region = attribute.Region,
                    Name = attribute.Name,
                    SalesOrg = attribute.SalesOrg,
                    KBMDescriptions = attribute.KBMDescriptions
                };

                // Add throws if two annotated members share the same numeric value.
                result.Add(fieldValue, brandInfo);
            }

            return result;
        }

        /// <summary>
        /// Get ALL chosen brands as list of Id
        /// </summary>
        /// <param name="userPreferences">User chosen preferences</param>
        /// <param name="allBrandsInfo">Chosen brands</param>
        /// <returns>Preferred brands Ids</returns>
        private static List<int> GetPreferredBrands(UserPreferences userPreferences, Dictionary<int, BrandInfo> allBrandsInfo)
        {
            var preferredBrands = new List<int>();
            // Returns an empty list, not null, so the callers' Any() checks stay valid.
            if (userPreferences == null || !allBrandsInfo.Any())
            {
                return preferredBrands;
            }

            // Each brand needs its own check here. A new Brand member with a BrandInfoAttribute is
            // never chosen until a matching check is added.
            if (userPreferences.Brand.HasFlag(Brand.Silca))
            {
                preferredBrands.Add((int)Brand.Silca);
            }

            if (userPreferences.Brand.HasFlag(Brand.Ilco))
            {
                preferredBrands.Add((int)Brand.Ilco);
            }

            if (userPreferences.Brand.HasFlag(Brand.Alba))
            {
                preferredBrands.Add((int)Brand.Alba);
            }

            if (userPreferences.Brand.HasFlag(Brand.SilcaD))
            {
                preferredBrands.Add((int)Brand.SilcaD);
            }

            if (userPreferences.Brand.HasFlag(Brand.SilcaE))
            {
                preferredBrands.Add((int)Brand.SilcaE);
            }

            if (userPreferences.Brand.HasFlag(Brand.SilcaF))
            {
                preferredBrands.Add((int)Brand.SilcaF);
            }

            if (userPreferences.Brand.HasFlag(Brand.SilcaH))
            {
                preferredBrands.Add((int)Brand.SilcaH);
            }

            if (userPreferences.Brand.HasFlag(Brand.Flexon))
            {
                preferredBrands.Add((int)Brand.Flexon);
            }

            if (userPreferences.Brand.HasFlag(Brand.Klaus))
            {
                preferredBrands.Add((int)Brand.Klaus);
            }

            if (userPreferences.Brand.HasFlag(Brand.Minda))
            {
                preferredBrands.Add((int)Brand.Minda);
            }

            return preferredBrands;
        }

        /// <summary>
        /// Get ALL chosen brands NAMES as list
        /// </summary>
        /// <param name="allBrandsInfo">All brand info</param>
        /// <param name="preferredBrands">Brands which the user has chosen</param>
        /// <returns>All chosen brands' names</returns>
        private static List<string> GetPreferredNames(Dictionary<int, BrandInfo> allBrandsInfo, List<int> preferredBrands)
        {
            // Output order follows the dictionary, not preferredBrands.
            var preferredBrandInfo = allBrandsInfo.Where(b => preferredBrands.Contains(b.Key));
            var names = preferredBrandInfo.Select(b => b.Value.Name).ToList();

            // Blank names are dropped and duplicates are removed with an ordinal, case-sensitive
            // comparison.
            return names.Where(n => !string.IsNullOrWhiteSpace(n)).Distinct().ToList();
        }

        /// <summary>
        /// Get ALL chosen brands' REGION(s) as list
        /// </summary>
        /// <param name="allBrandsInfo">All brand info</param>
        /// <param name="preferredBrands">Brands which the user has chosen</param>
        /// <returns>All chosen brands' region(s)</returns>
        private static List<string> GetPreferredRegions(Dictionary<int, BrandInfo> allBrandsInfo, List<int> preferredBrands)
        {
            var preferredBrandInfo = allBrandsInfo.Where(b => preferredBrands.Contains(b.Key));
            var regions = preferredBrandInfo.Select(b => b.Value.Region).ToList();

            // Brands in the same region collapse into one entry.
            return regions.Where(r => !string.IsNullOrWhiteSpace(r)).Distinct().ToList();
        }

        /// <summary>
        /// Get ALL chosen brand's SALESORG(s) as list
        /// </summary>
        /// <param name="allBrandsInfo">All brand info</param>
        /// <param name="preferredBrands">Brands which the user has chosen</param>
        /// <returns>All chosen brands' sales org(s)</returns>
        private static List<string> GetPreferredSalesOrgs(Dictionary<int, BrandInfo> allBrandsInfo, List<int> preferredBrands)
        {
            var preferredBrandInfo = allBrandsInfo.Where(b => preferredBrands.Contains(b.Key));
            var salesOrgs = preferredBrandInfo.Select(b => b.Value.SalesOrg).ToList();

            // Blank sales orgs are dropped, and duplicates collapse into one entry.
            return salesOrgs.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();
        }

        /// <summary>
        /// Each brand has a single KBMDescriptions string. Brands sharing a tenant yield one entry,
        /// and blanks are dropped.
        /// </summary>
        private static List<string> GetPreferredKBMDescriptions(Dictionary<int, BrandInfo> allBrandsInfo, List<int> preferredBrands)
        {
            var preferredBrandInfo = allBrandsInfo.Where(b => preferredBrands.Contains(b.Key));
            var kbmDescriptions = preferredBrandInfo.Select(b => b.Value.KBMDescriptions).ToList();

            return kbmDescriptions.Where(d => !string.IsNullOrWhiteSpace(d)).Distinct().ToList();
        }
    }

    /// <summary>
    /// Represents properties for each brand to specify extra information for services.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = false)]
    internal sealed class BrandInfoAttribute : System.Attribute
    {
        /// <summary>
        /// Arguments are stored as given. Null or blank values are filtered out later, when
        /// preferred lists are built.
        /// </summary>
        public BrandInfoAttribute(string region, string name, string salesOrg, string kbmDescriptions)
        {
            Region = region;
            Name = name;
            SalesOrg = salesOrg;
            KBMDescriptions = kbmDescriptions;
        }

        public string Region { get; }
        public string Name { get; }
        public string SalesOrg { get; }
        public string KBMDescriptions { get; }
    }

    /// <summary>
    /// Brand's specific information
    /// </summary>
    internal class BrandInfo
    {
        /// <summary>
        /// Brand's Region 4 Letter codes
        /// </summary>
        public string Region { get; set; }
        /// <summary>
        /// 2 letter brand code
        /// </summary>
        public string SalesOrg { get; set; }
        /// <summary>
        /// Brand name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// KBM logistics Tenant
        /// </summary>
        public string KBMDescriptions { get; set; }
    }

    /// <summary>
    /// The four lists are built independently and are not aligned by position.
    /// </summary>
    public class PreferredBrandsInfo
    {
        /// <summary>
        /// Brand's Region 4 Letter codes
        /// </summary>
        public List<string> Regions { get; set; }
        /// <summary>
        /// Brand name
        /// </summary>
        public List<string> Names { get; set; }
        /// <summary>
        /// Brand codes
        /// </summary>
        public List<string> SalesOrgs { get; set; }
        /// <summary>
        /// KBM logistics Tenant
        /// </summary>
        public List<string> KBMDescriptions { get; set; }
    }
}
