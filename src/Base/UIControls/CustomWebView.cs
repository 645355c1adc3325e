using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// A WebView whose Android renderer keeps enclosing scroll views from taking its touches.
    /// </summary>
    public class CustomWebView : WebView
    {
    }
}
