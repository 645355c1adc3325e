/*
 * A debug page for switching the API environment and proxy setting and for triggering test
 * crashes. The constructor resolves the URL for the current production level into ActiveAPI, makes
 * the page its own binding context and restores the proxy checkbox from a stored app property.
 * Each environment button asks for confirmation, writes the new level to both the RxWebApi static
 * and AppConfigs, calls UpdateUrls on the shared WebApi, then sets the label text. Toggling the
 * proxy checkbox stores the flag and also calls UpdateUrls.
 */
using System;
using System.Threading.Tasks;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Services;
using TorvaNia.Configs;
using TorvaNia.RxWebApi;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views
{
	public partial class DebugScreen : BasePage
	{
		/// <summary>
		/// Resolved once for the type and shared by every DebugScreen; falls back to the mockup
		/// when DependencyService returns null.
		/// </summary>
		static IWebApi WebApi = DependencyService.Get<IWebApi>() ?? new RxWebApi.Mockup.WebApiMockup();
		public string ActiveAPI { get; set; }

		public DebugScreen()
		{
			// Runs before BindingContext and InitializeComponent so ActiveAPI is set when bindings
			// first read it; ActiveAPI raises no change notification, so the click handlers write
			// ActiveAPIUrl.Text directly instead.
			SetupAPILabel();
			BindingContext = this;
			InitializeComponent();
			TitleBar.TitleBarText = "API Debug";

			UseProxyCheckbox.Checked = MiscUtils.GetAppBoolProperty("UseProxy");
		}

		protected void SetupAPILabel()
		{
			switch (AppConfigs.ProductionLevel)
			{
				case ApiProductionLevel.Production:
					ActiveAPI = AppConfigs.ProductionUrl;
					break;
				case ApiProductionLevel.Staging:
					ActiveAPI = AppConfigs.StagingUrl;
					break;
				case ApiProductionLevel.Debug:
					ActiveAPI = AppConfigs.DebugUrl;
					break;
				// Any level outside the three listed cases shows the production URL.
				default:
					ActiveAPI = AppConfigs.ProductionUrl;
					break;
			}
		}

		protected override async Task<bool> OnBackActionAsync()
		{
			await ShowActivityIndicator(async () =>
			{
				await SettingsController.BackBtnClicked(SettingsPages.SMSLink);
			});

			// Returns true once the navigation inside the activity indicator has completed.
			return true;
		}

		private async void Production_Clicked(object sender, EventArgs e)
		{
			bool shouldChange = await ShowDialog("Update API", "Confirm you want to use the Production API", "Change", "Cancel");
			if (shouldChange)
			{
				int intLevel = (int)ApiProductionLevel.Production;

				// UpdateUrls is called only after both level stores hold the new value.
				TorvaNia.RxWebApi.WebApi.ProductionLevel = (ApiProductionLevel)intLevel;
				AppConfigs.ProductionLevel = (ApiProductionLevel)intLevel;

				WebApi.UpdateUrls();
				ActiveAPIUrl.Text = AppConfigs.ProductionUrl;
			}
		}

		private async void Staging_Clicked(object sender, EventArgs e)
		{
			bool shouldChange = await ShowDialog("Update API", "Confirm you want to use the Staging API", "Change", "Cancel");
			if (shouldChange)
			{
				int intLevel = (int)ApiProductionLevel.Staging;

				TorvaNia.RxWebApi.WebApi.ProductionLevel = (ApiProductionLevel)intLevel;
				AppConfigs.ProductionLevel = (ApiProductionLevel)intLevel;

				WebApi.UpdateUrls();
				ActiveAPIUrl.Text = AppConfigs.StagingUrl;
			}
		}

		private async void Debug_Clicked(object sender, EventArgs e)
		{
			bool shouldChange = await ShowDialog("Update API", "Confirm you want to use the Debug API", "Change", "Cancel");
			if (shouldChange)
			{
				int intLevel = (int)ApiProductionLevel.Debug;

				TorvaNia.RxWebApi.WebApi.ProductionLevel = (ApiProductionLevel)intLevel;
				AppConfigs.ProductionLevel = (ApiProductionLevel)intLevel;

				WebApi.UpdateUrls();
				ActiveAPIUrl.Text = AppConfigs.DebugUrl;
			}
		}

		private async void Crash_Clicked(object sender, EventArgs e)
		{
			Random random = new System.Random();
			// Next(4) yields 0 to 3: 1 picks test 1, 2 picks test 2, and 0 or 3 pick divide by
			// zero, so test 3 comes up half the time.
			int randomTest = random.Next(4);
			if (randomTest == 1)
			{
				bool shouldChange = await ShowDialog("Crash Test", "Test 1: Crashlytics built-in crash test", "Crash", "Cancel");
				if (shouldChange)
				{
					// Thrown after an await in an async void handler, this reaches no caller and
					// surfaces as an unhandled exception.
					throw new Exception("Try to crash the app");
				}
			}
			else if (randomTest == 2)
			{
				bool shouldChange = await ShowDialog("Crash Test", "Test 2: throw an unhandled exception", "Crash", "Cancel");
				if (shouldChange)
				{
					throw new Exception("This is a test crash");
				}
			}
			else
			{
				bool shouldChange = await ShowDialog("Crash Test", "Test 3: Divide by zero", "Crash", "Cancel");
				if (shouldChange)
				{
					int badTest = 0;
					// Integer division by a zero variable throws DivideByZeroException at run
					// time.
					int crash = 1 / badTest;
				}
			}
		}

		async void OnUseProxy_ValueChanged(object source, EventArgs args)
		{
			// The cast throws InvalidCastException if the sender is not a UIControls.CheckBox.
			UIControls.CheckBox checkbox = (UIControls.CheckBox)source;
			if (checkbox.Checked)
			{
				MiscUtils.UpdateAppProperty("UseProxy", true);
			}
			else
			{
				MiscUtils.UpdateAppProperty("UseProxy", false);
			}
			// Called after the flag is stored, on both checked and unchecked.
			WebApi.UpdateUrls();
		}
	}
}
