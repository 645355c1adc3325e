/*
 * Parses a culture name once at construction into read-only parts. Underscores become dashes, and
 * the name is split at the first dash into a language code and a locale code.
 */
using System;

namespace TorvaNia.Base.i18n
{
    /// <summary>
    /// A platform culture name such as "en-US" or "gsw_CH", split into its language code and
    /// locale code.
    /// </summary>
    public class PlatformCulture
    {
        public string PlatformString { get; private set; }
        public string LanguageCode { get; private set; }
        public string LocaleCode { get; private set; }

        public PlatformCulture(string platformCultureString)
        {
            // A null or empty name throws rather than producing empty codes.
            if (string.IsNullOrEmpty(platformCultureString))
                throw new ArgumentException("Expected culture identifier", nameof(platformCultureString));

            // "gsw_CH" becomes "gsw-CH", giving a LanguageCode of "gsw" and a LocaleCode of "CH".
            PlatformString = platformCultureString.Replace("_", "-");
            var dashIndex = PlatformString.IndexOf("-", StringComparison.Ordinal);
            // Only the first dash splits the name: "zh-Hans-HK" gives "zh" and "Hans-HK". A
            // leading dash gives index 0, so the whole string becomes the language code.
            if (dashIndex > 0)
            {
                LanguageCode = PlatformString.Substring(0, dashIndex);
                LocaleCode = PlatformString.Substring(dashIndex + 1);
            }
            else
            {
                LanguageCode = PlatformString;
                LocaleCode = "";
            }
        }

        public override string ToString()
        {
            return PlatformString;
        }
    }
}
