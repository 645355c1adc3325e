// Stands in for Xamarin.Forms.Platform.Android as the head uses it: Forms.Init (which installs
// the headless Forms platform), FormsAppCompatActivity.LoadApplication, ExportRendererAttribute,
// Platform.CreateRendererWithContext, Color.ToAndroid and NativeBindingExtensions.SetValue.
using Android.Content;
using Android.OS;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>Installs the headless Forms platform and collects the exported renderers.</summary>
        public static void Init(Context activity, Bundle bundle)
        {
            DeviceStandIn.Headless.Init();
            DeviceStandIn.RendererHost.RegisterExported();
        }
    }

    /// <summary>Names the renderer the platform creates for a Forms element type and its subclasses.</summary>
    [System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(System.Type handler, System.Type target) : base(handler, target)
        {
            ElementType = handler;
            RendererType = target;
        }

        internal System.Type ElementType { get; }
        internal System.Type RendererType { get; }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>Shows the Forms application: its main page becomes the screen.</summary>
        protected void LoadApplication(Application application)
        {
            DeviceStandIn.Headless.Start(application);
        }

        /// <summary>The page in front takes the back key first; if it does not, the activity closes.</summary>
        public override void OnBackPressed()
        {
            if (DeviceStandIn.Headless.SendBackButtonPressed())
                return;
            base.OnBackPressed();
        }
    }

    public class Platform
    {
        /// <summary>The renderer of a Forms element shown inside a native screen.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            return DeviceStandIn.RendererHost.Create(element, context);
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            return new global::Android.Graphics.Color((byte)(255 * self.R), (byte)(255 * self.G), (byte)(255 * self.B), (byte)(255 * self.A));
        }
    }

    public static class NativeBindingExtensions
    {
        public static void SetValue(this AView target, BindableProperty targetProperty, object value)
        {
            target.FormsValues[targetProperty] = value;
        }
    }
}
