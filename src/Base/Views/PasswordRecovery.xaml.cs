/*
 * Code-behind for a password recovery page. Send_Clicked checks the form's fields in a fixed
 * order, stops at the first failure with an alert, and only then submits the reset through
 * AccountController. Send, Cancel and the back action each run inside ShowActivityIndicator and
 * end by switching to the page that AccountController.Validate(false) returns.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.UIControls;

namespace TorvaNia.Base.Views
{
    public partial class PasswordRecovery : BasePage
    {
        /// <summary>
        /// Fixed width of 90 for bindings. It resolves against this page because the page is set as
        /// the binding context below.
        /// </summary>
        public double LabelWidth { get { return 90d; } }

        public PasswordRecovery()
        {
            // Bindings in the content look up their properties on this page instance, such as
            // LabelWidth.
            Content.BindingContext = this;
            InitializeComponent();
            TitleBar.TitleBarText = AppResources.Get("RecoverPassword_Title");
        }

        #region event handlers

        /// <summary>
        /// Checks run in order: required fields, email, phone, zip, then password match. Each
        /// failure shows an alert under the same title and returns before the server is called.
        /// </summary>
        async void Send_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                // Are all required fields filled?
                if (String.IsNullOrEmpty(UserName.Text) ||
                    String.IsNullOrEmpty(LastName.Text) ||
                    String.IsNullOrEmpty(Email.Text) ||
                    String.IsNullOrEmpty(Phone.Text) ||
                    String.IsNullOrEmpty(ZipCode.Text) ||
                    String.IsNullOrEmpty(Password.Text) ||
                    String.IsNullOrEmpty(PasswordConfirm.Text))
                {
                    await ShowAlertAsync(AppResources.Get("RecoverPassword_AlertTitle"), AppResources.Get("RecoverPassword_NoInfo"), null, TextAlignment.Center);
                    return;
                }

                // valid email?
                if (!Validator.Instance.Email.IsValid(Email.Text))
                {
                    await ShowAlertAsync(AppResources.Get("RecoverPassword_AlertTitle"), AppResources.Get("Label_InvalidEmail"), null, TextAlignment.Center);
                    return;
                }

                // valid phone?
                string phone = Validator.Instance.PhoneNumber.Clean(Phone.Text);
                // The phone number is cleaned before it is validated. The cleaned value, not
                // Phone.Text, is what gets submitted.
                if (!Validator.Instance.PhoneNumber.IsValid(phone))
                {
                    await ShowAlertAsync(AppResources.Get("RecoverPassword_AlertTitle"), AppResources.Get("Label_InvalidPhone"), null, TextAlignment.Center);
                    return;
                }

                // valid zip?
                if (!Validator.Instance.ZipCode.IsValid(ZipCode.Text))
                {
                    await ShowAlertAsync(AppResources.Get("RecoverPassword_AlertTitle"), AppResources.Get("Label_InvalidZipCode"), null, TextAlignment.Center);
                    return;
                }

                // check to see if passwords match
                if (Password.Text != PasswordConfirm.Text)
                {
                    await ShowAlertAsync(AppResources.Get("RecoverPassword_AlertTitle"), AppResources.Get("CreateAccount_PasswordNoMatch"), null, TextAlignment.Center);
                    return;
                }

                // check server
                string resetToken = await AccountController.SubmitPasswordReset(UserName.Text, Email.Text, LastName.Text, phone, ZipCode.Text, Password.Text);

                // success!
                await ShowAlertAsync(AppResources.Get("RecoverPassword_AlertTitle"), AppResources.Get("RecoverPassword_Success"), null, TextAlignment.Center);
                // This runs only after SubmitPasswordReset has returned and the success alert has
                // been awaited. Send passes true as the second argument, where Cancel and back
                // pass false.
                NavController.SwitchPage(await AccountController.Validate(false), true, 1);
            }, AppResources.Get("RecoverPassword_AlertTitle"));
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                // Leaves without validating or submitting anything typed into the form.
                NavController.SwitchPage(await AccountController.Validate(false), false, 1);
            });
        }

        protected override async Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
            {
                NavController.SwitchPage(await AccountController.Validate(false), false, 1);
            });
            // Returns true once the navigation inside the activity indicator has been awaited.
            return true;
        }

        #endregion
    }
}
