using Java.Util;
using TorvaNia.Base.i18n;
using System;
using System.Globalization;

namespace TorvaNia.Droid.i18n
{
    /// <summary>
    /// Turns the Android default locale into a .NET CultureInfo. It tries the mapped tag, then a
    /// fallback language, then "en".
    /// </summary>
    public class Localize : TorvaNia.Base.i18n.ILocalize
    {
        public System.Globalization.CultureInfo GetCurrentCultureInfo()
        {
            string netLanguage = "en";
            {
                Locale androidLocale = Java.Util.Locale.Default;
                // Android joins parts with underscores, e.g. "en_US" becomes "en-US".
                // Locale.ToString can also carry a script or variant suffix that CultureInfo
                // rejects, and the fallbacks below cover that.
                netLanguage = AndroidToDotnetLanguage(androidLocale.ToString().Replace("_", "-"));
                System.Diagnostics.Debug.WriteLine("Locale: "+androidLocale);
            }

            System.Globalization.CultureInfo ci = null;
            try
            {
                ci = new System.Globalization.CultureInfo(netLanguage);

            }
            catch (CultureNotFoundException ex) // NOTE: best practice is to specify the exact exception  
            {
                try
                {
                    // The second try uses PlatformCulture's language code, with "gsw" mapped to
                    // "de-CH".
                    string fallback = ToDotnetFallbackLanguage(new PlatformCulture(netLanguage));
                    System.Diagnostics.Debug.WriteLine(
                        String.Format("{0} failed, trying {1} ({2})", netLanguage, fallback, ex));
                    ci = new System.Globalization.CultureInfo(fallback);
                }
                catch (CultureNotFoundException ex2) // NOTE: best practice is to specify the exact exception  
                {
                    System.Diagnostics.Debug.WriteLine(String.Format("{0} couldn't be set, using 'en' ({1})", netLanguage, ex2));
                    // The last resort is "en", so every path ends with a culture. Only
                    // CultureNotFoundException is caught, and any other exception propagates.
                    ci = new System.Globalization.CultureInfo("en");
                }
            }

            return ci;
        }
        

        string AndroidToDotnetLanguage(string androidLanguage)
        {
            var netLanguage = androidLanguage;
            //certain languages need to be converted to CultureInfo equivalent
            switch (androidLanguage)
            {
                case "ms-BN":   // "Malaysian (Brunei)" not supported .NET culture
                case "ms-MY":   // "Malaysian (Malaysia)" not supported .NET culture
                case "ms-SG":   // "Malaysian (Singapore)" not supported .NET culture
                    netLanguage = "ms"; // closest supported
                    break;
                case "in-ID":  // "Indonesian (Indonesia)" has different code in  .NET
                    netLanguage = "id-ID"; // correct code for .NET
                    break;
                case "gsw-CH":  // "Schwiizertüütsch (Swiss German)" not supported .NET culture
                    netLanguage = "de-CH"; // closest supported
                    break;
                    // add more application-specific cases here (if required)
                    // ONLY use cultures that have been tested and known to work
            }
            System.Diagnostics.Debug.WriteLine($"AndroidToDotnetLanguage: angroidLang={androidLanguage} netLang={netLanguage}");
            return netLanguage;
        }

        /// <summary>
        /// Fallbacks for .NET language, if current is not available
        /// </summary>
        /// <param name="platCulture"></param>
        /// <returns></returns>
        string ToDotnetFallbackLanguage(PlatformCulture platCulture)
        {
            var netLanguage = platCulture.LanguageCode; // use the first part of the identifier (two chars, usually);
            // Only "gsw" is remapped. Every other language code is returned as is.
            switch (platCulture.LanguageCode)
            {
                case "gsw":
                    netLanguage = "de-CH"; // equivalent to German (Switzerland) for this app
                    break;
                    // add more application-specific cases here (if required)
                    // ONLY use cultures that have been tested and known to work
            }
            System.Diagnostics.Debug.WriteLine(String.Format("NET Fallback: Unable to locate {0}, falling back to {1}", platCulture.ToString(), netLanguage));
            return netLanguage;
        }
    }
}
