/*
 * Shows one prescription's details on a page that binds to itself, so every property recomputes a
 * display string or visibility flag from the prescription record each time it is read. The
 * constructor sets the binding context, decides whether cancellation is offered, builds the
 * instructions grid with or without the drug image, and sets the title. A shared session timer is
 * reset when the page appears and at most once per second while scrolling. It is stopped when the
 * page disappears, unless the user went back, and before a phone number is dialed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;
using TorvaNia.Base.Services.Diagnostics;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.Views
{
    public partial class PatientPrescriptionDetail : BasePage
    {
        /// <summary>
        /// Set by the back action so that OnDisappearing, which the pop triggers, leaves the
        /// session timer running.
        /// </summary>
        bool _backwardsClicked;
		/// <summary>
		/// Scroll throttle flag: while it is true, scroll events do not reset the timer. A
		/// background task clears it about one second after each reset.
		/// </summary>
		bool _resetTimerCalled;

        PatientProfile Prescription { get; set; }
		AccountPatient Patient {get; set;}
        PatientSessionTimer PatientSessionTimer { get; set; }
        /// <summary>
        /// A plain auto-property with no change notification, so bindings only see the value it has
        /// when InitializeComponent runs.
        /// </summary>
        public bool showRequestCancel{get;set;}

        public PatientPrescriptionDetail(PatientProfile prescription, AccountPatient patient, PatientSessionTimer timer)
        {
            Prescription = prescription;
			Patient = patient;
            Content.BindingContext = this;
            
            // Cancellation is offered only when the prescription is in progress and the app config
            // allows it. The flag is assigned before InitializeComponent so the bindings read the
            // final value.
            if(Prescription.isInProgress == 1 && Configs.AppConfigs.EnableCancelInProcess){
                showRequestCancel = true;
            }
            PatientSessionTimer = timer;
            _backwardsClicked = false;
            _resetTimerCalled = false;

            InitializeComponent();
            // The two-column image layout is used only when the feature flag is on and an image
            // URL exists; otherwise the instructions take the full width.
            if (Configs.AppConfigs.IsNdcDrugImageEnabled &&
                !string.IsNullOrEmpty(prescription.imageUrl))
            {
                SetupInstructionsWithImage(prescription);
            }
            else
            {
                SetupInstructions(prescription);
            }

            TitleBar.TitleBarText = Prescription.drugName;
        }

        /// <summary>
        /// The flags are checked in priority order, so a record with isRefillable=1 and
        /// isInProgress=1 shows ReadyRefill. When no flag equals 1, the status falls through to
        /// Filled.
        /// </summary>
        public string PrescriptionStatus
        {
            get
            {
                if (Prescription.isRefillable == 1)
                    return AppResources.Get("PrescriptionDetail_ReadyRefill");
                if (Prescription.isReadyAndWaiting == 1)
                    return AppResources.Get("PrescriptionDetail_ReadyPickup");
                if (Prescription.isInProgress == 1)
                    return AppResources.Get("PrescriptionDetail_InProgress");
                else
                    return AppResources.Get("PrescriptionDetail_Filled");
            }
        }

        public bool IsAutofill
        {
            get
            {
                // Any nonzero value counts as autofill, so 2 yields true, not only 1.
                return Prescription.isAutofill == 0 ? false : true;
            }
        }

        public bool IsShowCallPrescriberButton
        {
            get
            {
                return !String.IsNullOrEmpty(Prescription.prescriberPhone);
            }
        }
        public string InstructionsText
        {
            get
            {
                return Prescription.sigText;
            }
        }
        public string RxText
        {
            get
            {
                // Trimmed for display only; the cancel request sends the untrimmed rxNum.
                return Prescription.rxNum.Trim();
            }
        }
        public bool IsShowPatientPay
        {
            get
            {
                return !String.IsNullOrWhiteSpace(Prescription.patientPay);
            }
        }
        public string PatientPayText
        {
            get
            {
                // The text amount is converted by SafeConvert.ToFloat and formatted as currency in
                // the current culture. For example, "12.5" gives "$12.50" under en-US.
                return SafeConvert.ToFloat(Prescription.patientPay).ToString("c");
            }
        }
        public string RefillText
        {
            get
            {
                return Prescription.refillsRemaining.ToString();
            }
        }
        public string SoldText
        {
            get
			{
				// A null value and DateTime.MinValue both mean there is no sale date, and the
				// label is left blank. Any other date is shown in the culture's short date form.
				if (!Prescription.lastSold.HasValue || Prescription.lastSold == DateTime.MinValue)
				{
					return "";
				}
				else {
					return Prescription.lastSold?.ToString("d");
				}
            }
        }
        public string ExpiresText
        {
            get
            {
                return Prescription.expires.ToString("d");
            }
        }
        public string StorePhoneText
        {
            get
            {
                // Parse the numbers and format them to a standard before displaying them
                return SafeConvert.FormatPhoneNumber(Prescription.vcPharmacyPhone);
            }
        }
        public string StoreAddressText
        {
            get
            {
                string address = string.Empty;
                string cityStateZip = SafeConvert.FormatCityStateZip(Prescription.nvcCity, Prescription.nvcState, Prescription.vcZip);
                
                if (!string.IsNullOrEmpty(Prescription.nvcAddress1))
                {
                    address = Prescription.nvcAddress1.Trim();
                }
                if (!string.IsNullOrEmpty(Prescription.nvcAddress2))
                {
                    if (!string.IsNullOrEmpty(address))
                    {
                        address = $"{address} {Prescription.nvcAddress2.Trim()}";
                    }
                    else
                    {
                        address = Prescription.nvcAddress2.Trim();
                    }
                }

                if (!string.IsNullOrEmpty(cityStateZip))
                {
                    if (!string.IsNullOrEmpty(address))
                    {
                        address = $"{address}\n{cityStateZip}";    
                    }
                    else
                    {
                        address = cityStateZip;
                    }
                }

                return address;
            }
        }
        public string DoctorNameText
        {
            get
            {
                // When both names are null, this returns a single space, which IsNullOrWhiteSpace
                // treats as empty, so the name alone does not reveal the doctor section.
                return Prescription.prescriberFirstName + " " + Prescription.prescriberLastName;
            }
        }
        public string DoctorPhoneText
        {
            get
            {
                // Parse the numbers and format them to a standard before displaying them
                return SafeConvert.FormatPhoneNumber(Prescription.prescriberPhone);
            }
        }
        public string DoctorAddressText
        {
            get
            {
                string cityStateZip = "";
                cityStateZip = SafeConvert.FormatCityStateZip(Prescription.prescriberCity, Prescription.prescriberState, Prescription.prescriberZip);
                return cityStateZip;
            }
        }

        public bool IsShowStoreSection
        {
            get
            {
                // Both getters run again on each read, so the phone and address are reformatted
                // every time the binding evaluates this flag.
                return !String.IsNullOrWhiteSpace(StorePhoneText) || !String.IsNullOrWhiteSpace(StoreAddressText);
            }
        }
        public bool IsShowDoctorSection
        {
            get
            {
                return !String.IsNullOrWhiteSpace(DoctorNameText) || !String.IsNullOrWhiteSpace(DoctorPhoneText) || !String.IsNullOrWhiteSpace(DoctorAddressText);
            }
        }

        public void SetupInstructionsWithImage(PatientProfile prescription)
        {
            // Show the Image if available
            InstructionsGrid.ColumnDefinitions = new ColumnDefinitionCollection();
            // Star widths of 5 and 4 split the width into about 56% for the instructions and 44%
            // for the image.
            InstructionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            InstructionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            StackLayout instructionsLayout = new StackLayout();
            instructionsLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            Label instructions = new Label
            {
                Text = InstructionsText,
                Style = (Style)Application.Current.Resources["BaseLabel"]
            };
            instructionsLayout.Children.Add(instructions);
            // The instructions go in column 0, row 1, the same cell that SetupInstructions uses,
            // so the label position matches in both layouts.
            InstructionsGrid.Children.Add(instructionsLayout, 0, 1);

            // Setup Image
            StackLayout imageLayout = new StackLayout();
            imageLayout.VerticalOptions = LayoutOptions.StartAndExpand;
            Image image = new Image { Source = prescription.imageUrl, WidthRequest = 200, Aspect = Aspect.AspectFit };
            Label label = new Label
            {
                Text = AppResources.Get("PrescriptionDetail_DrugImageEnlargeText"),
                Style = (Style)Application.Current.Resources["ImageEnlargeLabel"]
            };
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            // A tap awaits AccountController for the image review page and then switches to it.
            // The review call is also given the session timer.
            tgr.Tapped += async (s, e) => NavController.SwitchPage(await AccountController.ShowDrugImageReview(prescription, PatientSessionTimer), true);
            image.GestureRecognizers.Add(tgr);
            imageLayout.Children.Add(image);
            imageLayout.Children.Add(label);
            // The image and its "tap to enlarge" label stack in column 1, row 1, beside the
            // instructions.
            InstructionsGrid.Children.Add(imageLayout, 1, 1);
        }

        /// <summary>
        /// Replaces the column definitions with a single full-width star column. It is used when
        /// the image feature is off or the prescription has no image URL.
        /// </summary>
        public void SetupInstructions(PatientProfile prescription)
        {
            InstructionsGrid.ColumnDefinitions = new ColumnDefinitionCollection();
            InstructionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            StackLayout instructionsLayout = new StackLayout();
            instructionsLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            Label instructions = new Label
            {
                Text = InstructionsText,
                Style = (Style)Application.Current.Resources["BaseLabel"]
            };
            instructionsLayout.Children.Add(instructions);
            InstructionsGrid.Children.Add(instructionsLayout, 0, 1);
        }

        protected override void OnAppearing()
        {
            // Each appearance resets the session timer, including a return from the image review
            // page.
            PatientSessionTimer.ResetTimer();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // A pop caused by the back action keeps the timer running. Any other disappearance
            // stops it.
            if (!_backwardsClicked)
            {                
                PatientSessionTimer.StopTimer();
            }
            base.OnDisappearing();
        }

        protected override async Task<bool> OnBackActionAsync()
        {
            await this.ShowActivityIndicator(async () =>
            {
                // The flag must be set before PopPage, because the pop fires OnDisappearing, which
                // reads it.
                _backwardsClicked = true;
                NavController.PopPage();
                await Task.FromResult(true);
            });
            return true;
        }

        protected override void OnMainContentScroll(object sender, ScrolledEventArgs e)
        {
			if (!_resetTimerCalled)
			{                
				_resetTimerCalled = true;
				// The reset runs on a thread-pool task, then sleeps one second before clearing the
				// flag, so scroll events in that second are ignored.
				Task.Run(() =>
				{                    
                    PatientSessionTimer.ResetTimer();
                    Thread.Sleep(1000);
					_resetTimerCalled = false;
				});
			}
        }

		async void RequestCancel_Clicked(object sender, EventArgs e)
		{         			     
            await ShowActivityIndicator(async () => 
            {            
                // The facility ID and raw rxNum identify the prescription. Whatever message comes
                // back is shown in an alert.
                string resultMsg = await AccountController.SubmitRXCancelRequest(Patient, Prescription.facilityID, Prescription.rxNum);
                await ShowAlertAsync(AppResources.Get("RXCancel_AlertTitle"), resultMsg, null, TextAlignment.Center);
                // These run only after the alert is awaited, so the button is swapped for the
                // "requested" label whatever the message said.
                RequestCancelButton.IsVisible = false;
                RequestedLabel.IsVisible = true;
            }, AppResources.Get("RXCancel_AlertTitle"));        		
		}

		void CallStore_Clicked(object sender, EventArgs e)
		{
			try
			{
                // The timer is stopped before the tel: URI is handed off. An exception from either
                // call is logged instead of being thrown to the UI.
                PatientSessionTimer.StopTimer();                
				MiscUtils.OpenBrowserWithURL(new Uri("tel:" + Prescription.vcPharmacyPhone));
			}
			catch (Exception ex)
			{
				Analytics.LogException(ex);
			}
		}

		void CallPrescriber_Clicked(object sender, EventArgs e)
		{
			// Ensure we have a phone number to call
			if (!String.IsNullOrEmpty(Prescription.prescriberPhone))
			{
				try
				{
					PatientSessionTimer.StopTimer();                    
					MiscUtils.OpenBrowserWithURL(new Uri("tel:" + Prescription.prescriberPhone));
				}
				catch (Exception ex)
				{
					Analytics.LogException(ex);
				}
			}
		}
    }
}
