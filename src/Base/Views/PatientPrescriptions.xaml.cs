/*
 * Shows a patient's prescriptions page with two tabs: a current list grouped by status, where some
 * items can be ticked for a batch refill, and a history list. Each refresh rebuilds both tab views
 * into static layouts and swaps them into one scroll container as the tab buttons are pressed.
 * Ticking items slides up a bottom bar whose right button runs the batch refill after checks on
 * the first item's store and on mixed stores. A shared session timer is reset on taps and scrolls.
 * When it expires, the page leaves any detail page, alerts the user, clears the account and
 * returns home.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.UIControls;
using TorvaNia.Base.i18n;
using TorvaNia.RxWebApi;
using TorvaNia.Configs;

namespace TorvaNia.Base.Views
{
    public partial class PatientPrescriptions : BasePageTabbed
    {
		/// <summary>
		/// Static, so every instance of the page hands the same tab captions and font glyphs to the
		/// base constructor.
		/// </summary>
		private static TabbedButtonsModel TabbedButtonsInfo = new TabbedButtonsModel
		{
			Button1Text = AppResources.Get ("Prescriptions_RxList"),
			Button1FontLogo = "W",
			Button2Text = AppResources.Get ("Prescriptions_RxHistory"),
			Button2FontLogo = "E"
		};
		/// <summary>
		/// The grouped lists and history this page draws. It is set once in the constructor and
		/// read on every refresh.
		/// </summary>
		private PatientPrescriptionsModel Prescriptions;
		internal AccountPatient Patient;
		private BottomButtonsView RefillButtons;
		/// <summary>
		/// How many refillable items are ticked, as last counted by RefillableClicked.
		/// </summary>
		private int AmountRefillSelected;
		/// <summary>
		/// This collects every refillable item across all groups of the list shown; a rebuild of
		/// the list starts it afresh.
		/// </summary>
		private List<PrescriptionItem> RefillableItem = new List<PrescriptionItem>();
		/// <summary>
		/// The right caption starts formatted with 0; RefillableClicked rewrites it with the ticked
		/// count.
		/// </summary>
		private TabbedButtonsModel RefillButtonsInfo = new TabbedButtonsModel
		{
			Button1Text = AppResources.Get ("Prescriptions_RefillClear"),
			Button2Text = string.Format(AppResources.Get ("Prescriptions_Refill"), 0)
		};
		private bool _prescriptionDetailShowing = false;
		/// <summary>
		/// True if a detail page was opened from this page or is the current page on top.
		/// OnDisappearing checks it so the session timer keeps running while the detail page, which
		/// gets the same timer, is shown.
		/// </summary>
		private bool PrescriptionDetailShowing
		{
            get
            {
                return _prescriptionDetailShowing || NavController.CurrentPage.GetType().Name == "PatientPrescriptionDetail";
            }
		}
		/// <summary>
		/// The timer is subscribed to only when this instance initializes it. If it was already
		/// initialized, this page gets no Timeout callback.
		/// </summary>
		private PatientSessionTimer PatientSessionTimer;
        private bool _resetTimerCalled = false;

        /// <summary>
        /// Static, so the built views are shared across page instances. Each refresh replaces them,
        /// because the loaders are called with force set to true.
        /// </summary>
        public static StackLayout PrescriptionsView;
        public static StackLayout HistoryView;

        public PatientPrescriptions(PatientPrescriptionsModel prescriptions, AccountPatient patient) : base(TabbedButtonsInfo)
        {
			Prescriptions = prescriptions;
			Patient = patient;
			this.Content.BindingContext = this;

            InitializeComponent();

            PatientSessionTimer = new PatientSessionTimer();
            // Initialize and the Timeout handler are run only when the timer reports that it is
            // not yet initialized.
            if (!PatientSessionTimer.IsInitialized)
            {
                PatientSessionTimer.Initialize(AppConfigs.PatientProfileLimit);
                PatientSessionTimer.Timeout += OnTimeout;
            }
        }

		protected override void OnPageRefreshed()
		{
			base.OnPageRefreshed();

			TitleBar.TitleBarText = Patient.vcFirstName + " " + Patient.vcLastName;

			// The tab buttons are new on every refresh (BasePageTabbed), so their handlers are
			// attached once each; the scroll handler is taken off first for the same reason.
			PrescriptionsViewContainer.Scrolled -= OnScroll;
			PrescriptionsViewContainer.Scrolled += OnScroll;

			TabButtons.Button1Clicked += delegate(object source, EventArgs args)
			{
                PatientSessionTimer.ResetTimer();
                RxListButtonClicked();
			};
			TabButtons.Button2Clicked += delegate(object source, EventArgs args)
			{
                PatientSessionTimer.ResetTimer();
                HistoryButtonClicked();
			};

            // Both tabs are rebuilt before the list tab is shown. The refill bar is added after
            // RxListButtonClicked, which tries to hide the bar and does nothing while it is null.
            LoadPrescriptionsView(true);
            LoadHistoryView(true);
            RxListButtonClicked();
            LoadRefillButtons();
		}

        private async void OnTimeout(object sender, EventArgs e)
        {
            Console.WriteLine("[PatientPrescription] Timeout!");
            // Checks the flag and the current page type, the same test as
            // PrescriptionDetailShowing, and pops a detail page so the alert shows over this page.
            if (_prescriptionDetailShowing || NavController.CurrentPage.GetType().Name == "PatientPrescriptionDetail")
            {
                _prescriptionDetailShowing = false;
                NavController.PopPage();
            }
            await ShowActivityIndicator(async delegate
            {
                // The list is hidden before the alert, so patient data stays covered until the
                // account is cleared and the app goes home.
                PrescriptionsViewContainer.IsVisible = false;
                await ShowAlertAsync(AppResources.Get("Prescriptions_AlertTitle"), AppResources.Get("Prescriptions_SessionTimeout"));
                AccountController.ClearUser(false);
                NavController.GoHome();
            }, AppResources.Get("Prescriptions_AlertTitle"), true);
        }

        protected override void OnAppearing()
		{
            base.OnAppearing();
            PatientSessionTimer.ResetTimer();
            // Back from a detail page, or shown afresh, so the flag is cleared and the timer
            // starts again.
            _prescriptionDetailShowing = false;
		}

		protected override void OnDisappearing()
		{
			if (!PrescriptionDetailShowing)
			{
				PatientSessionTimer.StopTimer();
			}
			base.OnDisappearing();
		}

        protected void OnScroll(object sender, ScrolledEventArgs e)
        {
            // Throttles timer resets while scrolling. The flag is set at once and cleared only
            // after a 1000 ms sleep on a worker task, so scroll events in that second do not reset
            // the timer again.
            if (!_resetTimerCalled)
            {
                _resetTimerCalled = true;
                Task.Run(() =>
                {
                    PatientSessionTimer.ResetTimer();
                    Thread.Sleep(1000);
                    _resetTimerCalled = false;
                });
            }
        }

        /// <summary>
        /// Showing either tab scrolls back to the top without animation. It then calls
        /// HideRefillButtons, which also unticks every refill box, so switching tabs drops any
        /// selection.
        /// </summary>
        private void RxListButtonClicked()
		{
            PrescriptionsViewContainer.Content = PrescriptionsView;
            PrescriptionsViewContainer.ScrollToAsync(PrescriptionsViewContainer, ScrollToPosition.Start, false);
            HideRefillButtons();
        }
		private async void HistoryButtonClicked()
		{
            PrescriptionsViewContainer.Content = HistoryView;
            await PrescriptionsViewContainer.ScrollToAsync(PrescriptionsViewContainer, ScrollToPosition.Start, false);
            HideRefillButtons();
        }

		/// <summary>
		/// Each read builds a new Command, so each item gets its own. The parameter is the item's
		/// PatientProfile.
		/// </summary>
		private Command PrescriptionItemCommand
		{
			get
			{
				return new Command(async obj =>
				{
					await ShowActivityIndicator(
						async delegate
						{
							// Set before the switch, so OnDisappearing sees the detail page and
							// leaves the timer running.
							_prescriptionDetailShowing = true;
							NavController.SwitchPage(await AccountController.ShowPrescriptionDetail((PatientProfile)obj, Patient, PatientSessionTimer), true, 0);
						}, 
						string.Empty, 
						true
					);
				});
			}
		}

        /// <summary>
        /// Recounts the ticked boxes after any box change. For example, with three refillable items
        /// and two ticked, AmountRefillSelected is 2, the right button shows the refill caption
        /// formatted with 2, and the bar slides in. With none ticked, the bar is hidden.
        /// </summary>
        public void RefillableClicked(object source, EventArgs args)
        {
            if (RefillableItem.Count == 0)
            {
                HideRefillButtons();
                PatientSessionTimer.ResetTimer();
                return;
            }

            AmountRefillSelected = RefillableItem.Count(x => x.RefillCheckBox.Checked);
            if (AmountRefillSelected > 0)
            {
                RefillButtons.RightButton.Text = String.Format(AppResources.Get("Prescriptions_Refill"), AmountRefillSelected);
                ShowRefillButtons();
            }
            else
            {
                HideRefillButtons();
            }
            PatientSessionTimer.ResetTimer();
        }

		private async void StartBatchRefill()
		{
			await ShowActivityIndicator(async delegate
			{
				// Only ticked items are sent. If none are ticked, the delegate ends without any
				// request.
				var refillBatch = RefillableItem.Where(x => x.RefillCheckBox.Checked).Select(x => x.Prescription).ToList();
				if (refillBatch.Count > 0)
				{
					int firstStoreID = refillBatch[0].iStoreID;
					bool bMixofStores = false;

					// Only the first item's store is asked for a message. For a message of type 1,
					// allowRefills equal to 1 lets the user continue or cancel, and any other
					// value shows the message and stops the refill.
					var storeMessageResult = await RefillController.CheckForStoreMessages(firstStoreID);
					if (storeMessageResult != null && storeMessageResult.messageType == 1)
					{
						if (storeMessageResult.allowRefills == 1)
						{
							var result = await ShowDialog(storeMessageResult.messageHeader, storeMessageResult.messageBody, "Continue", "Cancel");
							if (!result)
							{
								return;
							}
						}
						else
						{
							await ShowAlertAsync(storeMessageResult.messageHeader, storeMessageResult.messageBody);
							return;
						}
					}

					// Mixed means any item whose store differs from the first. Stores 5, 5 and 7
					// are mixed, while 5, 5 and 5 are not.
					foreach (var prescription in refillBatch)
					{
						if (prescription.iStoreID != firstStoreID)
						{
							bMixofStores = true;
							break;
						}
					}

					// Mixed stores need a confirmation only when internal transfers are enabled.
					// With transfers disabled, a mixed batch goes straight to the refill with
					// false as the last argument.
					if (bMixofStores && AppConfigs.EnableInternalTransfers)
					{
						var result = await ShowDialog(AppResources.Get("PrescriptionDetail_InternalTransferTitle"), AppResources.Get("PrescriptionDetail_InternalTransferPrompt"), "Continue", "Cancel", TextAlignment.Center);
						if (result)
						{
							NavController.SwitchPage(await AccountController.StartBatchRefill(refillBatch, Patient, true), true);
						}
						else
						   return;
					}
					else
					{
						NavController.SwitchPage(await AccountController.StartBatchRefill(refillBatch, Patient, false), true);
					}
                }
			}, AppResources.Get("Prescriptions_AlertTitle"));
		}

        protected async override Task<bool> OnBackActionAsync()
        {
            // Stopped first, so no timeout can fire while the app navigates away.
            PatientSessionTimer.StopTimer();
            // With one patient per account, back goes home. Otherwise the account is validated
            // again and the page it returns is shown.
            if (Features.IsOnePatientPerAccount)
            {
                await ShowActivityIndicator(async delegate
                {
                    await Task.Run(() =>
                    {
                        NavController.GoHome();
                    });
                });
            }
            else
            {
                await ShowActivityIndicator(async delegate
                {
                   NavController.SwitchPage(await AccountController.Validate(false));
                });
            }
            return true;
        }

		//-----------------------------------------------------------------
		// Prescriptions tab
		//-----------------------------------------------------------------
        private void LoadPrescriptionsView(bool force)
        {
            if (PrescriptionsView == null || force)
            {
                PrescriptionsView = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.Fill
                };
                // Refillable items are collected anew during the rebuild.
                RefillableItem.Clear();

				// Groups are added in a fixed order: ready for pickup, in progress, ready for
				// refill, then filled. An empty group gets no title and no items.
				if (Prescriptions.ReadyPickup.Count > 0)
				{
					PrescriptionsView.Children.Add(new PrescriptionTitle
					{
						Text = AppResources.Get("Prescriptions_ReadyPickup"),
						ViewBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrescriptionReadyPickupBackgroundColor"]
					});
					SetupPrescriptionsGroup(false, Prescriptions.ReadyPickup);
				}

				if (Prescriptions.InProgress.Count > 0)
				{
					PrescriptionsView.Children.Add(new PrescriptionTitle
					{
						Text = AppResources.Get("Prescriptions_InProgress"),
						ViewBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrescriptionInProgressBackgroundColor"]
					});
					SetupPrescriptionsGroup(false, Prescriptions.InProgress);
				}

				if (Prescriptions.ReadyRefill.Count > 0)
				{
					PrescriptionsView.Children.Add(new PrescriptionTitle
					{
						Text = AppResources.Get("Prescriptions_ReadyRefill"),
						ViewBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrescriptionReadyRefillBackgroundColor"]
					});
					// Ready-to-refill items can always be ticked. Filled items can be ticked only
					// if the config allows it, and pickup or in-progress items never can.
					SetupPrescriptionsGroup(true, Prescriptions.ReadyRefill);
				}

				if (Prescriptions.Filled.Count > 0)
				{
					PrescriptionsView.Children.Add(new PrescriptionTitle
					{
						Text = AppResources.Get("Prescriptions_Filled"),
						ViewBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrescriptionFilledBackgroundColor"]
					});
					SetupPrescriptionsGroup(AppConfigs.IsPrescriptionsFilledRefillable, Prescriptions.Filled);
				}
            }
        }

		private void SetupPrescriptionsGroup(bool isRefillable, List<PatientProfile> prescriptions)
		{
			// A refillable group gets the instruction label above its items.
			if (isRefillable)
			{
				PrescriptionsView.Children.Add(new Label 
				{
					Text = AppResources.Get("Prescriptions_RefillInstruction"),
					Style = (Style)Xamarin.Forms.Application.Current.Resources["PrescriptionLabelStyle"],
					HorizontalTextAlignment = TextAlignment.Center,
					Margin = 5
				});
			}

			foreach (var prescription in prescriptions)
			{
				var item = new PrescriptionItem(prescription)
				{
					IsRefillable = isRefillable,
					ClickCommand = PrescriptionItemCommand
				};
				if (isRefillable)
				{
					// Only refillable items join the list that the counting, the batch refill and
					// the untick-all step walk through.
					RefillableItem.Add(item);
					item.RefillCheckBox.ValueChanged += async delegate (object source, EventArgs args)
					{
						// Ticking an autofill prescription asks for confirmation first. If the
						// user declines, the box is set back to its former state instead of being
						// counted.
						if (prescription.isAutofill == 1 && item.RefillCheckBox.Checked)
						{
							var result = await ShowDialog(null, AppResources.Get("PrescriptionDetail_RefillAutofill"));
							if (result)
							{
								RefillableClicked(source, args);
							}
							else
							{
								item.RefillCheckBox.Checked = ! item.RefillCheckBox.Checked;
							}
						}
						else
						{
							RefillableClicked(source, args);
						}
					};	
				}
				PrescriptionsView.Children.Add(item);
			}

			// Every group ends with a separator, whether or not it is refillable.
			PrescriptionsView.Children.Add(new SpaceSeparator());	
		}

        private void LoadRefillButtons()
        {
            // The bar is built and wired once per page instance, so its click handlers are
            // attached only once across refreshes.
            if (RefillButtons == null)
            {
                RefillButtons = new BottomButtonsView(RefillButtonsInfo);
                AbsoluteLayout.SetLayoutFlags(RefillButtons, AbsoluteLayoutFlags.None);
				// Placed in absolute screen units at the bottom edge, with its own height and the
				// full screen width. It starts hidden.
				AbsoluteLayout.SetLayoutBounds(RefillButtons, new Rectangle(0, Screen.Height - RefillButtons.ViewHeight, Screen.Width, RefillButtons.ViewHeight));
                RefillButtons.IsVisible = false;
                RefillButtons.LeftButtonClicked += delegate (object source, EventArgs args)
                {
                    HideRefillButtons();
                    PatientSessionTimer.ResetTimer();
                };
                // Kept visible and does not reset the timer.
                RefillButtons.RightButtonClicked += delegate (object source, EventArgs args)
                {
                    // The timer keeps running while the batch is checked; leaving the page stops
                    // it (OnDisappearing).
                    StartBatchRefill();
                };
            }
			// A refresh calls this again, so the bar is inserted only if Wrapper does not already
			// contain it.
			int index = Wrapper.Children.IndexOf(RefillButtons);
			if (index == -1)
			{
				Wrapper.Children.Insert(3, RefillButtons);
			}
        }
        /// <summary>
        /// Starts the bar one bar height below its place, then slides it up over 300 ms. Does
        /// nothing if it is already visible.
        /// </summary>
        private async void ShowRefillButtons()
        {
            if (RefillButtons != null && !RefillButtons.IsVisible)
            {
                RefillButtons.TranslationY = RefillButtons.ViewHeight;
                RefillButtons.IsVisible = true;
                await RefillButtons.TranslateTo(0, 0, 300, Easing.SinInOut);
            }
        }
        private async void HideRefillButtons()
        {
            // Unticks every refillable box before the bar slides away, so a hidden bar never
            // leaves a selection behind.
            foreach(var item in RefillableItem)
            {
                if (item.RefillCheckBox.Checked)
                {
                    item.RefillCheckBox.Checked = false;
                }
            }
            if (RefillButtons != null && RefillButtons.IsVisible)
            {
                // Slides down by its own height, hides it, then resets the offset to 0 so the next
                // show starts from a known value.
                await RefillButtons.TranslateTo(0, RefillButtons.ViewHeight, 300, Easing.SinInOut);
                RefillButtons.IsVisible = false;
                RefillButtons.TranslationY = 0;
            }
        }


		//-----------------------------------------------------------------
		// History tab
		//-----------------------------------------------------------------
		private void LoadHistoryView(bool force)
		{
			if (HistoryView == null || force)
			{
				HistoryView = new StackLayout
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.Fill
				};
				// A null or empty history shows one message label on the form background in place
				// of the items.
				if (Prescriptions.History == null || Prescriptions.History.Count == 0)
				{
					var label = new Label
					{
						Text = AppResources.Get("Prescriptions_NoHistory"),
						Margin = new Thickness(15),
						HorizontalOptions = LayoutOptions.Center,
						Style = (Style)Xamarin.Forms.Application.Current.Resources["BaseLabel"]
					};
					HistoryView.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["FormBackgroundColor"];
					HistoryView.Children.Add(label);
				}
				else
				{
					// With spacing 1 on a light gray background, a 1-unit gray gap shows between
					// items. The closing box gives a 1-unit line after the last item in the form
					// background color.
					HistoryView.BackgroundColor = Color.LightGray;
					HistoryView.Spacing = 1;

					foreach (var history in Prescriptions.History)
					{
						HistoryView.Children.Add(new PrescriptionHistoryItem(history));
					}

					var bottomLine = new BoxView();
					bottomLine.HeightRequest = 1;
					bottomLine.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["FormBackgroundColor"];
					HistoryView.Children.Add(bottomLine);
				}
			}
		}
    }
}
