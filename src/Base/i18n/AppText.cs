using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.i18n
{
    /// <summary>
    /// XAML markup for a localised text: {i18n:AppText Text=Key}. A key without a text gives the
    /// key itself.
    /// </summary>
    [ContentProperty("Text")]
    public class AppText : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return Get(Text);
        }

        public static string Get(string key)
        {
            if (key == null)
                return string.Empty;
            return AppResources.Get(key) ?? key;
        }

        /// <summary>
        /// The last four characters, e.g. of an account or Rx number.
        /// </summary>
        public static string GetLast4(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            return value.Length <= 4 ? value : value.Substring(value.Length - 4);
        }

        /// <summary>
        /// The app's version as shown on the settings page.
        /// </summary>
        public string DisplayVersion
        {
            get { return string.Format(Get("Label_Version"), typeof(AppText).Assembly.GetName().Version.ToString(3)); }
        }
    }
}
