/*
 * Confirmation page for a submitted transfer that keeps the user from navigating away, can replace
 * its reason text, and on continue runs the rating prompt before going home.
 */
using System;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views
{
    public partial class TransferSubmitted : BasePage
    {
        public TransferSubmitted(TransferModel data, string specialMessage = "")
        {
			TitleBar.TitleBarText = "Transfer Rx";
            CanNavigateAway(false);
            InitializeComponent();
            // A null or empty message leaves the reason text as the markup set it.
            if (!string.IsNullOrEmpty(specialMessage))
            {
                ReasonText.Text = specialMessage;
            }
        }
		void Continue_Clicked(object sender, EventArgs e)
		{
			// The rating step runs before the page leaves for home.
			RateApp.ManageRating();
			NavController.GoHome();
		}
    }
}
