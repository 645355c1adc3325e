// Stands in for the Forms renderer bases the head subclasses (Xamarin.Forms.Platform.Android:
// IVisualElementRenderer, VisualElementRenderer, ViewRenderer, EntryRenderer, LabelRenderer,
// WebViewRenderer, ElementChangedEventArgs; Xamarin.Forms.Maps.Android.MapRenderer) and the
// Google Maps classes a map renderer is handed (Android.Gms.Maps). A renderer is an Android view
// group holding its native control; SetElement attaches it to a Forms element.
using System;
using System.ComponentModel;
using Android.Content;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class VisualElementTracker
    {
        /// <summary>
        /// Empty in this stub; in Forms it lays the native view out to the element's bounds.
        /// </summary>
        public void UpdateLayout()
        {
        }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        VisualElementTracker Tracker { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public VisualElementTracker Tracker { get; } = new VisualElementTracker();
        public AView View => this;

        /// <summary>Attaches the renderer to the element: property changes reach it, then OnElementChanged runs.</summary>
        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control, new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        /// <summary>Creates the EditText once, showing the entry's text and its placeholder as the hint.</summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(new global::Android.Widget.EditText(Context));
            Control.Text = e.NewElement.Text;
            Control.Hint = e.NewElement.Placeholder;
        }

        /// <summary>
        /// Only Text changes reach the EditText here; the Forms renderer also follows placeholder,
        /// colour, font and other property changes.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Entry.TextProperty.PropertyName)
                Control.Text = Element.Text;
        }
    }

    /// <summary>
    /// No native control is ever created, so Control stays null, unlike Forms, where the renderer
    /// builds a TextView showing the label's text.
    /// </summary>
    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
        [Obsolete("Use LabelRenderer(Context) instead.")]
        public LabelRenderer() : base(null)
        {
        }

        public LabelRenderer(Context context) : base(context)
        {
        }
    }

    /// <summary>
    /// Creates no native control, unlike Forms, where an Android WebView is built and loaded with
    /// the element's source.
    /// </summary>
    public class WebViewRenderer : ViewRenderer<WebView, AView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }
    }
}

namespace Android.Gms.Maps
{
    public class UiSettings : Java.Lang.Object
    {
        public bool ZoomControlsEnabled { get; set; } = true;
        public bool MyLocationButtonEnabled { get; set; } = true;
        public bool RotateGesturesEnabled { get; set; } = true;
    }

    public class GoogleMap : Java.Lang.Object
    {
        public UiSettings UiSettings { get; } = new UiSettings();
    }

    public class MapView : global::Android.Views.View
    {
        public MapView(Context context) : base(context)
        {
        }

        public GoogleMap Map { get; } = new GoogleMap();
    }
}

namespace Xamarin.Forms.Maps.Android
{
    using global::Android.Gms.Maps;

    public class MapRenderer : ViewRenderer<Map, MapView>
    {
        public MapRenderer(Context context) : base(context)
        {
        }

        /// <summary>Creates the map view; the map is ready once it has loaded, after this returns.</summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null || Control != null)
                return;
            SetNativeControl(new MapView(Context));
            DeviceStandIn.Activities.OnUiThread(() => OnMapReady(Control.Map), post: true);
        }

        protected virtual void OnMapReady(GoogleMap map)
        {
        }
    }
}

namespace Xamarin
{
    public static class FormsMaps
    {
        /// <summary>The stand-in's maps need no set-up.</summary>
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
        }
    }
}
