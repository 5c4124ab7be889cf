/*
 * Reads brand metadata held as attributes on the Brand enum's fields. It answers two questions:
 * which region a sales org code belongs to, and which names, regions, sales orgs and descriptions
 * fit a user's chosen brands. Each public call rebuilds, by reflection, a map keyed by each
 * annotated field's integer value. Then one helper tests the user's Brand flags against a fixed
 * list, and four helpers each project the chosen keys onto one attribute property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RenraRa.AllaBex.Common.Preferences
{
    public static class BrandExtension
    {
        public static string GetRegionCode(string salesOrgCode)
        {
            var brandsInfo = GetAllBrandsInfo();
            if (!brandsInfo.Any())
            {
                return null;
            }

            // Takes the region of the first brand, in map order, whose sales org equals the code.
            // When none matches, FirstOrDefault yields a default pair whose Value is null, so ?.
            // returns null.
            return brandsInfo.FirstOrDefault(b => b.Value.SalesOrg == salesOrgCode).Value?.Region;
        }

        /// <summary>
        /// Returns null for null preferences, no annotated brands or no selected brands. Otherwise
        /// each list holds the distinct, non-blank values of the selected brands.
        /// </summary>
        public static PreferredBrandsInfo GetPreferredBrandsInfo(UserPreferences userPreferences)
        {
            if (userPreferences == null)
            {
                return null;
            }

            var brandsInfo = GetAllBrandsInfo();
            if (!brandsInfo.Any())
            {
                return null;
            }

            var preferredBrands = GetPreferredBrands(userPreferences, brandsInfo);
            if (!preferredBrands.Any())
            {
                return null;
            }
            
            // For example, if Brand has Silca and Ilco set and both carry the same region but
            // different names, Regions holds that region once while Names holds both names.
            return new PreferredBrandsInfo
            {
                Names = GetPreferredNames(brandsInfo, preferredBrands),
                Regions = GetPreferredRegions(brandsInfo, preferredBrands),
                SalesOrgs = GetPreferredSalesOrgs(brandsInfo, preferredBrands),
                KBMDescriptions = GetPreferredKBMDescriptions(brandsInfo, preferredBrands)
            };
        }

        /// <summary>
        /// Only fields with a BrandInfoAttribute enter the map. Two annotated fields with the same
        /// value would make Add throw.
        /// </summary>
        private static Dictionary<int, BrandInfo> GetAllBrandsInfo()
        {
            var brandsInfo = new Dictionary<int, BrandInfo>();
            var brandFields = typeof(Brand).GetFields();
            if (brandFields == null || brandFields.Length == 0)
            {
                return brandsInfo;
            }

            for (int i = 0; i < brandFields.Length; i++)
            {
                if (Attribute.GetCustomAttribute(brandFields[i], typeof(BrandInfoAttribute)) is BrandInfoAttribute attribute)
                {
                    // GetValue(null) reads the static enum field, and unboxing it to int needs an
                    // int-backed enum.
                    int value = (int)brandFields[i].GetValue(null);
                    brandsInfo.Add(value, new BrandInfo
                    { 
                        Region = attribute.Region, 
                        Name = attribute.Name, 
                        SalesOrg = attribute.SalesOrg, 
                        KBMDescriptions = attribute.KBMDescriptions
                    });
                }
            }

            return brandsInfo;
        }

        /// <summary>
        /// Tests the Brand value against the ten listed brands in this fixed order; no other Brand
        /// member can appear in the result. HasFlag is true only when all bits of the tested brand
        /// are set.
        /// </summary>
        private static List<int> GetPreferredBrands(UserPreferences userPreferences, Dictionary<int, BrandInfo> allBrandsInfo)
        {
            var preferredBrands = new List<int>();
            if (userPreferences == null || !allBrandsInfo.Any())
            {
                return preferredBrands;
            }

            if (userPreferences.Brand.HasFlag(Brand.Silca))
            {
                preferredBrands.Add((int)Brand.Silca);
            }

            if(userPreferences.Brand.HasFlag(Brand.Ilco))
            {
                preferredBrands.Add((int)Brand.Ilco);
            }

            if(userPreferences.Brand.HasFlag(Brand.Alba))
            {
                preferredBrands.Add((int)Brand.Alba);
            }
            
            if(userPreferences.Brand.HasFlag(Brand.SilcaD))
            {
                preferredBrands.Add((int)Brand.SilcaD);
            }
            
            if(userPreferences.Brand.HasFlag(Brand.SilcaE))
            {
                preferredBrands.Add((int)Brand.SilcaE);
            }
            
            if(userPreferences.Brand.HasFlag(Brand.SilcaF))
            {
                preferredBrands.Add((int)Brand.SilcaF);
            }
            
            if(userPreferences.Brand.HasFlag(Brand.SilcaH))
            {
                preferredBrands.Add((int)Brand.SilcaH);
            }
            
            if(userPreferences.Brand.HasFlag(Brand.Flexon))
            {
                preferredBrands.Add((int)Brand.Flexon);
            }

            if(userPreferences.Brand.HasFlag(Brand.Klaus))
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
        /// Each of the four projection helpers keeps only the selected keys, takes one property,
        /// and drops null, whitespace and repeated values. Output follows the map's enumeration
        /// order, not the order of preferredBrands.
        /// </summary>
        private static List<string> GetPreferredNames(Dictionary<int, BrandInfo> allBrandsInfo, List<int> preferredBrands)
        {
            return allBrandsInfo.Where(b => preferredBrands.Contains(b.Key))
                .Select(b => b.Value.Name).ToList()
                .Where(n => !string.IsNullOrWhiteSpace(n))
                .Distinct()
                .ToList();
        }

        private static List<string> GetPreferredRegions(Dictionary<int, BrandInfo> allBrandsInfo, List<int> preferredBrands)
        {
            return allBrandsInfo.Where(b => preferredBrands.Contains(b.Key))
                .Select(b => b.Value.Region).ToList()
                .Where(r => !string.IsNullOrWhiteSpace(r))
                .Distinct()
                .ToList();
        }

        private static List<string> GetPreferredSalesOrgs(Dictionary<int, BrandInfo> allBrandsInfo, List<int> preferredBrands)
        {
            return allBrandsInfo.Where(b => preferredBrands.Contains(b.Key))
                .Select(b => b.Value.SalesOrg).ToList()
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Distinct()
                .ToList();
        }

        private static List<string> GetPreferredKBMDescriptions(Dictionary<int, BrandInfo> allBrandsInfo, List<int> preferredBrands)
        {
            return allBrandsInfo.Where(b => preferredBrands.Contains(b.Key))
                .Select(b => b.Value.KBMDescriptions).ToList()
                .Where(d => !string.IsNullOrWhiteSpace(d))
                .Distinct()
                .ToList();
        }
    }

    /// <summary>
    /// Read from Brand fields by GetAllBrandsInfo; AllowMultiple false keeps one per field, so
    /// GetCustomAttribute finds at most one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    internal sealed class BrandInfoAttribute : Attribute
    {
        public string Region { get; }
        public string Name { get; }
        public string SalesOrg { get; }
        public string KBMDescriptions { get; }

        public BrandInfoAttribute(string region, string name, string salesOrg, string kbmDescriptions)
        {
            Region = region;
            Name = name;
            SalesOrg = salesOrg;
            KBMDescriptions = kbmDescriptions;
        }
    }

    /// <summary>
    /// Settable copy of one attribute's four strings, stored in the map under its brand's value.
    /// </summary>
    internal class BrandInfo
    {
        public string Region { get; set; }
        public string Name { get; set; }
        public string SalesOrg { get; set; }
        public string KBMDescriptions { get; set; }
    }

    /// <summary>
    /// Result of GetPreferredBrandsInfo; one list can be empty while the others are not.
    /// </summary>
    public class PreferredBrandsInfo
    {
        public List<string> Regions { get; set; }
        public List<string> Names { get; set; }
        public List<string> SalesOrgs { get; set; }
        public List<string> KBMDescriptions { get; set; }
    }
}
