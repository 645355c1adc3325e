/*
 * Loads the XAML-defined layout, then hides the navigation bar whenever this page sits inside a
 * NavigationPage.
 */
using TorvaNia.Base.Controllers;
using TorvaNia.Base.UIControls;
using TorvaNia.Configs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views
{
    public partial class RootPage : ContentPage
    {
        public RootPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
