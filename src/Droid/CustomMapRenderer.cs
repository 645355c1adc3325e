/*
 * Renders CustomMap on Android. When the map is flagged as a minimap, it hides the zoom buttons
 * and the my-location button and turns off rotate gestures. The flag is copied from the Forms
 * element in OnElementChanged. It is applied to the Google map's UI settings in OnMapReady.
 */
using Android.Content;
using Android.Graphics;
using Xamarin.Forms.Platform.Android;
using TorvaNia;
using TorvaNia.Base;
using TorvaNia.Base.UIControls;
using Xamarin.Forms;
using Xamarin.Forms.Maps.Android;

[assembly: ExportRenderer(typeof(CustomMap), typeof(TorvaNia.Droid.CustomMapRenderer))]
namespace TorvaNia.Droid
{
    public class CustomMapRenderer : MapRenderer
    {
        protected bool IsMinimap;
        
        public CustomMapRenderer(Context context) : base(context)
        {
            
        }

        public CustomMapRenderer():base(null)
        {
            
        }
        
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);
            // With no new element the map is being torn down, and IsMinimap keeps its value.
            if (e.NewElement == null)
                return;
            // The cast expects the CustomMap type this renderer is registered for.
            var formsmap = (CustomMap) e.NewElement;
            IsMinimap = formsmap.IsMinimap;            
        }

        protected override void OnMapReady(Android.Gms.Maps.GoogleMap map)
        {
            base.OnMapReady(map);

            map.UiSettings.ZoomControlsEnabled = !IsMinimap;
            map.UiSettings.MyLocationButtonEnabled = !IsMinimap;
            map.UiSettings.RotateGesturesEnabled = !IsMinimap;
            
        }


    }
}
