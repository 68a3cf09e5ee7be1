/*
 * Returns the display name of the user's nation as reported by Windows through kernel32.
 * GetUserGeoID gives the geo ID for the nation class, and GetGeoInfo writes the name for that ID
 * into a 100-character buffer using the user's default locale ID as language.
 */
namespace Platform.Interop.Locale
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    internal static partial class NativeLocale
    {
        [DllImport("kernel32.dll")]
        private static extern int GetUserDefaultLCID();

        [DllImport("kernel32.dll")]
        private static extern int GetGeoInfo(int Location, int GeoType, StringBuilder lpGeoData, int cchData, int LangId);

        [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        private static extern int GetUserGeoID(GeoClass geoClass);  

        public static string GetGeoFriendlyName()
        {
            int geoId = GetUserGeoID(GeoClass.Nation);
            int userDefaultLCID = GetUserDefaultLCID();
            var stringBuilder = new StringBuilder(100);
            // The buffer's capacity is passed as the size limit, so at most 100 characters can be
            // written; the return value is not checked.
            GetGeoInfo(geoId, 8, stringBuilder, stringBuilder.Capacity, userDefaultLCID);
            return stringBuilder.ToString().Trim();
        }
    }
}
