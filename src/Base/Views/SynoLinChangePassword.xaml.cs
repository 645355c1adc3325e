/*
 * Shows a password-change page whose hint text comes from company settings or a fallback resource.
 * On send, it checks that all three fields are filled and that the new password equals its
 * confirmation, then submits the change, shows a success alert and goes home. Cancel and back both
 * re-run account validation and switch to the page that validation returns.
 */
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorvaNia.Base.Views
{
    public partial class SynoLinChangePassword : BasePage
    {
        public double LabelWidth
        {
            get
            {
                return 90;
            }
        }

        public SynoLinChangePassword(bool showCancelBtn)
        {
            Content.BindingContext = this;

            InitializeComponent();

            TitleBar.TitleBarText = AppResources.Get("SynoLin_ChangePassword_Title");

            // A null or empty company requirement falls back to the generic short restrictions
            // text.
            string instructions = HomeController.CompanyInfo.passwordRequirements;
            if (string.IsNullOrEmpty(instructions))
            {
                instructions = AppResources.Get("CreateAccount_PasswordRestrictionsShort");
            }
            PasswordInstructions.Text = instructions;

            // The same flag sets whether the cancel button shows and works and what is passed to
            // CanNavigateAway.
            CancelButton.IsVisible = showCancelBtn;
            CancelButton.IsEnabled = showCancelBtn;

            CanNavigateAway(showCancelBtn);
        }

        private async void Send_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                // Any blank field stops the send before the match check and the server call.
                if (string.IsNullOrEmpty(OldPassword.Text) || string.IsNullOrEmpty(Password.Text) || string.IsNullOrEmpty(PasswordConfirm.Text))
                {
                    await ShowAlertAsync(AppResources.Get("SynoLin_ChangePassword_AlertTitle"), AppResources.Get("RecoverPassword_NoInfo"));
                    return;
                }
                // The comparison is ordinal and case-sensitive, so "Abc" and "abc" count as a
                // mismatch.
                if (Password.Text != PasswordConfirm.Text)
                {
                    await ShowAlertAsync(AppResources.Get("SynoLin_ChangePassword_AlertTitle"), AppResources.Get("CreateAccount_PasswordNoMatch"));
                    return;
                }

                var response = await AccountController.SubmitSynoLinChangePassword(OldPassword.Text, Password.Text);

                await ShowAlertAsync(AppResources.Get("SynoLin_ChangePassword_AlertTitle"), AppResources.Get("SynoLin_ChangePassword_Success"));

                NavController.GoHome();
            }, AppResources.Get("SynoLin_ChangePassword_AlertTitle"), false);
        }
        
        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                NavController.SwitchPage(await AccountController.Validate(false), false);
            });
        }

        protected override async Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
            {
                // Runs the same validation-and-switch flow as the cancel button.
                NavController.SwitchPage(await AccountController.Validate(false), false);
            });
            return true;
        }
    }
}
