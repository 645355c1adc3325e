using System;
using System.Globalization;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.SelectedStoreViewConverter
{
    /// <summary>
    /// A store as the name, street and "city, state zip" lines; nothing for no store. The views'
    /// default Store is an empty CompanyStore, which counts as no store.
    /// </summary>
    public class StoreToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var store = value as CompanyStore;
            if (!IsHaveStoreConverter.HasStore(store))
            {
                return string.Empty;
            }
            return $"{store.nvcStoreName}\n{store.nvcAddress1}\n{store.nvcCity}, {store.nvcState} {store.vcZip}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The same text for the new refill store box.
    /// </summary>
    public class NewStoreToStringConverter : StoreToStringConverter
    {
    }

    public class IsHaveStoreConverter : IValueConverter
    {
        public static bool HasStore(CompanyStore store)
        {
            return store != null && store.iStoreID > 0;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return HasStore(value as CompanyStore);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class IsNoStoreConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !IsHaveStoreConverter.HasStore(value as CompanyStore);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
