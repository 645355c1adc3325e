/*
 * Shows a prescription's image at screen width and keeps the patient session timer in step with
 * the page: appearing resets it, and leaving stops it unless the exit came through the back
 * action.
 */
using TorvaNia.Base.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using TorvaNia.Base.Controllers;
using TorvaNia.RxWebApi;

namespace TorvaNia.Base.Views
{
	public partial class DrugImageReview : BasePage
	{
		/// <summary>
		/// Set only by the back action, so OnDisappearing can tell going back apart from other ways
		/// of leaving.
		/// </summary>
		private bool _backwardsClicked;
		private PatientSessionTimer PatientSessionTimer { get; set; }

		public DrugImageReview (PatientProfile prescription, PatientSessionTimer timer)
		{
            PatientSessionTimer = timer;
            _backwardsClicked = false;
            InitializeComponent ();

            TitleBar.TitleBarText = "Rx Image";
            DrugImage.WidthRequest = Screen.Width;
			// AspectFit scales the whole image to fit without cropping.
			DrugImage.Aspect = Aspect.AspectFit;
            DrugImage.Source = prescription.imageUrl;
		}

        protected override async Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
            {
                // Set before popping so the disappearance that follows leaves the timer running.
                _backwardsClicked = true;
                NavController.PopPage();
                await Task.FromResult(true);
            }, null, false);

            return true;
        }

        protected override void OnAppearing()
        {
            // Reset on every appearance, including a return to this page.
            PatientSessionTimer.ResetTimer();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            if (!_backwardsClicked)
            {
                PatientSessionTimer.StopTimer();
            }
            base.OnDisappearing();
        }
    }
}
