/*
 * Screen for requesting a password recovery by user name or email. Send validates the two fields,
 * submits one of them through AccountController, shows the returned text in an alert and then
 * switches to the page that AccountController.Validate(false) yields. Cancel and the back action
 * switch to that same page without submitting, passing false where Send passes true. Each handler
 * runs its work inside ShowActivityIndicator.
 */
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SynoLinRecoverPassword : BasePage
    {
        public double LabelWidth => 90d;

        public SynoLinRecoverPassword()
        {
            Content.BindingContext = this;
            InitializeComponent();

            TitleBar.TitleBarText = i18n.AppResources.Get("SynoLin_RecoverPassword_Title");
        }

        async void Send_Clicked(Object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () => {

                // Validate data.
                if (string.IsNullOrEmpty(UserName.Text) && string.IsNullOrEmpty(Email.Text))
                {
                    await ShowAlertAsync(i18n.AppResources.Get("SynoLin_RecoverPassword_AlertTitle"), i18n.AppResources.Get("RecoverPassword_NoInfo"));
                    return;
                }
                // A non-empty email is checked even when a user name is also given, so an invalid
                // email blocks sending even though only the user name would be used.
                if (!string.IsNullOrEmpty(Email.Text) && !Validator.Instance.Email.IsValid(Email.Text))
                {
                    await ShowAlertAsync(i18n.AppResources.Get("SynoLin_RecoverPassword_AlertTitle"), i18n.AppResources.Get("Label_InvalidEmail"));
                    return;
                }

                // User name takes priority: with both fields filled, only the user name is
                // submitted.
                string searchData = string.IsNullOrEmpty(UserName.Text) ? Email.Text : UserName.Text;

                string resultData = await AccountController.SubmitSynoLinRecoverPassword(searchData);

                // The alert text is the localized success message, a space, then whatever the
                // controller returned.
                await ShowAlertAsync(i18n.AppResources.Get("SynoLin_RecoverPassword_AlertTitle"), string.Format("{0} {1}", i18n.AppResources.Get("SynoLin_RecoverPassword_Success"), resultData));

                // Return to Login.
                NavController.SwitchPage(await AccountController.Validate(false), true, 1);

            }, i18n.AppResources.Get("SynoLin_RecoverPassword_AlertTitle"), false);
        }

        async void Cancel_Clicked(Object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () => {

                NavController.SwitchPage(await AccountController.Validate(false), false, 1);

            }, null, false);
        }

        /// <summary>
        /// Runs the same navigation as Cancel and always returns true.
        /// </summary>
        protected override async Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () => {

                NavController.SwitchPage(await AccountController.Validate(false), false, 1);

            }, null, false);

            return true;
        }
    }
}
