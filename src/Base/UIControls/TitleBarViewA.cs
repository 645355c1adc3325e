/*
 * A title bar built from XAML, with a spacer sized to the iOS status bar and left, center and
 * right slots that callers fill with their own views.
 */
using TorvaNia.Base.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TitleBarViewA : ContentView
    {
        public TitleBarViewA()
        {
            InitializeComponent();

            // This has to come after InitializeComponent, because the named StatusBar element
            // exists only once the XAML is loaded.
            StatusBar.HeightRequest = Screen.iOSStatusBarHeight;
        }
        
        /// <summary>
        /// Each area property just reads or writes the Content of its XAML container, so assigning
        /// a view replaces the one shown there.
        /// </summary>
        public View TitleBarLeftArea
        {
            get
            {
                return TitleBarLeftAreaContainer.Content; 
            }
            set
            {                
                TitleBarLeftAreaContainer.Content = value; 
            }
        }
        
        public View TitleBarCenterArea
        {
            get
            {
                return TitleBarCenterAreaContainer.Content;
            }
            set
            {
                TitleBarCenterAreaContainer.Content = value;
            }
        }

        public View TitleBarRightArea
        {
            get
            {
                return TitleBarRightAreaContainer.Content;
            }
            set
            {
                TitleBarRightAreaContainer.Content = value;
            }
        }
    }
}
