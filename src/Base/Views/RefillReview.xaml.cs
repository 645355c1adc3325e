/*
 * Builds the refill review page in code: store, contact, prescription-number and pickup-time
 * sections, plus submit and cancel buttons. Each section binds to paths on the page's binding
 * context, and taps are routed to the page's handlers. Resources are assigned first so that
 * converter lookups find them locally.
 */
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.UIControls;
using TorvaNia.Base.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Connectivity = Xamarin.Essentials.Connectivity;
using TorvaNia.Base.i18n;
using FormattedString = Xamarin.Forms.FormattedString;
using Span = Xamarin.Forms.Span;

namespace TorvaNia.Base.Views
{
	public partial class RefillReview : BasePage
    {
		public RefillReview ()
		{
            // Calls the private builder below, which must run before InfoView, RxNumberList or
            // ButtonsView are used.
            InitializeComponent();
        }

        private StackLayout InfoView;

        private ListView RxNumberList;

        private StackLayout ButtonsView;

        /// <summary>
        /// Builds the review layout.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "storeConverter", new RefillReviewConverter.StoreToStringConverter() },
                { "contactConverter", new RefillReviewConverter.ContactToStringConverter() }
            };

            var formBackgroundColor = FindStaticResource<Color>("FormBackgroundColor");

            var headerLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                Children =
                {
                    new Label
                    {
                        Text = "Confirm your information",
                        Style = FindStaticResource<Style>("BaseLabel")
                    }
                }
            };

            // Store section
            var storeGrid = CreateReviewGrid(formBackgroundColor, StoreReview_Clicked);
            storeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var storeLabel = new Label { Style = FindStaticResource<Style>("BaseLabel") };
            storeLabel.SetBinding(Label.TextProperty,
                new Binding("Data.SelectedStore", converter: FindStaticResource<IValueConverter>("storeConverter")));

            var storeContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = formBackgroundColor,
                Children =
                {
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        BackgroundColor = formBackgroundColor,
                        Children =
                        {
                            new Label
                            {
                                Text = Localize("RefillReview_StoreLabel"),
                                Style = FindStaticResource<Style>("HeaderStyle")
                            }
                        }
                    },
                    new StackLayout
                    {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Children = { storeLabel }
                    }
                }
            };

            storeGrid.Children.Add(storeContent, 0, 0);
            storeGrid.Children.Add(CreateEditButtonView(), 1, 0);

            // Contact section
            var contactGrid = CreateReviewGrid(formBackgroundColor, ContactInfoReview_Clicked);
            contactGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var contactHeaderLabel = new Label { Style = FindStaticResource<Style>("HeaderStyle") };
            contactHeaderLabel.SetBinding(Label.TextProperty, "ContactLabel");

            var contactLabel = new Label { Style = FindStaticResource<Style>("BaseLabel") };
            contactLabel.SetBinding(Label.TextProperty,
                new Binding("Data.Contact", converter: FindStaticResource<IValueConverter>("contactConverter")));

            var contactContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = formBackgroundColor,
                Children =
                {
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        BackgroundColor = formBackgroundColor,
                        Children = { contactHeaderLabel }
                    },
                    new StackLayout
                    {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Spacing = 0,
                        Children = { contactLabel }
                    }
                }
            };

            var contactEditButton = CreateEditButtonView();
            contactEditButton.Margin = new Thickness(0, 0, 0, 20);

            contactGrid.Children.Add(contactContent, 0, 0);
            contactGrid.Children.Add(contactEditButton, 1, 0);

            // Rx section
            var rxSection = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = formBackgroundColor,
                Spacing = 0
            };
            rxSection.SetBinding(IsVisibleProperty, "Data.RxNumbers");

            rxSection.Children.Add(new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = formBackgroundColor,
                Children =
                {
                    new Label
                    {
                        Text = Localize("RefillReview_RxLabel"),
                        Style = FindStaticResource<Style>("HeaderStyle")
                    }
                }
            });

            var rxGrid = new Grid
            {
                BackgroundColor = formBackgroundColor,
                ColumnSpacing = 10,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(50) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(15) },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            var rxTap = new TapGestureRecognizer();
            rxTap.Tapped += RxReview_Clicked;
            rxGrid.GestureRecognizers.Add(rxTap);

            var autofillLabelLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = formBackgroundColor,
                Padding = new Thickness(0, 0),
                Children =
                {
                    new Label
                    {
                        Text = Localize("Label_Autofill"),
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.End,
                        Style = FindStaticResource<Style>("RefillReviewAutofillLabelStyle")
                    }
                }
            };
            rxGrid.Children.Add(autofillLabelLayout, 0, 0);

            RxNumberList = new ListView
            {
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowHeight = 40,
            };
            SetRxNumberListTemplate();
            RxNumberList.SetBinding(ListView.ItemsSourceProperty, "Data.RxNumbers");
            rxGrid.Children.Add(RxNumberList, 0, 1);

            var rxEditButton = CreateEditButtonView();
            rxEditButton.Padding = new Thickness(0, 0, 10, 0);
            rxGrid.Children.Add(rxEditButton, 1, 0);

            rxSection.Children.Add(rxGrid);

            var autofillInfoTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            autofillInfoTap.Tapped += AutofillClicked;

            var autofillInfoSpan = new Span
            {
                Text = " ⓘ      ",
                Style = FindStaticResource<Style>("RefillReviewAutofillInfoLabelStyle")
            };
            autofillInfoSpan.GestureRecognizers.Add(autofillInfoTap);

            rxSection.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                Style = FindStaticResource<Style>("RequiredLabel"),
                Padding = new Thickness(10, 0, 0, 20),
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = Localize("Label_RequestAutofill") },
                        autofillInfoSpan
                    }
                }
            });

            // Pickup section
            var pickupGrid = CreateReviewGrid(formBackgroundColor, PickupReview_Clicked);
            pickupGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            pickupGrid.SetBinding(IsVisibleProperty, "DisplayRefillPickupTime");

            var pickupTimeLabel = new Label { Style = FindStaticResource<Style>("BaseLabel") };
            pickupTimeLabel.SetBinding(Label.TextProperty,
                new Binding("Data.PickupTime", stringFormat: "{0:ddd MMM d, h:mm tt}"));

            var pickupContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = formBackgroundColor,
                Children =
                {
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill,
                        BackgroundColor = formBackgroundColor,
                        Children =
                        {
                            new Label
                            {
                                Text = Localize("RefillReview_PickupLabel"),
                                Style = FindStaticResource<Style>("HeaderStyle")
                            }
                        }
                    },
                    new StackLayout
                    {
                        VerticalOptions = LayoutOptions.Fill,
                        HorizontalOptions = LayoutOptions.Fill,
                        Children = { pickupTimeLabel }
                    }
                }
            };

            pickupGrid.Children.Add(pickupContent, 0, 0);
            pickupGrid.Children.Add(CreateEditButtonView(), 1, 0);

            var formSections = new StackLayout
            {
                Spacing = 1,
                BackgroundColor = FindStaticResource<Color>("FormSeparatorColor"),
                Children = { storeGrid, contactGrid, rxSection, pickupGrid }
            };

            InfoView = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                Children =
                {
                    new Frame
                    {
                        HasShadow = true,
                        Padding = new Thickness(10),
                        CornerRadius = 0f,
                        BackgroundColor = formBackgroundColor,
                        Content = formSections
                    }
                }
            };

            // Buttons
            var submitButton = new Button
            {
                Style = FindStaticResource<Style>("ColorButton"),
                Text = Localize("Btn_Submit")
            };
            submitButton.Clicked += Continue_Clicked;
            AutomationProperties.SetName(submitButton, Localize("Btn_Submit"));
            AutomationProperties.SetIsInAccessibleTree(submitButton, true);

            var cancelButton = new Button
            {
                Style = FindStaticResource<Style>("WhiteButton"),
                Text = Localize("Btn_Cancel")
            };
            cancelButton.Clicked += Cancel_Clicked;
            AutomationProperties.SetName(cancelButton, Localize("Btn_Cancel"));
            AutomationProperties.SetIsInAccessibleTree(cancelButton, true);

            ButtonsView = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.Fill,
                Spacing = 10,
                Children = { submitButton, cancelButton }
            };

            MainContent = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Style = FindStaticResource<Style>("FormView"),
                Spacing = 20,
                Children = { headerLayout, InfoView, ButtonsView }
            };
        }

        private Grid CreateReviewGrid(Color backgroundColor, EventHandler tapped)
        {
            var grid = new Grid
            {
                BackgroundColor = backgroundColor,
                ColumnSpacing = 10,
                Padding = new Thickness(10),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(50) }
                }
            };

            // A tap anywhere in the grid, including on its edit view, raises the given handler.
            var tap = new TapGestureRecognizer();
            tap.Tapped += tapped;
            grid.GestureRecognizers.Add(tap);

            return grid;
        }

        private static ContentView CreateEditButtonView()
        {
            var view = new ContentView();
            // The edit view's content comes from the binding context's EditButtonLayout property.
            view.SetBinding(ContentView.ContentProperty, "EditButtonLayout");
            return view;
        }

        private T FindStaticResource<T>(string key)
        {
            // Page resources are checked first. Otherwise the application indexer is used, which
            // throws for a missing key, and a wrong type fails at the cast.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;

            return (T)Application.Current.Resources[key];
        }

        private static string Localize(string key)
        {
            // Resolves the key through the AppText markup extension, called directly with no
            // service provider.
            return (string)new AppText { Text = key }.ProvideValue(null);
        }
	}
}
