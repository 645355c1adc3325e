/*
 * Renders EntryWithPadding as a native text field with a transparent background and padding taken
 * from the Forms element. Any negative side keeps the native default. When the Renderer property
 * changes, the placeholder is copied into the native hint if the entry has a placeholder and the
 * hint is empty.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Views;
using TorvaNia.Base.UIControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(EntryWithPadding), typeof(TorvaNia.Droid.EntryWithPaddingCustomRenderer))]
namespace TorvaNia.Droid
{
    public class EntryWithPaddingCustomRenderer : EntryRenderer
    {
        public EntryWithPaddingCustomRenderer(Context context) : base(context)
        {
            
        }

        public EntryWithPaddingCustomRenderer():base(null)
        {
        }

        /// <summary>
        /// These values go to Android's SetPadding unchanged, so they act as pixels, not
        /// device-independent units.
        /// </summary>
        protected int PaddingLeft { get; set; }
        protected int PaddingTop { get; set; }
        protected int PaddingRight { get; set; }
        protected int PaddingBottom { get; set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // With no new element the renderer is being detached, and there is nothing to pad.
            if (Control != null && e.NewElement != null)
            {
                //Android hint is text that automatically disappears when typing, therefore it is considered a placeholder
               if(string.IsNullOrEmpty(e.NewElement.Placeholder))
                   e.NewElement.PlaceholderColor = Xamarin.Forms.Color.Transparent;
                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);

                // The cast expects the EntryWithPadding type this renderer is registered for.
                var formsentryControl = (EntryWithPadding) e.NewElement;

                PaddingLeft = formsentryControl.PaddingLeft;
                PaddingTop = formsentryControl.PaddingTop;
                PaddingRight = formsentryControl.PaddingRight;
                PaddingBottom = formsentryControl.PaddingBottom;

                // A negative value means unset. For example, left -1, top 8, right -1, bottom 8
                // keeps the native left and right padding and sets top and bottom to 8.
                if (PaddingLeft < 0)
                    PaddingLeft = Control.PaddingLeft;
                if (PaddingTop < 0)
                    PaddingTop = Control.PaddingTop;
                if (PaddingRight < 0)
                    PaddingRight = Control.PaddingRight;
                if (PaddingBottom < 0)
                    PaddingBottom = Control.PaddingBottom;

                // Padding is applied only here, when the element attaches. Later changes to the
                // element's padding values are not picked up, because the property handler below
                // reacts only to Renderer.
                Control.SetPadding(PaddingLeft, PaddingTop, PaddingRight, PaddingBottom);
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

                // Only an empty hint is filled, so a hint the native view already has is left
                // alone.
                if (!string.IsNullOrEmpty(formsEntryControl.Placeholder) && string.IsNullOrEmpty(Control.Hint))
                {
                    System.Console.WriteLine($"Control.Hint was auto-populated with automation text.");
                    Control.Hint = formsEntryControl.Placeholder;

                }
            }
        }
    }
}
