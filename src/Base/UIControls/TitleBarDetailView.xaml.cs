/*
 * Code-behind for a title bar: it hands out the menu and back areas from its XAML after marking
 * them for accessibility, passes the title text through to a label, and sizes a status bar strip
 * at construction.
 */
using TorvaNia.Base.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TitleBarDetailView : ContentView
	{ 
		public View MenuIcon
		{
            get
            {   
                // Each read re-applies the accessibility name and tree flag before returning the
                // element, so repeated reads set the same values again.
                MenuIconArea.SetValue(AutomationProperties.NameProperty, "menu list button");
                MenuIconArea.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                return MenuIconArea;
            }
		}
		 
		public View BackBtn
		{ 
			get
            {
                BackBtnArea.SetValue(AutomationProperties.NameProperty, "back button");
                BackBtnArea.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                return BackBtnArea;
            } 
        }

        public string TitleBarText
        {
            get
            {
                return TitleBarLabel.Text;
            }
            set
            {
                // No backing field: the label itself holds the title.
                TitleBarLabel.Text = value;
            }
        }

		public TitleBarDetailView ()
		{
			// Must run first, because the named elements used below are created from the XAML
			// here.
			InitializeComponent ();
			// Gives 10 units of padding on the left and right and none on the top and bottom.
			LabelArea.Padding = new Thickness(10, 0);
			StatusBar.HeightRequest = Screen.iOSStatusBarHeight;
		}
	}
}
