using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorvaNia.Base.Services
{
    /// <summary>
    /// Screen size in device-independent units, taken once at start-up (App constructor, after
    /// App.xaml's resources are loaded).
    /// </summary>
    public static class Screen
    {
        public static double Width { get; private set; }
        public static double Height { get; private set; }
        /// <summary>
        /// Status bar drawn by the app itself: only on iOS, where the page reaches under it.
        /// </summary>
        public static double iOSStatusBarHeight { get; private set; }
        /// <summary>
        /// The HeightRequest of the TitleBarStyle resource.
        /// </summary>
        public static double TitleBarHeight { get; private set; }
        public static double TopAreaHeight
        {
            get { return iOSStatusBarHeight + TitleBarHeight; }
        }
        public static bool IsAndroid
        {
            get { return Device.RuntimePlatform == Device.Android; }
        }

        public static void Initialize()
        {
            var info = DeviceDisplay.MainDisplayInfo;
            var density = info.Density > 0 ? info.Density : 1;
            Width = info.Width / density;
            Height = info.Height / density;
            iOSStatusBarHeight = Device.RuntimePlatform == Device.iOS ? 20 : 0;

            TitleBarHeight = 0;
            if (Application.Current != null && Application.Current.Resources.TryGetValue("TitleBarStyle", out object style))
            {
                foreach (var setter in ((Style)style).Setters)
                {
                    if (setter.Property == VisualElement.HeightRequestProperty)
                        TitleBarHeight += setter.Value.ToDouble();
                }
            }
        }
    }
}
