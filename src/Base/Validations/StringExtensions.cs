using System;
using System.Globalization;
using TorvaNia.Base.Services;

namespace TorvaNia.Base.Validations
{
    public static class StringExtensions
    {
        /// <summary>
        /// Reads a typed date (mm/dd/yyyy); DateTime.MinValue, the "not entered" value, when the
        /// text is not a date.
        /// </summary>
        public static DateTime ToDateTime(this string text)
        {
            DateTime date;
            return DateTime.TryParse(text, Validator.DateCulture, DateTimeStyles.None, out date) ? date : DateTime.MinValue;
        }
    }
}
