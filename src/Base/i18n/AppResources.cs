using System.Globalization;
using System.Resources;
using Xamarin.Forms;

namespace TorvaNia.Base.i18n
{
    /// <summary>
    /// The app's strings (AppResources.resx), in the device's culture (ILocalize).
    /// </summary>
    public static class AppResources
    {
        private static readonly ResourceManager ResourceManager =
            new ResourceManager("TorvaNia.Base.i18n.AppResources", typeof(AppResources).Assembly);

        private static CultureInfo culture;

        /// <summary>
        /// The culture of the texts: the device's, as ILocalize reports it.
        /// </summary>
        public static CultureInfo Culture
        {
            get
            {
                if (culture == null)
                    culture = DependencyService.Get<ILocalize>()?.GetCurrentCultureInfo();
                return culture ?? CultureInfo.CurrentUICulture;
            }
            set { culture = value; }
        }

        /// <summary>
        /// The text of the key, or null when there is none.
        /// </summary>
        public static string Get(string key)
        {
            return ResourceManager.GetString(key, Culture);
        }
    }
}
