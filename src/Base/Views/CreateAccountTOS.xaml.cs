/*
 * Runs the terms-of-service step of account creation and sets the localized title on each refresh.
 * Accepting marks the shared model as accepted and switches to the page the account controller
 * builds from it. Cancel and back both switch to the page that validation with false returns.
 * Every navigation runs inside the activity indicator.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorvaNia.Base.i18n;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Services;
using TorvaNia.Base.Models;

namespace TorvaNia.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateAccountTOS : BasePage
    {
        public CreateAccountModel Data { get; set; }

        public CreateAccountTOS(CreateAccountModel data)
        {
            Data = data;
            this.Content.BindingContext = this;

            InitializeComponent();

        }

        protected override void OnPageRefreshed()
        {
            base.OnPageRefreshed();

            TitleBar.TitleBarText = AppResources.Get("AccountTOS_Title");
        }

        private async void Accept_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                // Set before the controller call so that the page it builds receives the accepted
                // state.
                Data.IsAcceptedTOS = true;
                NavController.SwitchPage(await AccountController.CreateAccountControl(Data), true);

            });
        }

        private async void ViewTerms_Clicked(object sender, EventArgs e)
        {
            // With no terms URL, tapping does nothing and no dialog appears.
            if (!string.IsNullOrEmpty(HomeController.CompanyInfo.nvcTermsOfServiceURL))
            {
                string title = AppResources.Get("AccountTOS_AlertTitle");
                string message = AppResources.Get("AccountTOS_AlertDialogue");
                bool draw = await ShowDialog(title, message, AppResources.Get("Website_Alert_Yes"), AppResources.Get("Website_Alert_No"));
                // True only when the user picks the yes option, so declining leaves the app here.
                if (draw)
                {
                    NavController.OpenURL(HomeController.CompanyInfo.nvcTermsOfServiceURL);
                }
            }
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                NavController.SwitchPage(await AccountController.Validate(false));
            });
        }

        protected override async Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
            {
                NavController.SwitchPage(await AccountController.Validate(false));
            });

            // Reports the back action as handled once the page switch finishes.
            return true;
        }


    }
}
