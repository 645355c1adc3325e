using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.CameraBoxViewConverter
{
    /// <summary>
    /// True before a photo is taken (IsAfter false), for the parts shown only then.
    /// </summary>
    public class IsNoAfterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool isAfter && isAfter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
