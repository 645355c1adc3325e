/*
 * Builds a detail screen for the store that the shared StoreLocatorModel has marked as currently
 * selected. The constructor reads that store once and fills the XAML-declared containers with an
 * address block and a small pinned map, the phone numbers, and one titled block per extra detail
 * entry. It greys out calling when no number exists. The button handlers then save the store as a
 * favorite after a message check, dial a number, or open the platform maps app. The back action
 * clears the model's details flag and passes the model and this page's id to
 * StoreLocatorController.
 */
using System;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.UIControls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using TorvaNia.RxWebApi;

namespace TorvaNia.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoreDetails : BasePage
    {
        /// <summary>
        /// The model object given by the caller; bGotAddress and bSelectedForDetails are set on it
        /// here before it is passed on to StoreLocatorController.
        /// </summary>
        StoreLocatorModel Data;
        CompanyStore Store;
        /// <summary>
        /// Identifies this page to StoreLocatorController.BackBtnClicked when the user navigates
        /// back.
        /// </summary>
        StoreLocatorPages PageID = StoreLocatorPages.StoreDetails;

        public StoreDetails(StoreLocatorModel data)
        {
            Data = data;
            // Every builder and handler below reads this field rather than the model, so they all
            // show the store that was selected when the page was built.
            Store = Data.currentSelectedStore;

            // Must run before the builders below, because they add children to the XAML-named
            // views and restyle callButton, which exist only after this call.
            InitializeComponent();

            TitleBar.TitleBarText = "Store Details";
            GetAddressDetails();
            GetPhoneDetails();

            // A null or empty Details array adds no extra sections; otherwise one block per entry
            // is appended in array order.
            if (Store.Details != null && Store.Details.Length > 0)
            {
                foreach (CompanyStoreDetail detail in Store.Details)
                {
                    innerMostView.Children.Add(detailView(detail));
                }
            }

            // The button is greyed and unhooked only when both numbers are null or empty;
            // Call_Clicked would do nothing in that case anyway, so this only changes appearance
            // and removes a dead tap.
            if (String.IsNullOrEmpty(Store.vcPharmacyPhone) && String.IsNullOrEmpty(Store.vcStorePhone))
            {
                callButton.Style = (Style)Application.Current.Resources["GrayButton"];
                callButton.Clicked -= Call_Clicked;
            }


        }

        /// <summary>
        /// Lays out one detail as a separator line, the title with 10 units of space above, and the
        /// description with 10 units below, so consecutive blocks stay evenly spaced.
        /// </summary>
        public StackLayout detailView(CompanyStoreDetail detail)
        {
            StackLayout view = new StackLayout();
            Label header = new Label()
            {
                Text = detail.nvcTitle,
                Style = (Style)Application.Current.Resources["HeaderStyle"],
                Margin = new Thickness(0, 10, 0, 0)
            };

            view.Children.Add(separatorView());
            view.Children.Add(header);
            view.Children.Add(new Label()
            {
                Text = detail.nvcDescription,
                Margin = new Thickness(0, 0, 0, 10),
                Style = (Style)Application.Current.Resources["BaseLabel"],
            });

            return view;
        }

        /// <summary>
        /// A one-unit-high StackLayout painted with the FormSeparator colour acts as a horizontal
        /// rule; a new instance is built per call because a view can sit in only one parent.
        /// </summary>
        public StackLayout separatorView()
        {
            StackLayout separator = new StackLayout()
            {
                HeightRequest = 1,
                BackgroundColor = (Color)Application.Current.Resources["FormSeparator"],
            };
            return separator;
        }

        /// <summary>
        /// Two equal-width columns in a single star-sized row hold the address text on the left and
        /// the map preview on the right; a separator and the grid are then appended to
        /// addressDetailsView.
        /// </summary>
        public void GetAddressDetails()
        {
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // START LEFT SIDE
            StackLayout left = new StackLayout();

            Label addressLabel = new Label
            {
                Text = "Address",
                Style = (Style)Application.Current.Resources["HeaderStyle"]
            };

            addressLabel.SetValue(AutomationProperties.NameProperty, "Address");
            addressLabel.SetValue(AutomationProperties.HelpTextProperty, "Address");
            addressLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            left.Children.Add(addressLabel);

            Label line1Label = new Label()
            {
                Text = Store.nvcAddress1,
                Style = (Style)Application.Current.Resources["BaseLabel"],
            };
            line1Label.SetValue(AutomationProperties.NameProperty, line1Label.Text);
            line1Label.SetValue(AutomationProperties.HelpTextProperty, line1Label.Text);
            line1Label.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            left.Children.Add(line1Label);

            // Joins city, state and zip into one line, e.g. "Springfield", "IL", "62701" becomes
            // "Springfield, IL 62701".
            Label line2Label = new Label()
            {
                Text = $"{Store.nvcCity}, {Store.nvcState} {Store.vcZip}",
                Style = (Style)Application.Current.Resources["BaseLabel"]
            };
            line2Label.SetValue(AutomationProperties.NameProperty, line2Label.Text);
            line2Label.SetValue(AutomationProperties.HelpTextProperty, line2Label.Text);
            line2Label.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            left.Children.Add(line2Label);

            grid.Children.Add(left, 0, 0);

            // END LEFT SIDE
            // START RIGHT SIDE
            Position position = new Position((double)Store.fLatitude, (double)Store.fLongitude);
            CustomMap map = new CustomMap(true);
            map.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMiles(1)));
            map.HeightRequest = 60;
            map.WidthRequest = 60;
            // With IsEnabled set to false, the 60 by 60 preview cannot be panned or zoomed and
            // only shows the pinned location.
            map.IsEnabled = false;

            var pin = new Pin
            {
                Position = position,
                Label = Store.nvcStoreName,
                Type = PinType.Place
            };
            map.Pins.Add(pin);
            map.SetValue(AutomationProperties.NameProperty, "store map view");
            map.SetValue(AutomationProperties.HelpTextProperty, "store map view");
            map.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            grid.Children.Add(map, 1, 0);

            // END RIGHT SIDE

            addressDetailsView.Children.Add(separatorView());
            addressDetailsView.Children.Add(grid);
        }

        /// <summary>
        /// A number is listed only when it is non-empty, store first, then pharmacy. Each must
        /// parse as a whole Int64 to be formatted; anything else is shown as "Unavailable".
        /// </summary>
        public void GetPhoneDetails()
        {
            StackLayout layout = new StackLayout();

            Label phoneLabel = new Label()
            {
                Text = "Phone Numbers",
                Style = (Style)Application.Current.Resources["HeaderStyle"]
            };

            phoneLabel.SetValue(AutomationProperties.NameProperty, phoneLabel.Text);
            phoneLabel.SetValue(AutomationProperties.HelpTextProperty, phoneLabel.Text);
            phoneLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            layout.Children.Add(phoneLabel);

            if (!String.IsNullOrEmpty(Store.vcStorePhone))
            {
                long number;
                // Text containing separators such as "555-123-4567" fails TryParse and falls to
                // the "Unavailable" branch, although Call_Clicked still dials the raw string.
                if (Int64.TryParse(Store.vcStorePhone, out number))
                {
                    // The custom pattern fills # positions from the right, so 5551234567 gives
                    // "(555) 123-4567". Extra leading digits land in the first group, so
                    // 15551234567 gives "(1555) 123-4567". Leading zeros are lost because the
                    // value is numeric.
                    var value = string.Format("{0:(###) ###-####}", number);
                    var storePhone = new Label()
                    {
                        Text = $"Store - {value}",
                        Style = (Style)Application.Current.Resources["BaseLabel"]
                    };
                    storePhone.SetValue(AutomationProperties.NameProperty, storePhone.Text);
                    storePhone.SetValue(AutomationProperties.HelpTextProperty, storePhone.Text);
                    storePhone.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                    layout.Children.Add(storePhone);
                }
                else
                {
                    Label storePhone = new Label()
                    {
                        Text = $"Store - Unavailable",
                        Style = (Style)Application.Current.Resources["BaseLabel"]
                    };
                    storePhone.SetValue(AutomationProperties.NameProperty, storePhone.Text);
                    storePhone.SetValue(AutomationProperties.HelpTextProperty, storePhone.Text);
                    storePhone.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                    layout.Children.Add(storePhone);
                }
            }

            if (!String.IsNullOrEmpty(Store.vcPharmacyPhone))
            {
                long number;
                if (Int64.TryParse(Store.vcPharmacyPhone, out number))
                {
                    var value = string.Format("{0:(###) ###-####}", number);
                    var storePhone = new Label()
                    {
                        Text = $"Pharmacy - {value}",
                        Style = (Style)Application.Current.Resources["BaseLabel"]
                    };
                    storePhone.SetValue(AutomationProperties.NameProperty, storePhone.Text);
                    storePhone.SetValue(AutomationProperties.HelpTextProperty, storePhone.Text);
                    storePhone.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                    layout.Children.Add(storePhone);
                }
                else
                {
                    Label storePhone = new Label()
                    {
                        Text = $"Pharmacy - Unavailable",
                        Style = (Style)Application.Current.Resources["BaseLabel"]
                    };
                    storePhone.SetValue(AutomationProperties.NameProperty, storePhone.Text);
                    storePhone.SetValue(AutomationProperties.HelpTextProperty, storePhone.Text);
                    storePhone.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                    layout.Children.Add(storePhone);
                }
            }

            phoneDetailsView.Children.Add(separatorView());
            phoneDetailsView.Children.Add(layout);
        }

        /// <summary>
        /// A null message means save at once. A message with messageType 1 and allowRefills 1 asks
        /// for confirmation and saves only on Continue. Any other message is shown as an alert and
        /// nothing is saved.
        /// </summary>
        private async void Favorite_Clicked(object sender, EventArgs e)
        {
            CompanyStoreMessageResult message = await RefillController.CheckForStoreMessages(Store.iStoreID);

            if (message == null)
            {
                await ShowActivityIndicator(async () =>
                {
                    Analytics.LogInfo("Modal_location_Saved", "User saved location");

                    // Set on the model before SaveAsFavorite because the controller receives the
                    // same model object.
                    Data.bGotAddress = true;
                    await StoreLocatorController.SaveAsFavorite(Data, this);
                });
            }
            else if (message.messageType == 1 && message.allowRefills == 1)
            {
                bool response = await ShowDialog(message.messageHeader, message.messageBody, "Continue", "Cancel");
                if (response == true)
                {
                    await ShowActivityIndicator(async () =>
                    {
                        Analytics.LogInfo("Modal_location_Saved", "User saved location");

                        Data.bGotAddress = true;
                        await StoreLocatorController.SaveAsFavorite(Data, this);
                    });
                }
            }
            else
            {
                await ShowAlertAsync(message.messageHeader, message.messageBody);
            }
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            NavController.GoHome();
        }

        /// <summary>
        /// Prefers the pharmacy number over the store number and appends the raw stored string to
        /// "tel:", not the formatted text shown on screen. If the launcher reports it cannot open
        /// the URI, the tap does nothing.
        /// </summary>
        private async void Call_Clicked(object sender, EventArgs e)
        {
            string uri = "tel:";

            if (!String.IsNullOrEmpty(Store.vcPharmacyPhone))
            {
                uri += Store.vcPharmacyPhone;
                Uri telephonePharmacyNumber = new Uri(uri);
                bool canOpen = await Launcher.CanOpenAsync(telephonePharmacyNumber);

                if (canOpen)
                {
                    await Launcher.OpenAsync(telephonePharmacyNumber);
                }

            }
            else if (!String.IsNullOrEmpty(Store.vcStorePhone))
            {
                uri += Store.vcStorePhone;
                Uri telephoneStoreNumber = new Uri(uri);
                bool canOpen = await Launcher.CanOpenAsync(telephoneStoreNumber);

                if (canOpen)
                {
                    await Launcher.OpenAsync(telephoneStoreNumber);
                }
            }
        }

        private async void Directions_Clicked(object sender, EventArgs e)
        {
            // One comma-separated address line is URL-encoded so spaces and commas survive as a
            // query value.
            string address = $"{Store.nvcAddress1}, {Store.nvcCity}, {Store.nvcState} {Store.vcZip}";

            // Only iOS and Android have a case, so on any other platform the button does nothing.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    // Passes the address as Apple Maps' q search query, not as coordinates.
                    var uriiOS = new Uri($"http://maps.apple.com/?q={System.Net.WebUtility.UrlEncode(address)}");
                    bool canOpenIniOS = await Launcher.CanOpenAsync(uriiOS);
                    if (canOpenIniOS)
                        await Launcher.OpenAsync(uriiOS);

                    break;
                case Device.Android:
                    // The geo URI uses 0,0 as a placeholder position with a q search query, so the
                    // maps app looks up the address text.
                    var uriAndroid = new Uri($"geo:0,0?q={System.Net.WebUtility.UrlEncode(address)}");
                    bool canOpenInAndroid = await Launcher.CanOpenAsync(uriAndroid);
                    if (canOpenInAndroid)
                        await Launcher.OpenAsync(uriAndroid);
                    break;
            }

        }

        /// <summary>
        /// Clears the details flag before the controller sees the model, then runs BackBtnClicked
        /// with this page's id under the activity indicator and returns true once that awaited call
        /// finishes.
        /// </summary>
        protected override async System.Threading.Tasks.Task<bool> OnBackActionAsync()
        {
            Data.bSelectedForDetails = false;

            await ShowActivityIndicator(async () =>
            {
                await StoreLocatorController.BackBtnClicked(PageID, Data);
            });
            return true;
        }
    }
}
