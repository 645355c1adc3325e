using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// A running spinner over a dimmed overlay that takes the touches while it is visible.
    /// </summary>
    public class ActivityIndicatorView : ContentView
    {
        public ActivityIndicatorView()
        {
            BackgroundColor = Color.FromRgba(0, 0, 0, 0.4);
            Content = new ActivityIndicator
            {
                IsRunning = true,
                Color = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
        }
    }
}
