/*
 * Builds a title bar with left, center and right slots. Each slot property reads or writes the
 * Content of a named container from the XAML. A status-bar spacer takes its height from
 * Screen.iOSStatusBarHeight.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorvaNia.Base.Services;

namespace TorvaNia.Base.UIControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TitleBarViewC : ContentView
    {
        public TitleBarViewC()
        {
            // Setting the binding context to the control before InitializeComponent makes bindings
            // in its XAML resolve against the control itself.
            BindingContext = this;
            InitializeComponent();

            // This must come after InitializeComponent, which creates StatusBar.
            StatusBar.HeightRequest = Screen.iOSStatusBarHeight;
        }

        public View TitleBarLeftArea
        {
            get { return TitleBarLeftAreaContainer.Content; }
            set { TitleBarLeftAreaContainer.Content = value; }
        }

        public View TitleBarCenterArea
        {
            get { return TitleBarCenterAreaContainer.Content; }
            set { TitleBarCenterAreaContainer.Content = value; }
        }
        public View TitleBarRightArea
        {
            get { return TitleBarRightAreaContainer.Content; }
            set { TitleBarRightAreaContainer.Content = value; }
        }
    }
}
