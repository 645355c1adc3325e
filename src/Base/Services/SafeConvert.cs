/*
 * Lenient conversions from any object to int, double, float, bool, string and DateTime, plus
 * formatters for phone numbers and city-state-zip lines. Numbers use the invariant culture and
 * dates use the current one.
 */
using System;
using System.Globalization;
using System.Linq;

namespace TorvaNia.Base.Services
{
    /// <summary>
    /// Conversions that never throw: a value that cannot be converted gives the type's default.
    /// </summary>
    public static class SafeConvert
    {
        public static int ToInt(object value)
        {
            try
            {
                // Strings go through double, so "12.6" gives 13. Math.Round rounds halves to even,
                // so "2.5" gives 2 and "3.5" gives 4.
                if (value is string s)
                    return (int)Math.Round(double.Parse(s, CultureInfo.InvariantCulture));
                if (value is bool b)
                    return b ? 1 : 0;
                // Null converts to 0 here, and an object that cannot be converted throws, which
                // the catch turns into 0.
                return (int)Math.Round(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }
            catch
            {
                return 0;
            }
        }

        public static double ToDouble(object value)
        {
            try
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch
            {
                return 0;
            }
        }

        public static float ToFloat(object value)
        {
            return (float)ToDouble(value);
        }

        public static bool ToBool(object value)
        {
            if (value == null)
                return false;
            if (value is bool b)
                return b;
            if (value is string s)
            {
                // bool.TryParse ignores case and surrounding spaces, so "TRUE" gives true.
                if (bool.TryParse(s, out bool parsed))
                    return parsed;
                // Numeric text is rounded first: "0.4" gives false and "0.6" gives true.
                // Unparsable text gives 0 and so false.
                return ToInt(s) != 0;
            }
            return ToDouble(value) != 0;
        }

        public static string ToString(object value)
        {
            return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static DateTime ToDateTime(object value)
        {
            try
            {
                if (value is DateTime d)
                    return d;
                // Parsed with the device's current culture, unlike the numeric conversions, so the
                // same text can give different dates on different devices. Null becomes an empty
                // string, which fails to parse.
                return DateTime.Parse(ToString(value), CultureInfo.CurrentCulture);
            }
            catch
            {
                // DateTime.MinValue marks a value that could not be parsed.
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Ten digits become (555) 123-4567, eleven with a leading 1 become 1 (555) 123-4567;
        /// anything else is returned as given.
        /// </summary>
        public static string FormatPhoneNumber(string phone)
        {
            if (string.IsNullOrEmpty(phone))
                return string.Empty;
            // Only the digits are kept: "+1 555.123.4567" becomes 15551234567, which has eleven
            // digits and a leading 1 and so gives "1 (555) 123-4567".
            var digits = new string(phone.Where(char.IsDigit).ToArray());
            if (digits.Length == 10)
                return string.Format("({0}) {1}-{2}", digits.Substring(0, 3), digits.Substring(3, 3), digits.Substring(6));
            if (digits.Length == 11 && digits[0] == '1')
                return string.Format("1 ({0}) {1}-{2}", digits.Substring(1, 3), digits.Substring(4, 3), digits.Substring(7));
            // Other lengths return the input unchanged, not the stripped digits.
            return phone;
        }

        /// <summary>
        /// "City, ST 12345", leaving out the parts that are empty.
        /// </summary>
        public static string FormatCityStateZip(string city, string state, string zip)
        {
            // Example: city "Town", a null state and zip "12345" give "Town, 12345". If all three
            // are empty, the result is an empty string.
            var stateZip = string.Join(" ", new[] { state, zip }.Where(p => !string.IsNullOrWhiteSpace(p)));
            return string.Join(", ", new[] { city, stateZip }.Where(p => !string.IsNullOrWhiteSpace(p)));
        }
    }
}
