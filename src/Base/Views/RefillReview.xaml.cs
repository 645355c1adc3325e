using TorvaNia.Base.Helper;
using TorvaNia.Base.Models;
using TorvaNia.Base.Models.RxContent;
using TorvaNia.Base.Services;
using TorvaNia.Base.ServiceResponse.RefillResponse;
using TorvaNia.Base.UIControls;
using TorvaNia.Base.ViewModels;
using Autofill = TorvaNia.Base.Models.Autofill;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Connectivity = Xamarin.Essentials.Connectivity;
using TorvaNia.Base.Extensions;
using TorvaNia.Base.i18n;
using FormattedString = Xamarin.Forms.FormattedString;
using Span = Xamarin.Forms.Span;

namespace TorvaNia.Base.Views
{
	public partial class RefillReview : BasePage
    {
		public RefillReview ()
		{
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
                ItemTemplate = new DataTemplate(() => ViewModel.Data.RxLayout())
            };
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
            // Content goes in the star column and the edit button in the fixed 50-unit column.
            // Tapping anywhere in the grid fires the section's handler.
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

            var tap = new TapGestureRecognizer();
            tap.Tapped += tapped;
            grid.GestureRecognizers.Add(tap);

            return grid;
        }

        private static ContentView CreateEditButtonView()
        {
            var view = new ContentView();
            // The button content comes from EditButtonLayout on the binding context, so all
            // sections share one layout definition.
            view.SetBinding(ContentView.ContentProperty, "EditButtonLayout");
            return view;
        }

        private T FindStaticResource<T>(string key)
        {
            // Page resources are checked before application resources. A key missing from both
            // fails in the application dictionary's indexer.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;

            return (T)Application.Current.Resources[key];
        }

        private static string Localize(string key)
        {
            // This goes through the AppText markup extension with no service provider, to get the
            // same localized text the markup would produce.
            return (string)((IMarkupExtension)new AppText { Text = key }).ProvideValue(null);
        }

        public List<AutofillScript> AutofillScripts = new List<AutofillScript>();

        private int _initialRxCount = 0;

        private bool _hasMultipleRx = false;

        Autofill Autofill { get; set; }
        private bool _useRxAddress = false;

        private bool _showFooter = true;
		/// <summary>
		/// Hides the main content to show a custom empty screen.
		/// </summary>
		/// <param name="title">Title.</param>
		public RefillReview SetCustomEmptyScreen(string imageSource, string title)
		{
            _showFooter = false;

			MainContent.IsVisible = false;

			return this;
		}

	    /// <summary>
	    /// Sets the autofill.
	    /// </summary>
	    /// <returns>The autofill.</returns>
	    /// <param name="request">Request.</param>
	    private RefillReview SetAutofill(Autofill request, bool useRxAddress)
		{
			Autofill = request;

		    _useRxAddress = useRxAddress;
            InfoView.IsVisible = _useRxAddress;

			return this;
		}

		public static RefillReview Create(Stores store, Contacts contact, IEnumerator<RxNumbers> rxNumbers, bool hasAutofill,
			bool useRxAddress, Autofill autofillRequest, Templates template)
		{
            RefillReview page = new RefillReview();

            // Autofill is only stored when it is both flagged and present. InfoView visibility is
            // still set from useRxAddress either way.
            if (hasAutofill && autofillRequest != null)
			{
				page.SetAutofill(autofillRequest, useRxAddress);
			}

			page.InfoView.IsVisible = useRxAddress;
			page.InitButtons();

			page.GetRxNumbers(hasAutofill, autofillRequest, rxNumbers);
			page.SetAutofillVisibility(hasAutofill);
			page.SetTemplate(template);

			return page;
        }

		public static RefillReview CreateCustomEmptyScreen(string imageSource, string title)
		{
			RefillReview page = new RefillReview();

			page.SetCustomEmptyScreen(imageSource, title);
			page.InitButtons();
            page.SetTemplate(new Templates());

			return page;
		}

        private void SetTemplate(Templates template)
        {
            // The Fast template hides the contact section. Every other template shows it.
            if (template == Templates.Fast)
            {
                ContactInfoReview.IsVisible = false;
            }
            else
            {
                ContactInfoReview.IsVisible = true;
            }
        }

		private void GetRxNumbers(bool hasAutofill, Autofill autofillRequest, IEnumerator<RxNumbers> rxNumbers)
		{
		    RxIndex = 0;
            // The shared lists are cleared first, so a reused view model does not carry rx numbers
            // over from an earlier request.
            ViewModel.Data.ListOfRxNumbers.Clear();

            if (hasAutofill && autofillRequest != null)
            {
                ViewModel.Data.ListOfRxAutofill.Clear();
            }

			this.LoadingOverlay().PaintWork(() =>
						{
                            // The enumerator is consumed once, inside the loading overlay. Passing
                            // an already consumed enumerator leaves the list empty.
                            while (rxNumbers.MoveNext())
                            {
                                ViewModel.Data.ListOfRxNumbers.Add(rxNumbers.Current.RxNumber);

                                if (hasAutofill && autofillRequest != null)
                                {
                                    // Only prescriptions with a definite filled or unfilled result
                                    // are kept. AddOrReplaceKeyValue is used so that a repeated
                                    // prescription leaves one entry.
                                    foreach (var prescription in autofillRequest?.Data?.Prescriptions.Where(
                                        x => x.PrescriptionNumber == rxNumbers.Current.RxNumber
                                             && (x.FilledSuccessfully == true
                                                 || x.FilledUnsuccessfully == true)))
                                    {
                                        ViewModel.Data.ListOfRxAutofill.AddOrReplaceKeyValue(prescription,
                                            autofillRequest.Data?.SubmissionId);
                                    }
                                }
                            }
						})
					  	.ShowWhile();
		}

		private void SetAutofillVisibility(bool hasAutofill)
		{

			// When autofill is present, the submit and cancel buttons are hidden. Nothing here
			// makes them visible again.
			if (hasAutofill)
			{
				ButtonsView.IsVisible = false;
			}
		}
		protected override void OnAppearing()
        {
            try
            {
				GetLayout();

				if (_showFooter)
				{
					ShowFooter();
				}


			}
            catch (Exception ex)
            {
                this.GenericAlert(ex.Message);
            }
		}

		private void ShowFooter()
		{
		}

		/// <summary>
		/// Gets the layout.
		/// </summary>
		/// <returns>The layout.</returns>
		private void GetLayout()
		{
            ShowLayoutForStore();
            ShowLayoutForRx();
            ShowLayoutForContact();
		}

		/// <summary>
		/// Shows the store review layout.
		/// </summary>
		private void ShowLayoutForStore()
		{
			if (ViewModel.Data.SelectedStore != null)
			{
				FormView.Children.Add(ViewModel.Data.StoreLayout, 0, 0);
			}
		}

		/// <summary>
		/// Shows the rx review layout.
		/// </summary>
		private void ShowLayoutForRx()
		{
            // The rebuild only runs when the rx count differs from _initialRxCount. That field
            // starts at 0, so any non-empty list triggers it.
            if (_initialRxCount != ViewModel.Data.ListOfRxNumbers.Count)
            {
                int launched = 0;

                // Both timers are 5000 ms, so the rx rows are swapped in about 10 seconds after
                // the page appears: the first timer's only job is to start the second one and stop
                // itself.
                timerForRefillReviewRx = new System.Timers.Timer(5000);

                System.Timers.Timer timerForRefillReviewRx2 = new System.Timers.Timer(5000);

                timerForRefillReviewRx.Elapsed += (s, e) =>
                {
                    timerForRefillReviewRx2.Enabled = true;
                    timerForRefillReviewRx2.Start();
                    timerForRefillReviewRx.Enabled = false;
                };

                timerForRefillReviewRx2.Elapsed += (s, e) =>
                {
                   
                    // With more than three rx numbers, the preview list is hidden and no per-rx
                    // layouts are added. Both timers are then stopped.
                    if (ViewModel.Data.ListOfRxNumbers.Count > 3)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            RxNumberList.IsVisible = false;
                            RxNumberList.Unbind();
                        });

                        timerForRefillReviewRx.Enabled = false;
                        timerForRefillReviewRx2.Enabled = false;
                    }
                    else
                    {
                        // The launched flag makes the layouts get added on only one pass of the
                        // second timer, even if it fires again.
                        if (launched == 0)
                        {
                            // RxIndex is only advanced inside the main-thread callbacks, so this
                            // loop keeps queuing callbacks until one of them has run. The same
                            // bounds check inside each callback keeps extra queued calls from
                            // adding rows past the end of the list.
                            while (RxIndex >= 0 && RxIndex < ViewModel.Data.ListOfRxNumbers.Count)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    if (RxIndex >= 0 &&
                                        RxIndex < ViewModel.Data.ListOfRxNumbers.Count)
                                    {
                                        // Each rx layout takes a block of four rows, starting
                                        // after the first two. For example, RxIndex 0 goes to row
                                        // 3 and RxIndex 1 goes to row 7.
                                        FormView.Children.Add(ViewModel.Data.RxLayout(),
                                            0, 2 + ((RxIndex * 4) + 1));
                                        RxIndex++;
                                    }
                                });
                            }

                            // Once every rx has its own layout, the two-item preview list is
                            // hidden and unbound so the numbers are not shown twice.
                            if (RxIndex >= ViewModel.Data.ListOfRxNumbers.Count)
                            {
                                _hasMultipleRx = false;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    RxNumberList.IsVisible = false;
                                    RxNumberList.Unbind();
                                });
                            }


                            launched = 1;
                        }

                        timerForRefillReviewRx.Enabled = false;
                        timerForRefillReviewRx2.Enabled = false;
                    }

                    
                };

                RxNumberList.IsVisible = true;
                // Until the timers run, only the first two rx numbers are shown, through the list.
                RxNumberList.Bind(() => ViewModel.Data.ListOfRxNumbers.Take(2));
                
                _hasMultipleRx = true;
                RxNumberList.ItemTemplate = new DataTemplate(() =>
                {

                    return ViewModel.Data.RxLayout();
                });

                // With a single rx number the timers are never started, so the preview list stays
                // the only view of it.
                if (ViewModel.Data.ListOfRxNumbers.Count > 1)
                {
                    timerForRefillReviewRx.Enabled = true;
                    timerForRefillReviewRx.Start();
                }
            }
        }

		/// <summary>
		/// Shows the contact info review layout.
		/// </summary>
		private void ShowLayoutForContact()
		{
			if (ViewModel.Data.Contact != null)
			{
                int launched = 0;
                
                // Contacts follow the same two-timer, 10-second sequence as the rx list, but only
                // when there are more than three. That same condition makes the second timer hide
                // the list instead of adding rows.
                if (ViewModel.Data.Contact.ContactList.Count > 3)
				{
                    // This reuses the rx timer field, so after this runs the field refers to the
                    // contact timer.
                    timerForRefillReviewRx = new System.Timers.Timer(5000);

                    System.Timers.Timer timerForRefillReviewRx2 = new System.Timers.Timer(5000);

                    timerForRefillReviewRx.Elapsed += (s, e) =>
                    {
                        timerForRefillReviewRx2.Enabled = true;
                        timerForRefillReviewRx2.Start();
                        timerForRefillReviewRx.Enabled = false;
                    };

                    timerForRefillReviewRx2.Elapsed += (s, e) =>
                    {
                        if (ViewModel.Data.Contact.ContactList.Count > 3)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ContactReview.IsVisible = false;
                                ContactReview.Unbind();
                            });
                        }
                        else
                        {
                            if (launched == 0)
                            {
                                while (ContactIndex >= 0 &&
                                       ContactIndex < ViewModel.Data.Contact.ContactList.Count)
                                {
                                    Device.BeginInvokeOnMainThread(() => {

                                        if (ContactIndex >= 0 && ContactIndex < ViewModel.Data.Contact.ContactList.Count)
                                        {
                                            // Contact rows are placed one per row after row 4. For
                                            // example, ContactIndex 0 goes to row 5 and
                                            // ContactIndex 1 goes to row 6.
                                            FormView.Children.Add(ViewModel.Data.ConactReivewLayout(), 0, 4 + (ContactIndex + 1));
                                            ContactIndex++;
                                        }
                                    });
                                }

                                if (ContactIndex >=
                                    ViewModel.Data.Contact.ContactList.Count)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ContactReview.IsVisible = false;
                                        ContactReview.Unbind();
                                    });
                                }

                                launched = 1;
                            }

                            timerForRefillReviewRx.Enabled = false;
                            timerForRefillReviewRx2.Enabled = false;
                        }
                        
                    };

                    ContactReview.IsVisible = true;
                    ContactReview.Bind(() => ViewModel.Data.Contact.ContactList.Take(2));

                    ContactReview.ItemTemplate = new DataTemplate(() =>
					{

						return ViewModel.Data.ConactReivewLayout();
					});

					if(ViewModel.Data.Contact.ContactList.Count > 1)
					{
                        timerForRefillReviewRx.Enabled = true;
                        timerForRefillReviewRx.Start();
					}
				}
			}
		}

		/// <summary>
		/// Selects the store.
		/// </summary>
		public async void StoreReview_Clicked(object sender, EventArgs e)
		{
            // The page identifier and button fields tell the previous page which step to reopen
            // after the pop. The same pattern is used by the other edit handlers.
            _pageIdentifier = new PageModel(this.Title, dict[RepositoryTable.RefillSearchResult]);
		    BtnTitle = this.Title;
	        BtnIdentifier = dict[RepositoryTable.RefillSearchResult];

			await Navigation.PopAsync();
		}

		/// <summary>
		/// Selects the rx.
		/// </summary>
		public async void RxReview_Clicked(object sender, EventArgs e)
		{
			bool popPage = true;

			int rxIndex = 0;

			// The rx index comes from the item template's binding source. A popup only opens for a
			// successful autofill at that index; any other tap pops back to the previous page.
			foreach (var rxAutofill in ViewModel.Data.ListOfRxAutofill)
			{
				if (rxIndex == (int)((Binding)RxNumberList.ItemTemplate.CreateContent().GetValue(View.BindingContextProperty)).Source)
				{
					if (rxAutofill.Prescription.FilledSuccessfully == true)
					{
						popPage = false;
						PopModal<AutofillStatusPopUp>().SetScreenLog(_screenLog)
                                      .SetStatus(rxAutofill.Prescription.FilledSuccessfully ?? false, rxAutofill.SubmissionId)
													  .SetDrug(rxAutofill.Prescription.DrugName ?? string.Empty)
													  .SetRx(rxAutofill.Prescription.PrescriptionNumber)
										              .SetSlides(rxAutofill.Prescription.PhotoUrl).Show();
					}

					break;
				}

				rxIndex = rxIndex + 1;
			}

			if (popPage)
			{
				await Navigation.PopAsync();
			}
			else
			{
                _pageIdentifier = new PageModel(this.Title, dict[RepositoryTable.RefillSearchResult]);
                BtnTitle = this.Title;
                BtnIdentifier = dict[RepositoryTable.RefillSearchResult];
			}
		}

		/// <summary>
		/// Selects the contact.
		/// </summary>
		public async void ContactInfoReview_Clicked(object sender, EventArgs e)
		{
            _pageIdentifier = new PageModel(this.Title, dict[RepositoryTable.ContactInfo]);
	        BtnTitle = this.Title;
	        BtnIdentifier = dict[RepositoryTable.ContactInfo];

			await Navigation.PopAsync();
		}

		/// <summary>
		/// Pickups the review clicked.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		public async void PickupReview_Clicked(object sender, EventArgs e)
		{
            _pageIdentifier = new PageModel(this.Title, dict[RepositoryTable.RefillConfigurePickup]);
		    BtnTitle = this.Title;
		    BtnIdentifier = dict[RepositoryTable.RefillConfigurePickup];

			await Navigation.PopAsync();
		}

		/// <summary>
		/// Continue_s the clicked.
		/// </summary>
		public async void Continue_Clicked(object sender, EventArgs e)
		{
			// hasSubmitted blocks a second tap from sending the batch again. It is reset to false
			// on any failure, so the user can retry.
			if (!hasSubmitted)
			{
				hasSubmitted = true;

				var autofillUpdateStatus = AutofillPopUpStatusEnum.None;

				var rxPickupRequests = new List<RefillSubmitRequest>();

				DateTime? autofillDateTime = null;

				// Autofill results are only looked up for the first rx number in the list. Fail is
				// checked after Success, so when both match, the status ends up as Fail with the
				// failed fill's time.
				if (Autofill?.Data?.Prescriptions != null)
				{
					if (Autofill?.Data?.Prescriptions.Any(x => x.FilledSuccessfully == true
															   && x.PrescriptionNumber == ViewModel.Data.ListOfRxNumbers.First()) == true)
					{
						autofillUpdateStatus = AutofillPopUpStatusEnum.Success;

						var successfulFill = Autofill.Data.Prescriptions.First(x => x.FilledSuccessfully == true
																					&& x.PrescriptionNumber == ViewModel.Data.ListOfRxNumbers.First());

						autofillDateTime = successfulFill.DateTime;
					}

					if (Autofill?.Data?.Prescriptions.Any(x => x.FilledSuccessfully == false && x.PrescriptionNumber == ViewModel.Data.ListOfRxNumbers.First()) == true)
					{
						autofillUpdateStatus = AutofillPopUpStatusEnum.Fail;

						var failedFill = Autofill.Data.Prescriptions.First(x => x.FilledSuccessfully == false
																				&& x.PrescriptionNumber == ViewModel.Data.ListOfRxNumbers.First());

						AutofillPopUpStatusViewModel.Data.SetDrug(failedFill.DrugName).SetInstruction(failedFill.CallPharmacyText);

						autofillDateTime = failedFill.DateTime;
					}
				}

				TokenModel token = ViewModel.CurrentToken;
				int currentRxIndex = 0;

				string pickupDate = null;

				// A pickup date is only sent for the "RX" and "RatRx" store categories. It is
				// formatted as in "2024-03-05 14:30"; for every other store it stays null.
				if (ViewModel.Data.Store.PharmacyCategory != null)
				{
					if (ViewModel.Data.Store.PharmacyCategory == "RX" || ViewModel.Data.Store.PharmacyCategory == "RatRx")
					{
						pickupDate = ViewModel.PickupTime.DateTime.ToString("yyyy-MM-dd HH:mm");
					}
				}


				foreach (var rxNumber in ViewModel.Data.ListOfRxNumbers)
				{
					// Pickup is empty unless the pickup is overridden, and then it is "true" for
					// delivery. Only the first rx carries the autofill result; the rest send None.
					RxInfo rxInfo = new RxInfo
					{
						Rx = rxNumber,
						Store = ViewModel.Data.Store.StoreNumber,
						PickupDateTime = pickupDate,
						Pickup = ViewModel.OverridePickup ? (ViewModel.IsDelivery ? "true" : "false") : string.Empty,
						AutofillResult = currentRxIndex == 0 ? autofillUpdateStatus : AutofillPopUpStatusEnum.None,
						HasAutofill = ViewModel.HasAutofill
					};

					var driveUpEnabled = true;

					if (token.TokenDelivery)
					{
						driveUpEnabled = false;
					}

					var data = new Dictionary<string, object>
					{
						{ @"TouchForms", "RxRefillPickup" },
						{ @"Account", token.RxNumber },
						{ @"AccountLast4", AppText.GetLast4(token.RxNumber) },
						{ @"Rx", rxInfo.Rx },
						{ @"RxLast4", AppText.GetLast4(rxInfo.Rx) },
						{ @"Location", token.StoreNumber },
						{ @"DriveUp", driveUpEnabled },
						{ @"DriveUpUser", "false" },
						{ @"DriveUpAutoconfigured", "false" },
						{ @"Step", RepositoryTable.RefillReview },
						{ @"Language", token.LanguageCode },
						{ @"AppPlatform", "Native" },
						{ @"Target", Settings.ServiceUrl }
					};

					if (token.TokenDelivery)
					{
						token.TokenDelivery = true;

						data.Add("Delivery", "true");
					}

					// Analytics are logged before the send for each rx, so a failed send is still
					// recorded.
					var analyticsMessage = Analytics.CreateMessage(data);

					await Analytics.LogInfo(analyticsMessage);

					try
					{
						var timeout = new Dictionary<string, double>
						{ { "RxRefillSubmit", ServiceLocator.Longer_Wait.TotalMilliseconds } };

						Analytics.LogMetrics(timeout);

                        // When offline, no request is sent and nothing is added for this rx, and
                        // the loop moves on to the next number.
                        if (crossConnectivity.IsConnected)
						{
                            var res = await ServiceLocator.Instance.RefillService.SendRequest(rxInfo, token);

							if (res != null && res.Success && !res.HasError)
							{
								rxInfo.RefillPickupResponse = res;

								rxPickupRequests.Add(new RefillSubmitRequest { Request = rxInfo });
							}
							else
							{
								// The failing request is still added, so the result page can show
								// which rx stopped the batch. The break leaves any later rx
								// numbers unsent.
								rxPickupRequests.Add(new RefillSubmitRequest { Request = rxInfo });

								hasSubmitted = false;

								break;
							}
						}
					}
					catch (OperationCanceledException)
					{
						rxPickupRequests.Add(new RefillSubmitRequest { Request = rxInfo });

						hasSubmitted = false;

						break;
					}
					catch (Exception)
					{
						rxPickupRequests.Add(new RefillSubmitRequest { Request = rxInfo });

						hasSubmitted = false;

						break;
					}

					currentRxIndex = currentRxIndex + 1;
				}

				if (hasSubmitted)
				{
					await Navigation.PushAsync<RefillSubmitPage>().SetRxRequests(rxPickupRequests).Hide(Navigation).Start();
				}
				else
				{
					// The settings page is found before popping to root, because after the pop it
					// is no longer in the stack. The modal result page is handed that page as its
					// return target.
					var popToPage = Navigation.NavigationStack.FirstOrDefault(x => x is RefillSettings);

					await Navigation.PopToRootAsync();

					await Navigation.PushAsync<RefillSubmitPage>().SetRxRequests(rxPickupRequests).SetModal(true).Set(popToPage).Show();
				}
			}
		}

		/// <summary>
		/// Cancel_s the clicked.
		/// </summary>
		public async void Cancel_Clicked(object sender, EventArgs e)
		{
			// Confirmation is only asked while a valid form has not been sent yet. Otherwise the
			// page leaves straight to root.
			if (ViewModel.IsSubmittingValidForm && !hasSubmitted)
			{
				var action = await NormalAlert("AlertAttention", "RefillReview_AlertCancelRx", "AlertCancel", "AlertYes");

				if (action)
				{
					await Navigation.PopToRootAsync();
				}
			}
			else
			{
				await Navigation.PopToRootAsync();
			}
		}

		/// <summary>
		/// Autofills the clicked.
		/// </summary>
		public async void AutofillClicked(object sender, EventArgs e)
		{
            _pageIdentifier = new PageModel(this.Title, dict[RepositoryTable.RefillRequestAutofill]);
	        BtnTitle = this.Title;
	        BtnIdentifier = dict[RepositoryTable.RefillRequestAutofill];

			await Navigation.PopAsync();
		}

		/// <summary>
		/// Sets the rx review image.
		/// </summary>
		/// <returns>The rx review image.</returns>
		/// <param name="rxNumberBinding">Rx number binding.</param>
		public ImageSource SetRxReviewImage(string rxNumberBinding)
		{
		    FileImageSource autofillOk = ImageSource.FromFile("StatusGood_Sticky");
		    FileImageSource autofillBad = ImageSource.FromFile("an_icon_help");

              var rxNumber = ResolveBindingContext(rxNumberBinding)?.ToString() ?? string.Empty;

		    foreach (var dictionaryItem in ViewModel.Data.ListOfRxAutofill)
			{
				if (dictionaryItem.Prescription.PrescriptionNumber == rxNumber)
				{
					// A successful fill gets the good-status icon, and any other recorded result
					// gets the help icon.
					return dictionaryItem.Prescription.FilledSuccessfully == true ? autofillOk : autofillBad;
				}
			}

			// Rx numbers with no autofill entry get no image.
			return null;
		}

        private object ResolveBindingContext(string rxNumberBinding)
        {
            object result;

            if (!(RxNumberList.ItemTemplate.CreateContent() is Layout<View> contentLayout))
                return string.Empty;

            var bindableRXNumber = GetRxNumberBindableView(contentLayout, rxNumberBinding);

            if (bindableRXNumber == null)
                return string.Empty;

            if (RxNumberList.ItemsSource != null)
            {
                var primaryIndex = ((Binding)RxNumberList.ItemTemplate.CreateContent().GetValue(View.BindingContextProperty)).Source;

                result = RxNumberList.ItemsSource
                    .OfType<object>()
                    .Skip(Convert.ToInt32(primaryIndex))
                    .Select(o => bindableRXNumber.BindingContext)
                    .FirstOrDefault();

            }
            else if (RxNumberList.ItemsSource == null)
            {
                var primaryIndex = ((Binding)RxNumberList.ItemTemplate.CreateContent().GetValue(View.BindingContextProperty)).Source;

                result = ((System.Collections.ICollection)ViewModel.Data.ListOfRxNumbers)
                    .OfType<object>()
                    .Skip(Convert.ToInt32(primaryIndex))
                    .Select(o => bindableRXNumber.BindingContext)
                    .FirstOrDefault();
            }
            else
            {
                return null;
            }

            return result;

        }

	    private BindableObject GetRxNumberBindableView(Layout<View> contentLayout, string rxNumberBinding)
	    {
	        switch (rxNumberBinding)
	        {
	            case "Prescription.PrescriptionNumber":
	                return contentLayout.Children[1];
	            case "Data.PickupTime":
	                return ((Layout<View>)contentLayout.Children[63]).Children[63];

            }

	        return null;
	    }

		#region Set the Rx Review Image

		/// <summary>
		/// Sets the rx image toggle.
		/// </summary>
		/// <returns><c>true</c>, if rx image toggle was set, <c>false</c> otherwise.</returns>
		/// <param name="rxNumberBinding">Rx number binding.</param>
		public bool SetRxImageToggle(string rxNumberBinding)
		{
            var rxNumber = ResolveBindingContext(rxNumberBinding)?.ToString() ?? string.Empty;

            foreach (var dictionaryItem in ViewModel.Data.ListOfRxAutofill)
			{ 
				if (dictionaryItem.Prescription.PrescriptionNumber == rxNumber)
				{
					return dictionaryItem.Prescription.FilledSuccessfully == true;
				}
			}

			// Rx numbers with no autofill entry are treated as not toggled.
			return false;
		}

		#endregion
	}
}
