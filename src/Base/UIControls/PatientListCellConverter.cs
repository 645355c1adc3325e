using System;
using System.Globalization;
using TorvaNia.Base.i18n;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.PatientListCellConverter
{
    /// <summary>
    /// What a screen reader says for a patient row: the name and how to open it.
    /// </summary>
    public class AccessibilityNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = value as string;
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }
            return $"{name}, {AppResources.Get("Accessibility_Double_Tap")}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
