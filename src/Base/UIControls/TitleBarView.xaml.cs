/*
 * Lays out a title bar with left, center and right slots; each slot property reads and writes the
 * Content of a container named in the XAML, and a StatusBar element gets its height from
 * Screen.iOSStatusBarHeight.
 */
using TorvaNia.Base.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TitleBarView : ContentView
	{
		public TitleBarView ()
		{
			InitializeComponent ();
            // This must run after InitializeComponent, which creates StatusBar from the XAML.
            StatusBar.HeightRequest = Screen.iOSStatusBarHeight;
		}

        public View TitleBarLeftArea
        {
            get { return this.TitleBarLeftAreaContainer.Content; }
            set { this.TitleBarLeftAreaContainer.Content = value; }
        }

        public View TitleBarCenterArea
        {
            get { return this.TitleBarCenterAreaContainer.Content; }
            set { this.TitleBarCenterAreaContainer.Content = value; }
        }

        public View TitleBarRightArea
        {
            get { return this.TitleBarRightAreaContainer.Content; }
            set { this.TitleBarRightAreaContainer.Content = value; }
        }
    }
}
