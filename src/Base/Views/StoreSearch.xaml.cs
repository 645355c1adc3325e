/*
 * Lets the user find stores either by the device's current location or by a typed zip code, then
 * shows the results. The page title is chosen from the model's process when the page is built and
 * is applied to the title bar on each refresh. Each search stores its results on the shared model
 * and hands that model to StoreLocatorController, which builds the list page that NavController
 * switches to. Every user action, including cancel and back, runs inside ShowActivityIndicator. An
 * invalid zip code is raised there as a UserException.
 */
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.RxWebApi;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoreSearch : BasePage
    {
        /// <summary>
        /// Passed to the controller's back handler so it can work out where to navigate from this
        /// page.
        /// </summary>
        StoreLocatorPages PageID;
        /// <summary>
        /// Shared search state: both search paths set bGotAddress and currentStoreList on it before
        /// ShowStoreList reads it.
        /// </summary>
        StoreLocatorModel Data;
        /// <summary>
        /// Set once by SetupStrings and reapplied to the title bar on every refresh.
        /// </summary>
        string title;
        /// <summary>
        /// Stays null until the first LoadCurrentLocationView call, and serves as that method's
        /// build-once guard.
        /// </summary>
        StackLayout GeneratedCurrentLocationView;

        public StoreSearch(StoreLocatorModel data)
        {
            InitializeComponent();

            Data = data;

            // Must run after Data is assigned, because SetupStrings reads Data.Process.
            SetupStrings();
        }

        protected override void OnPageRefreshed()
        {
            base.OnPageRefreshed();

            TitleBar.TitleBarText = title;

            LoadCurrentLocationView();

            var test = Plugin.Geolocator.CrossGeolocator.Current.GetLastKnownLocationAsync();
        }

        private void SetupStrings()
        {
            // For example, Transfer gives "Transfer Location"; any process not listed falls
            // through to "Pharmacy Locator".
            switch (Data.Process)
            {
                case MainProcesses.Refill:
                    title = "Pick-Up Location";
                    break;

                case MainProcesses.Transfer:
                    title = "Transfer Location";
                    break;

                default:
                    title = "Pharmacy Locator";
                    break;
            }
        }

        public void LoadCurrentLocationView()
        {

            // The view and its tap handler are built and added only on the first refresh. Later
            // refreshes keep the same instance, so the handler is attached once.
            if (GeneratedCurrentLocationView == null)
            {
                var tappedGesture = new TapGestureRecognizer();
                tappedGesture.Tapped += (s, e) =>
                {
                    CurrentLocationClicked();
                };

                GeneratedCurrentLocationView = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 5 };

                GeneratedCurrentLocationView.Children.Add(GetCurrentLocationView(tappedGesture));

                CurrentLocationView.Children.Add(GeneratedCurrentLocationView);
            }
        }

        /// <summary>
        /// The same recognizer is attached to the whole row, so a tap on either the icon or the
        /// label starts the location search. The row gets the localized label as both its
        /// accessible name and its help text, so screen readers treat it as one element.
        /// </summary>
        public StackLayout GetCurrentLocationView(TapGestureRecognizer tappedGesture)
        {
            var currentLocationIcon = new Label { Style = (Xamarin.Forms.Style)Application.Current.Resources["CurrentLocationIconStyle"], Text = "S", FontSize = 45, Margin = new Thickness(15, 5, 0, 0) };

            var currentLocationLbl = new Label { Text = AppResources.Get("StoreSearch_CurrentLocationButtonLabel"), VerticalOptions = LayoutOptions.CenterAndExpand, Style = (Xamarin.Forms.Style)Application.Current.Resources["CurrentLocationLabelStyle"] };

            var dropArrowIcon = new Label { Style = (Xamarin.Forms.Style)Application.Current.Resources["CurrentLocationIconStyle"], Text = "5", FontSize = 35, Margin = new Thickness(0, 5, 15, 0) };

            var currentLocationView = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                Children = {
                currentLocationIcon,
                currentLocationLbl,
             }

            };

            currentLocationView.GestureRecognizers.Add(tappedGesture);

            currentLocationView.SetValue(AutomationProperties.HelpTextProperty, AppResources.Get("StoreSearch_CurrentLocationButtonLabel"));
            currentLocationView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            currentLocationView.SetValue(AutomationProperties.NameProperty, AppResources.Get("StoreSearch_CurrentLocationButtonLabel"));

            return currentLocationView;
        }

        /// <summary>
        /// Declared async void so the tap lambda can call it. The fetched list is stored on Data
        /// before ShowStoreList builds the next page from it.
        /// </summary>
        public async void CurrentLocationClicked()
        {
            await ShowActivityIndicator(async () =>
            {
                Data.bGotAddress = true;
                Data.currentStoreList = await StoreLocatorController.GetStoresByCurrentLocation();

                NavController.SwitchPage(StoreLocatorController.ShowStoreList(Data));
            });
        }

        async void Continue_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                Data.bGotAddress = true;

                // On an invalid zip the exception stops the lambda before the lookup and before
                // the page switch. The earlier bGotAddress flag stays set.
                if (!Validator.Instance.ZipCode.IsValid(ZipcodeTextBox.Text))
                    throw new UserException(AppResources.Get("StoreSearch_AlertTitle"), AppResources.Get("Label_InvalidZipCode"));
                else
                    Data.currentStoreList = await StoreLocatorController.GetStoresByZip(ZipcodeTextBox.Text);

                NavController.SwitchPage(StoreLocatorController.ShowStoreList(Data));
            });
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                await StoreLocatorController.CancelStoreSearchClicked(Data);
            });

        }

        /// <summary>
        /// Returns true only after the controller's back handler has finished inside the activity
        /// indicator.
        /// </summary>
        protected override async Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
            {
                await StoreLocatorController.BackBtnClicked(PageID, Data);
            });

            return true;
        }
    }
}
