using System;
using System.Globalization;
using System.Linq;
using TorvaNia.Base.Services;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.Views.RefillReviewConverter
{
    /// <summary>
    /// The pickup store of the review page: its name, street and "city, state zip" lines (those
    /// it has).
    /// </summary>
    public class StoreToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var store = value as CompanyStore;
            if (store == null)
            {
                return string.Empty;
            }
            var lines = new[] { store.nvcStoreName, store.nvcAddress1, SafeConvert.FormatCityStateZip(store.nvcCity, store.nvcState, store.vcZip) };
            return string.Join("\n", lines.Where(l => !string.IsNullOrWhiteSpace(l)));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The contact of the review page: first and last name, or the last name alone.
    /// </summary>
    public class ContactToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var contact = value as ContactInfo;
            if (contact == null)
            {
                return string.Empty;
            }
            return $"{contact.nvcFirstName} {contact.nvcLastName}".Trim();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
