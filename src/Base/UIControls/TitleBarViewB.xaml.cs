/*
 * Code-behind for a title bar with three slots. Each Area property reads or replaces the Content
 * of a container named in the XAML. A status bar spacer is sized from Screen.iOSStatusBarHeight so
 * that the slots sit below it.
 */
using TorvaNia.Base.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// The title bar of home page B: left, center and right areas below the status bar.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TitleBarViewB : ContentView
    {
        public TitleBarViewB()
        {
            InitializeComponent();
            // This must come after InitializeComponent, which is what creates StatusBar.
            StatusBar.HeightRequest = Screen.iOSStatusBarHeight;
        }

        /// <summary>
        /// Setting a slot replaces whatever view it held. Setting null empties the slot.
        /// </summary>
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
