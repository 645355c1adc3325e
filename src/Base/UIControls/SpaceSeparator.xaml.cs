/*
 * Adds two bindable properties, a spacer height defaulting to 10.0 and a background color, that
 * XAML, bindings or code can set on this view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpaceSeparator : ContentView
    {
        public SpaceSeparator()
        {
            InitializeComponent();
        }



        /// <summary>
        /// The height for this spacer
        /// </summary>
        public static readonly BindableProperty SpaceHeightProperty =
            BindableProperty.Create(nameof(SpaceHeight), typeof(double), typeof(SpaceSeparator), 10.0, BindingMode.OneWay);
        /// <summary>
        /// Both accessors go through the bindable property store, so values set by bindings and
        /// styles are read back here.
        /// </summary>
        public double SpaceHeight
        {
            set { SetValue(SpaceHeightProperty, value); }
            get { return (double)GetValue(SpaceHeightProperty); }
        }

        /// <summary>
        /// The back ground color for this spacer
        /// </summary>
        public static readonly BindableProperty SpaceBackgroundColorProperty =
            BindableProperty.Create(nameof(SpaceBackgroundColor), typeof(Color), typeof(SpaceSeparator), (Color)Application.Current.Resources["FormBackgroundColor"], BindingMode.OneWay);
        /// <summary>
        /// The default color is read from Application.Current.Resources when the static field is
        /// initialized, so that resource must be loaded before SpaceSeparator is first used.
        /// </summary>
        public Color SpaceBackgroundColor
        {
            set { SetValue(SpaceBackgroundColorProperty, value); }
            get { return (Color)GetValue(SpaceBackgroundColorProperty); }
        }
    }
}
