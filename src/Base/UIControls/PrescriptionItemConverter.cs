/*
 * Turns a PatientProfile into the strings shown on a prescription card. The static
 * PrescriptionConverter holds the formatting rules, and each small IValueConverter subclass
 * exposes one of them to a XAML binding. Every rule returns an empty string for a null profile, so
 * a card bound to nothing shows blanks rather than failing. The converters only work one way, from
 * profile to text.
 */
using System;
using System.Globalization;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls.PrescriptionItemConverter
{
    /// <summary>
    /// The texts of a prescription card. Every one gives an empty text for no prescription.
    /// </summary>
    public static class PrescriptionConverter
    {
        public static string ConvertName(PatientProfile p)
        {
            // A null profile or a null drugName both give an empty string.
            return p?.drugName ?? string.Empty;
        }

        public static string ConvertRx(PatientProfile p)
        {
            // Trim strips leading and trailing whitespace from the Rx number. A null rxNum stays
            // null through the ?. chain and then falls back to empty.
            return p?.rxNum?.Trim() ?? string.Empty;
        }

        public static string ConvertRefills(PatientProfile p)
        {
            // Only a null profile gives an empty string. A count of zero is still shown as "0".
            return p == null ? string.Empty : p.refillsRemaining.ToString();
        }

        /// <summary>
        /// The expiry date; spelled out in full when it is to be read aloud.
        /// </summary>
        public static string ConvertExpires(PatientProfile p, bool spoken)
        {
            // DateTime.MinValue means no date was set, so it shows as blank rather than as the
            // earliest possible date.
            if (p == null || p.expires == DateTime.MinValue)
            {
                return string.Empty;
            }
            // "d" is the short date pattern and "D" the long one, both taken from the current
            // culture.
            return p.expires.ToString(spoken ? "D" : "d");
        }

        public static string ConvertFacilityId(PatientProfile p)
        {
            return p?.facilityID ?? string.Empty;
        }
    }

    /// <summary>
    /// The `as` cast turns any bound value that is not a PatientProfile into null, and the rules
    /// then give an empty string. ConvertBack throws, so these converters must not be used in a
    /// TwoWay binding.
    /// </summary>
    public abstract class PrescriptionTextConverter : IValueConverter
    {
        protected abstract string Convert(PatientProfile p);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value as PatientProfile);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class DrugNameConverter : PrescriptionTextConverter
    {
        protected override string Convert(PatientProfile p) { return PrescriptionConverter.ConvertName(p); }
    }

    public class RxConverter : PrescriptionTextConverter
    {
        protected override string Convert(PatientProfile p) { return PrescriptionConverter.ConvertRx(p); }
    }

    public class RefillRemainConverter : PrescriptionTextConverter
    {
        protected override string Convert(PatientProfile p) { return PrescriptionConverter.ConvertRefills(p); }
    }

    public class ExpiresConverter : PrescriptionTextConverter
    {
        /// <summary>
        /// This binding always uses the short date. The spoken form is available only by calling
        /// ConvertExpires directly.
        /// </summary>
        protected override string Convert(PatientProfile p) { return PrescriptionConverter.ConvertExpires(p, false); }
    }

    public class FacilityIdConverter : PrescriptionTextConverter
    {
        protected override string Convert(PatientProfile p) { return PrescriptionConverter.ConvertFacilityId(p); }
    }
}
