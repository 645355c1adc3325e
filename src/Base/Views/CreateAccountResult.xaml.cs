/*
 * Ends the account-creation flow with a page whose profile button validates the account under an
 * activity indicator and switches to the page that validation returns. The back action does the
 * same, and the add-patient button opens the add-patient page. The one-patient-per-account flag
 * hides add-patient and relabels the profile button.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaNia.Base.i18n;
using System.Threading.Tasks;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Services;
namespace TorvaNia.Base.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]	
    public partial class CreateAccountResult:BasePage
    {
        /// <summary>
        /// These properties are bound from the page's XAML, because the constructor makes the page
        /// its own binding context.
        /// </summary>
        public bool IsShowAddPatient => !Features.IsOnePatientPerAccount;
        public string ProfileBtnLabel => Features.IsOnePatientPerAccount ? AppResources.Get("AccountResult_ViewPrescriptionsBtn") : AppResources.Get("AccountResult_ViewPatientsBtn");
        
        public CreateAccountResult()
        {
			Content.BindingContext = this;
			InitializeComponent();
			TitleBar.TitleBarText = AppResources.Get("CreateAccount_Title");
        }

        async void ViewProfile_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
			{
				var page = await AccountController.Validate();

				NavController.SwitchPage(page, true, 1);
			});
        }

        void AddPatient_Clicked(object sender, EventArgs e)
        {
            NavController.SwitchPage(AccountController.ShowAddPatient(), true, 1);
        }

        protected override async Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
			{
				var page = await AccountController.Validate();

				NavController.SwitchPage(page, false, 1);
			});

            return true;
        }
    }
}
