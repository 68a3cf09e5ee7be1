namespace Platform.Interop.Locale
{
    internal static partial class NativeLocale
    {
        /// <summary>
        /// Geographic classes of GetUserGeoID; Nation is GEOCLASS_NATION.
        /// </summary>
        private enum GeoClass
        {
            Nation = 16
        }
    }
}
