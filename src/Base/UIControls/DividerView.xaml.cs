/*
 * Shows a shadow divider image, 20 units high and stretched to fill, inside the content view. It
 * builds a new image from the current DividerMargin at construction and again on every margin
 * change. Failures during the first build are logged through Analytics instead of being thrown.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorvaNia.Base.Services;
using TorvaNia.Base.Services.Diagnostics;


namespace TorvaNia.Base.UIControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DividerView : ContentView
    {
        /// <summary>
        /// The default is zero on every side, so the image spans the view edge to edge until a
        /// margin is set.
        /// </summary>
        public static readonly BindableProperty DividerMarginProperty = BindableProperty.Create
           (
               propertyName: nameof(DividerMargin),
               returnType: typeof(Thickness),
               declaringType: typeof(DividerView),
               defaultValue: new Thickness(0,0,0,0),
               defaultBindingMode: BindingMode.TwoWay,
               // The image copies the margin only when it is built, so it is rebuilt on every
               // change, whether set here, by a binding or by a style.
               propertyChanged: (bindable, oldValue, newValue) => ((DividerView)bindable).RebuildLayout()
           );

        public Thickness DividerMargin
        {
            get
            {
                return (Thickness)this.GetValue(DividerMarginProperty);
            }
            set
            {
                this.SetValue(DividerMarginProperty, value);
            }
        }

        public DividerView()
        {
            this.InitializeComponent();

            // If the first build fails, the exception is logged and construction still completes,
            // so the view keeps whatever content InitializeComponent gave it.
            try
            {
                this.RebuildLayout();
            }
            catch (Exception e)
            {
                Analytics.LogException(e);
            }
        }

        void RebuildLayout()
        {
            // Each call replaces Content with a new Image and drops the old one. Aspect.Fill
            // stretches the shadow to the full width and the fixed 20 height without keeping its
            // ratio.
            Image image = new Image
            {
                Source = Images.ShadowDivider,
                HeightRequest = 20,
                Aspect = Aspect.Fill,
                Margin = DividerMargin
            };

            this.Content = image;
        }
    }
}
