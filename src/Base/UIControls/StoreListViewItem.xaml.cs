/*
 * Builds one row of a store list: a summary grid with the distance, name, address and up to three
 * filter icons, followed by a chevron. Tapping the summary shows or hides a two-button bar below
 * it ("View Details" and "Choose Store"). What those buttons do is left to the tap recognizers the
 * caller passes in. The constructor must set the gestures, Store and Filters before building the
 * content, because StoreItem and GetStoreListItem read all of them.
 */
using System;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;
using TorvaNia.RxWebApi;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoreListViewItem : ContentView
    {
        /// <summary>
        /// Added unchanged to the "View Details" frame, so its Tapped handler, owned by the caller,
        /// decides what a tap does; ChooseStoreGesture works the same way for the "Choose Store"
        /// frame.
        /// </summary>
        TapGestureRecognizer ShowDetailsGesture;
        TapGestureRecognizer ChooseStoreGesture;

        public CompanyStore Store;
        /// <summary>
        /// Filter definitions loaded once per row; GetStoreListItem checks only the first three
        /// against the store's vcFilters.
        /// </summary>
        Models.StoreLocatorFilter[] Filters;

        public StoreListViewItem(CompanyStore store, TapGestureRecognizer showDetailsGesture, TapGestureRecognizer chooseStoreGesture)
        {
            ShowDetailsGesture = showDetailsGesture;
            ChooseStoreGesture = chooseStoreGesture;

            // Store must be set before the content is built, since GetStoreListItem reads its
            // fields.
            Store = store;
            InitializeComponent();

            Filters = StoreLocatorController.GetFilters();

            // The built layout replaces whatever content InitializeComponent set up.
            Content = StoreItem();
        }

        /// <summary>
        /// Stacks the summary row (grid plus chevron) above the button grid, which starts hidden;
        /// returns the outer container used as this view's Content.
        /// </summary>
        public StackLayout StoreItem()
        {
            double halfScreenWidth = Math.Round(Screen.Width / 2);

            StackLayout storeItemContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["FormBackgroundColor"],
            };

            // Two equal star columns give each button half the width; the fixed 8-unit second row
            // only adds space under the buttons.
            Grid buttonContainer = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star)},
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(8, GridUnitType.Absolute)},
                },
                VerticalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Application.Current.Resources["StoreListHeaderStyle"],
            };

            StackLayout detailsContainer = new StackLayout
            {
                HeightRequest = 50,
            };

            Label showDetailsLabel = new Label
            {
                Text = "View Details",
                HeightRequest = 20,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)Application.Current.Resources["StoreListDetailsLabel"],
            };

            Frame showDetailsButton = new Frame
            {
                BackgroundColor = (Color)Application.Current.Resources["FormBackgroundColor"],
                BorderColor = (Color)Application.Current.Resources["MainColor1"], 
                HeightRequest = 20,
                CornerRadius = 30,
                HasShadow = false,
                Content = showDetailsLabel,
            };
            // The caller's recognizer instance is attached here, so one handler may be shared by
            // many rows.
            showDetailsButton.GestureRecognizers.Add(ShowDetailsGesture);

            detailsContainer.Children.Add(showDetailsButton);
            // The details button goes in column 0 and the choose button in column 1, both in the
            // star-height row.
            buttonContainer.Children.Add(detailsContainer, 0, 0);


            StackLayout chooseStoreContainer = new StackLayout
            {
                HeightRequest = 50,
            };

            Label chooseStoreLabel = new Label
            {
                Text = "Choose Store",
                HeightRequest = 20,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)Application.Current.Resources["StoreListChooseLabel"],
            };

            Frame chooseStoreButton = new Frame
            {
                BackgroundColor = (Color)Application.Current.Resources["MainColor1"],
                BorderColor = (Color)Application.Current.Resources["FormBackgroundColor"],
                HeightRequest = 20,
                CornerRadius = 30,
                HasShadow = false,
                Content = chooseStoreLabel,
            };
            chooseStoreButton.GestureRecognizers.Add(ChooseStoreGesture);

            chooseStoreContainer.Children.Add(chooseStoreButton);
            buttonContainer.Children.Add(chooseStoreContainer, 1, 0);

            Grid storeListItem = GetStoreListItem();

            StackLayout storeItem = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["FormBackgroundColor"],
            };

            // The glyph comes from the icon font set by the style; its rotation shows whether the
            // button bar is open.
            Label chevronIcon = new Label
            {
                Style = (Style)Application.Current.Resources["CurrentLocationIconStyle"],
                Text = "b",
                FontSize = 25,
                HorizontalTextAlignment = TextAlignment.End,
            };

            TapGestureRecognizer chevronTapped = new TapGestureRecognizer();
            // Uses buttonContainer.IsVisible as the only state: a hidden bar is shown and the
            // chevron turns to 180 degrees on X over 300 ms, and a visible bar is hidden and the
            // chevron turns back to 0.
            chevronTapped.Tapped += (s, e) =>
            {
                if (buttonContainer.IsVisible)
                {
                    buttonContainer.IsVisible = false;
                    chevronIcon.RotateXTo(0, 300);
                }
                else
                {
                    buttonContainer.IsVisible = true;
                    chevronIcon.RotateXTo(180, 300);
                }
            };

            storeItem.Children.Add(storeListItem);
            storeItem.Children.Add(chevronIcon);

            // The recognizer sits on the whole horizontal stack, so a tap on the text or on the
            // chevron toggles the bar.
            storeItem.GestureRecognizers.Add(chevronTapped);

            storeItemContainer.Children.Add(storeItem);
            // Rows start collapsed; this must match the chevron's starting rotation of 0 so the
            // first tap opens the bar and turns the chevron to 180.
            buttonContainer.IsVisible = false;
            storeItemContainer.Children.Add(buttonContainer);

            return storeItemContainer;
        }

        /// <summary>
        /// Five columns: 60 units for distance, a star column for the text, and three 25-unit
        /// columns for filter icons; the 5-unit top and bottom rows pad the content row; the width
        /// is 90% of the screen.
        /// </summary>
        public Grid GetStoreListItem()
        {
            Grid storeListItem = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute)},
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(25, GridUnitType.Absolute)},
                    new ColumnDefinition { Width = new GridLength(25, GridUnitType.Absolute)},
                    new ColumnDefinition { Width = new GridLength(25, GridUnitType.Absolute)},
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute)},
                },
                VerticalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Application.Current.Resources["StoreListHeaderStyle"],
                WidthRequest = Screen.Width * .9,
            };

            //Distance from center of search
            var distance = Store.fDistance > 0 ? Store.fDistance.ToString() : "0.0";

            // A distance of zero or less shows "0.0"; otherwise fDistance's default ToString is
            // used, so a value of 2.5 shows "2.5".
            Label distanceLabel = new Label

            {
                Text = distance,
                Style = (Style)Application.Current.Resources["StoreListItemMilesLabelStyle"],
                Margin = new Thickness(5, 0, 0, 0),
            };
            storeListItem.Children.Add(distanceLabel, 0, 1);

            StackLayout storeTextContainer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 1,
            };

            var storeName = Store.nvcStoreName;
            var storeAddress = Store.nvcAddress1;
            // For example "Springfield", "IL" and "62701" give "Springfield, IL 62701".
            var storeCityStateZip = $"{Store.nvcCity}, {Store.nvcState} {Store.vcZip}";

            // Spoken text for screen readers, such as "Main St Store. is 2.5 miles away at 12 Oak
            // Ave, in Springfield, IL 62701. ".
            string reader = $"{storeName}. is {distance} miles away at {storeAddress}, in {storeCityStateZip}. ";

            storeTextContainer.Children.Add(new Label { Text = storeName, Style = (Style)Application.Current.Resources["StoreListItemLabelStyle"] });
            storeTextContainer.Children.Add(new Label { Text = storeAddress, Style = (Style)Application.Current.Resources["StoreListItemLabelStyle"] });
            storeTextContainer.Children.Add(new Label { Text = storeCityStateZip, Style = (Style)Application.Current.Resources["StoreListItemLabelStyle"] });

            storeListItem.Children.Add(storeTextContainer, 1, 1);

            // A store with null vcFilters shows no icons.
            if (Store.vcFilters != null)
            {
                // Index i picks both the filter and its column, so an icon keeps its filter's slot
                // even when earlier filters don't match; with three or more filters, a match on
                // only filter 1 lands in column 3.
                for (int i = 0; i < Filters.Length && i < 3; i++)
                {
                    // The filter name is lowercased before the Contains check on the store's
                    // vcFilters; a filter with HideDisplay set adds no icon but still holds its
                    // column.
                    if (Store.vcFilters.Contains(Filters[i].Name.ToLower()) && !Filters[i].HideDisplay)
                    {
                        Label filterIcon = new Label
                        {
                            Style = (Style)Application.Current.Resources["StoreFilterFontIconStyle"],
                            Text = Filters[i].FontImageSource,
                            Margin = new Thickness(0, 10, 0, 0),
                        };

                        // With three or more filters, icons use columns 2 to 4; with fewer they
                        // start at column 3, so two filters land in columns 3 and 4.
                        int columnPosition = Filters.Length >= 3 ? 2 : 3; 
                        storeListItem.Children.Add(filterIcon, i + columnPosition, 1);
                    }
                }
            }

            //accessibility
            storeListItem.SetValue(AutomationProperties.NameProperty, reader);
            // The help text comes from the localized "Accessibility_Double_Tap" string; with
            // IsInAccessibleTree set, screen readers treat the grid as one element named by the
            // reader text.
            storeListItem.SetValue(AutomationProperties.HelpTextProperty, AppText.Get("Accessibility_Double_Tap"));
            storeListItem.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);


            return storeListItem;
        }
    }
}
