/*
 * Renders CustomWebView so that each touch first tells the parent views not to intercept it, which
 * leaves scrolling and gestures to the web view.
 */
using Android.Content;
using Android.Views;
using TorvaNia.Base.UIControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomWebView), typeof(TorvaNia.Droid.CustomWebViewRenderer))]
namespace TorvaNia.Droid
{
    public class CustomWebViewRenderer : WebViewRenderer
    {
        public CustomWebViewRenderer(Context context) : base(context)
        {
        }

        public CustomWebViewRenderer(): base(null)
        {

        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // Repeated on every event because Android clears this request when a new gesture
            // begins.
            Parent.RequestDisallowInterceptTouchEvent(true);
            return base.DispatchTouchEvent(e);
        }
    }
}
