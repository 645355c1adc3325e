/*
 * Replaces the Android renderer for every Forms Entry. Once the native text field exists, it gets
 * a transparent background and no vertical scroll bar. An entry with no placeholder also gets a
 * transparent placeholder colour. When the Renderer property changes, it only writes a console
 * line, and only when the entry has a placeholder but the native hint is empty.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Views;
using TorvaNia.Base.UIControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Entry), typeof(TorvaNia.Droid.CustomEntryRenderer))]
namespace TorvaNia.Droid
{
    public class CustomEntryRenderer : EntryRenderer
    {
        public CustomEntryRenderer(Context context) : base(context)
        {
            
        }

        public CustomEntryRenderer():base(null)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Control is the native view and can be null before the base renderer creates it, so
            // styling is skipped then.
            if (Control != null)
            {
                //Android hint is text that automatically disappears when typing, therefore it is considered a placeholder
                if(string.IsNullOrEmpty(e.NewElement.Placeholder))
                    e.NewElement.PlaceholderColor = Xamarin.Forms.Color.Transparent;
                
                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
                Control.VerticalScrollBarEnabled = false;
            }
        }
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName != "Renderer")
                return;

            Entry formsEntryControl = null;
            if (sender is Entry)
            {
                formsEntryControl = sender as Entry;
                if (!string.IsNullOrEmpty(formsEntryControl.Placeholder) && string.IsNullOrEmpty(Control.Hint))
                    System.Console.WriteLine($"Control.Hint was auto-populated with automation text.");

            }
        }
    }
}
