/*
 * Value converters for the batch-refill check box: one inverts its checked state, and the other
 * picks its background from it.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.BatchRefillCheckBoxConverter
{
    public class IsNotCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a true bool gives false; null or any other value counts as unchecked and gives
            // true.
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Inverts the same way in reverse, so a two-way binding round-trips.
            return !(value is bool b && b);
        }
    }

    /// <summary>
    /// A ticked box takes the ready-to-refill colour; an unticked one stays clear.
    /// </summary>
    public class BackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b && b)
            {
                // Read from application resources on each conversion; a missing key throws.
                return (Color)Application.Current.Resources["PrescriptionReadyRefillBackgroundColor"];
            }
            return Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This converter supports one-way bindings only.
            throw new NotSupportedException();
        }
    }
}
