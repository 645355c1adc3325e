/*
 * Shows a full-screen web page below a titled bar and, on back navigation, goes to the home screen
 * while an activity indicator is shown.
 */
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Services;
using TorvaNia.Base.UIControls;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorvaNia.Base.Views
{
	public partial class HealthLibraryWebview : BasePage
	{
		public HealthLibraryWebview()
		{
			InitializeComponent();

			TitleBar.TitleBarText = "Health Library";

			// Height is the screen height less the title bar, so the page fills the space under
			// the bar.
			WebView webView = new CustomWebView
			{
				Source = "http://m.medlineplus.gov",
				HeightRequest = Screen.Height - Screen.TitleBarHeight,
				WidthRequest = Screen.Width,
			};

			mainView.Children.Add(webView);
		}

		protected async override Task<bool> OnBackActionAsync()
		{
			await ShowActivityIndicator(async () =>
			{
				NavController.GoHome();
				// Awaits an already-finished task because the navigation call is not awaited.
				await Task.FromResult(true);
			});

			return true;
		}
	}
}
