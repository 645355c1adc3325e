/*
 * Shows the outcome of a submitted refill. The constructor scans the result settings to set
 * MedSyncEligible. Each time RxListView is read, it builds one tappable row per prescription with
 * a hidden detail label, and it clears IncrementRatingCounter when any prescription is not
 * refillable. Ok_Clicked reads that flag before prompting for a rating and going home.
 * MedSync_Clicked shows the MsInfoView dialog and posts a lead using the batch id from RefillInfo.
 */
using Newtonsoft.Json;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.UIControls;
using TorvaNia.RxWebApi;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RefillResult : Views.BasePage
	{
		public RefillModel Data { get; set; }
		protected SubmitRefillInfo RefillInfo { get; set; }
		public RefillResultInfo RefillResults { get; set; }
		public bool MedSyncEligible { get; set; }
		public bool IncrementRatingCounter { get; set; }

		public RefillResult(RefillModel data, SubmitRefillInfo refillInfo, RefillResultInfo resultInfo)
		{
			Data = data;
			RefillInfo = refillInfo;
			RefillResults = resultInfo;
			// Starts true and is only ever cleared, by RxListView, when a prescription comes back
			// not refillable.
			IncrementRatingCounter = true;
			// look for medsync setting
			MedSyncEligible = false;
			// The first setting whose key lowercases to "medsync" decides eligibility and the loop
			// stops there; with no such setting the page stays ineligible.
			foreach (RefillSetting setting in RefillResults.Settings)
			{
				if (setting.vcKeyName.ToLower() == "medsync")
				{
					MedSyncEligible = SafeConvert.ToBool(setting.bIntValue);
					if (MedSyncEligible)
						Analytics.LogInfo("Modal_medsync_display", "Patient eligible for Medsync");
					break;
				}
			}
			Content.BindingContext = this;
			InitializeComponent();

			TitleBar.TitleBarText = AppResources.Get("RefillResult_Title");

			Analytics.LogInfo("Refill_success", "Refill success page reached");
		}

		public StackLayout RxListView
		{
			get
			{
				StackLayout mainView = new StackLayout
				{
					Spacing = 1.0,
					BackgroundColor = (Color)Application.Current.Resources["FormSeparatorColor"]
				};

				foreach (RxSetInfo rx in RefillResults.RXResults)
				{
					// Once any prescription has iIsRefillable 0, the flag stays false for the
					// page's life; e.g. with three prescriptions where only the second fails,
					// Ok_Clicked skips the rating prompt.
					if (rx.iIsRefillable == 0 && IncrementRatingCounter)
						IncrementRatingCounter = false;

					var rxView = new Grid();
					// Star widths split the space left after the fixed 20-unit chevron column one
					// to two; e.g. 300 units left gives 100 to the number and 200 to the message.
					rxView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
					rxView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
					rxView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) });
					rxView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
					rxView.BackgroundColor = (Color)Application.Current.Resources["FormBackgroundColor"];
					rxView.Padding = new Thickness(5, 15, 5, 10);

					Label rxLabel = new Label { Text = rx.vcRefillNumber };
					rxLabel.Style = (Style)Application.Current.Resources["BaseLabel"];
					rxView.Children.Add(rxLabel, 0, 0);

					// Failure is judged only by iIsRefillable being 0 and picks the fail or
					// success label style.
					bool isFailure = rx.iIsRefillable == 0;
					string sReason = rx.vcRXRefillMessage;
					// The refill message wins; the info message is used only when it is null or
					// empty.
					if (string.IsNullOrEmpty(sReason))
						sReason = rx.vcRXInfoMessage;
					Label rxResult = new Label
					{
						Text = sReason,
						Style = (Style)Application.Current.Resources[isFailure ? "RefillResultFailLabelStyle" : "RefillResultSuccessLabelStyle"],
						HorizontalTextAlignment = TextAlignment.End
					};
					rxView.Children.Add(rxResult, 1, 0);


					// chevron
					Label chevronIcon = new Label
					{
						Style = (Style)Application.Current.Resources["CurrentLocationIconStyle"],
						Text = "b",
						FontSize = 20
					};
					rxView.Children.Add(chevronIcon, 2, 0);

					// rx reason
					var rxReason = new Label
					{
						BackgroundColor = (Color)Application.Current.Resources["FormBackgroundColor"],
						Padding = new Thickness(5, 10, 5, 10)
					};
					string sDetail = rx.vcRXRefillDetail;
					// Same fallback as the message: the info detail is used when the refill detail
					// is null or empty.
					if (string.IsNullOrEmpty(sDetail))
						sDetail = rx.vcRXInfoDetail;
					rxReason.Text = sDetail;
					rxReason.Style = (Style)Application.Current.Resources["RefillResultReasonLabelStyle"];
					rxReason.HorizontalTextAlignment = TextAlignment.Start;
					// Hidden until its row is tapped; each tap toggles it and turns the chevron to
					// 180 or back to 0 around the X axis over 300 ms.
					rxReason.IsVisible = false;
					var tapGestureRecognizer = new TapGestureRecognizer();
					tapGestureRecognizer.Tapped += (s, e) =>
					{
						if (rxReason.IsVisible)
						{
							rxReason.IsVisible = false;
							chevronIcon.RotateXTo(0, 300);
						}
						else
						{
							rxReason.IsVisible = true;
							chevronIcon.RotateXTo(180, 300);
						}
					};
					rxView.GestureRecognizers.Add(tapGestureRecognizer);

					// add to main
					mainView.Children.Add(rxView);
					// Added right after its row so the detail opens directly beneath the
					// prescription it belongs to.
					mainView.Children.Add(rxReason);
				}

				return mainView;
			}
		}

		private async void ResultClicked(RxSetInfo rx, bool isFailure)
		{
			// Uses the same detail fallback as the list, then shows it in an alert titled with the
			// prefix plus the refill number, with icon text and style chosen by isFailure.
			string sDetail = rx.vcRXRefillDetail;
			if (string.IsNullOrEmpty(sDetail))
				sDetail = rx.vcRXInfoDetail;
			await base.ShowAlertWithFontIcon(AppResources.Get("RefillResult_AlertPrefix") + rx.vcRefillNumber, sDetail, isFailure ? "N" : "0", isFailure ? "DialogBox_FailIconStyle" : "DialogBox_SuccessIconStyle");
		}

		private void Ok_Clicked(object sender, EventArgs e)
		{
			// Prompts for a rating only when no prescription failed, as recorded while RxListView
			// was built.
			if(IncrementRatingCounter)
				RateApp.ManageRating();

			NavController.GoHome();
		}

		/// <summary>
		/// Builds a new view on each read: three body paragraphs, each followed by an empty label
		/// as a spacer, inside a scroll view.
		/// </summary>
		public ScrollView MsInfoView
		{
			get
			{
				StackLayout msInfoView = new StackLayout();

				Label p1 = new Label() { Text = AppResources.Get("MedSyncInfo_Body1") };
				Label sp1 = new Label() { Text = "" };
				Label p2 = new Label() { Text = AppResources.Get("MedSyncInfo_Body2") };
				Label sp2 = new Label() { Text = "" };
				Label p3 = new Label() { Text = AppResources.Get("MedSyncInfo_Body3") };
				Label sp3 = new Label() { Text = "" };

				msInfoView.Children.Add(p1);
				msInfoView.Children.Add(sp1);
				msInfoView.Children.Add(p2);
				msInfoView.Children.Add(sp2);
				msInfoView.Children.Add(p3);
				msInfoView.Children.Add(sp3);

				ScrollView msScrollView = new ScrollView()
				{
					Content = msInfoView
				};

				return msScrollView;
			}
		}

		private async void MedSync_Clicked(object sender, EventArgs e)
		{
			await ShowActivityIndicator(async () => 
			{
				var result = await ShowDialog(AppResources.Get("MedSyncInfo_Title"), MsInfoView, AppResources.Get("MedSyncInfo_Yes"), AppResources.Get("MedSyncInfo_Cancel"));
				if (result)
				{
					Analytics.LogInfo("Modal_medsync_yes", "Medsync Interest Clicked");
					// A non-empty return is treated as an error: it is shown and the user is sent
					// home; on success the page stays open.
					string errMsg = await RefillController.MedSyncPostLead(RefillInfo.iBatchID);
					if (!string.IsNullOrEmpty(errMsg)) // something went wrong
					{
						await ShowAlert(AppResources.Get("MedSyncInfo_Title"), errMsg);
						NavController.GoHome();
					}
				}
				else
					Analytics.LogInfo("Modal_medsync_no", "Medsync Interest canceled");
			});
		}

		protected override async Task<bool> OnBackActionAsync()
		{
			// Back is handled by going home under the activity indicator, and the method reports
			// true to its caller.
			await ShowActivityIndicator(async () => 
			{ 
				NavController.GoHome();
				await Task.FromResult(true);
			});
			return true;
		}
	}
}
