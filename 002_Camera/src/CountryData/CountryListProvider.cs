/*
 * Works out the default country once: it reads a JSON array of country entries, matches their
 * names against the system's geographic name, and caches the result in a static field.
 */
namespace CountryData
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.IO;
    using System.Linq;
    using Platform.Interop.Locale;

    using static Localization2.StringTable;

    internal static class CountryListProvider
    {
        #region Fields

        private static string defaultCountry = string.Empty;
        #endregion

        #region Methods
        public static string LoadDefaultCountry()
        {
            // A non-empty cached value is returned without reading the file again.
            if (!string.IsNullOrEmpty(defaultCountry))
                return defaultCountry;
            try
            {
                JArray jArray = (JArray)JsonConvert.DeserializeObject(File.ReadAllText(G74FyjEUog(6562)));
                var countryNames = jArray.Select(token => (string)token[G74FyjEUog(1312)]).ToList();
                var currentCountry = NativeLocale.GetGeoFriendlyName();
                foreach (string value in countryNames)
                {
                    // A case-insensitive match returns the list's own spelling rather than the
                    // locale's.
                    if (string.Compare(value, currentCountry, StringComparison.OrdinalIgnoreCase) == 0)
                        return defaultCountry = value;
                }
                return defaultCountry = G74FyjEUog(6598);
            }
            catch (Exception)
            {
                // Any failure, such as an unreadable file or JSON that is not an array, falls back
                // to the same value used when no name matches.
                return defaultCountry = G74FyjEUog(6598);
            }
        }
        #endregion
    }
}
