using Xamarin.Forms;

namespace TorvaNia.Base.FontSize
{
    /// <summary>
    /// The text size step chosen for the app: every font size in the styles of App.xaml is
    /// grown by it. 0 keeps the sizes as designed.
    /// </summary>
    public static class FontSize
    {
        public static double Offset { get; private set; }

        public static void Set(double offset)
        {
            var change = offset - Offset;
            Offset = offset;
            if (change == 0)
                return;

            foreach (var value in Application.Current.Resources.Values)
            {
                if (value is Style style)
                {
                    foreach (var setter in style.Setters)
                    {
                        if (setter.Property == Label.FontSizeProperty || setter.Property == Button.FontSizeProperty)
                        {
                            setter.Value = (double)setter.Value + change;
                        }
                    }
                }
            }
        }
    }
}
