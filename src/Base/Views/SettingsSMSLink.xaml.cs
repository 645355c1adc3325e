/*
 * Lets the user link a phone number for SMS. The number is cleaned, validated and sent with the
 * account's user token to SettingsController.SetupSMSLink, and the app then returns to the main
 * Settings page. The page binds to itself, and its two SMS flags read and write entries in the
 * Settings dictionary of the account model taken from AccountController.UserInfo. A
 * session-timeout response code logs the user out instead. Back and Cancel both hand navigation to
 * the settings controller, and two links open the terms or privacy URL after a yes/no prompt.
 */
using System;
using TorvaNia.Base.UIControls;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;
using System.Threading.Tasks;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaNia.RxWebApi;
using TorvaNia.Base.Models;

namespace TorvaNia.Base.Views
{
    public partial class SettingsSMSLink : BasePage
    {
        //- Api Models
        public UserAccount Model { get; set; }
        public bool SMSEnabled
        {
            get
            {
                // Yields false when the model, its settings or the key is missing; otherwise the
                // stored value is read through SafeConvert.ToBool.
                return Model != null && Model.Settings != null ? Model.Settings.ContainsKey("smsenabled") ? SafeConvert.ToBool(Model.Settings["smsenabled"]) : false : false;
            }
            // Stores 1 or 0 rather than a bool, and does nothing when there is no model or
            // settings dictionary.
            set { if (Model != null && Model.Settings != null) Model.Settings["smsenabled"] = value ? 1 : 0; }
        }

        public bool SMSConfirmed
        {
            get
            {
                return Model != null && Model.Settings != null ? Model.Settings.ContainsKey("smsconfirmed") ? SafeConvert.ToBool(Model.Settings["smsconfirmed"]) : false : false;
            }
            set
            {
                if (Model != null && Model.Settings != null)
                    Model.Settings["smsconfirmed"] = value ? 1 : 0;
            }
        }

        public SettingsSMSLink()
        {
            // Model is assigned before the binding context and InitializeComponent so that the
            // XAML bindings see the account's values from the start.
            Model         = AccountController.UserInfo;
            this.BindingContext = this;
            InitializeComponent();
            // TitleBar is created by InitializeComponent, so this must come after it.
            TitleBar.TitleBarText = "SMS";
        }

        protected override async Task<bool> OnBackActionAsync()
        {
            await this.ShowActivityIndicator( async () =>
            {
                await SettingsController.BackBtnClicked(SettingsPages.SMSLink);
            });
            return true;
        }
        /// <summary>
        /// Event handler for the Update button
        /// </summary>
        private async void OnContinue_Clicked(object source, EventArgs args)
        {
            //-Validate and save the information on this form
            await this.ShowActivityIndicator(async () =>
            {
                //-------------------------------
                //-Determine if this is editable
                //-------------------------------
                string missingItems = GetMissingItems();
                // GetMissingItems always starts with this header, so equal lengths mean nothing
                // was appended. For example, a 30-character header stays at 30 when the phone box
                // has text, and grows once a missing-field line is added.
                if (missingItems.Length == AppResources.Get("Label_MissingRequiredInformation").Length)
                {
                    // Validation runs on the cleaned number, and that cleaned value is what gets
                    // sent.
                    string phone = Validator.Instance.PhoneNumber.Clean(SMSPhoneTextBox.Text);
                    if (!Validator.Instance.PhoneNumber.IsValid(phone))
                    {
                        await ShowAlertAsync(AppResources.Get("Settings_SMSAlert"), AppResources.Get("Label_InvalidPhone"));
                        return;
                    }
                    
                    //-Get the data from the interface
                    var responce =  await SettingsController.SetupSMSLink(Model.idUserToken,phone);
                    // Code -122 is treated as an expired session: the user sees an alert and is
                    // sent to the page returned by Logout(true), and the SMS flags are left
                    // unchanged.
                    if (responce.errorCode == -122)
                    {
                        await ShowAlertAsync("Session timed out.", "Please log back in.", null, TextAlignment.Center);
                        NavController.SwitchPage(AccountController.Logout(true), true);
                        return;
                    }
                    else if (responce.error)
                    {
                        // Throwing here leaves the flags unchanged and skips the page switch.
                        throw new UserException(AppResources.Get("Settings_SMSAlert"), responce.errorMessage);
                    }
                    else if (responce.success)
                    {
                        // A successful response can still carry a message, which is shown before
                        // continuing.
                        if (!String.IsNullOrEmpty(responce.errorMessage))
                            await ShowAlertAsync(AppResources.Get("Settings_SMSAlert"), $"{responce.errorMessage}");
                    }
                    // Reached for any response that is neither -122 nor an error, even when
                    // success is false. SMS is marked enabled but not yet confirmed.
                    SMSEnabled = true;
                    SMSConfirmed = false;

                    NavController.SwitchPage(new Settings(), true);
                }
                else
                {
                    await ShowAlertAsync(AppResources.Get("Settings_SMSAlert"), missingItems);
                }
            }, AppResources.Get("Settings_SMSAlert"));
        }

        private async void OnCancel_Clicked(object source, EventArgs args)
        {
            // Same controller call as the back action, but without the activity indicator.
            await SettingsController.BackBtnClicked(SettingsPages.SMSLink);
        }
        private async void ViewTerms_Clicked(object sender, EventArgs e)
        {
            // Does nothing when no terms URL is set. Otherwise the URL opens only if the user
            // answers yes.
            if (!String.IsNullOrEmpty(HomeController.CompanyInfo.nvcTermsOfServiceURL))
            {
                string title = AppResources.Get("AccountTOS_AlertTitle");
                string message = AppResources.Get("AccountTOS_AlertDialogue");
                bool result = await ShowDialog(title, message, AppResources.Get("Website_Alert_Yes"), AppResources.Get("Website_Alert_No"));
                if (result)
                {
                    NavController.OpenURL(HomeController.CompanyInfo.nvcTermsOfServiceURL);
                }

            }

        }

        private async void ViewPrivacy_Clicked(object sender, EventArgs e)
        {
            // Same flow as the terms link, using the privacy policy URL.
            if (!String.IsNullOrEmpty(HomeController.CompanyInfo.nvcPrivacyPolicyURL))
            {
                string title = AppResources.Get("Privacy_AlertTitle");
                string message = AppResources.Get("Privacy_AlertDialogue");
                bool result = await ShowDialog(title, message, AppResources.Get("Website_Alert_Yes"), AppResources.Get("Website_Alert_No"));
                if (result)
                {
                    NavController.OpenURL(HomeController.CompanyInfo.nvcPrivacyPolicyURL);
                }

            }

        }
        #region Private Methods
        /// <summary>
        /// Create a comma seperated list of items they did not fill out properly.
        /// </summary>
        /// <returns>A comma seperated list of items</returns>
        private string GetMissingItems()
        {
            // Only the phone box is checked. When it is empty, a newline and " - " followed by its
            // label are added to the header.
            string list = AppResources.Get("Label_MissingRequiredInformation");
            //-Check if the Patient is null
            if (String.IsNullOrEmpty(SMSPhoneTextBox.Text))
                list += $"\n - {SMSPhoneTextBox.LabelText}";

            //-Return the list
            return list;
        }
        #endregion
    }//-End of View
}//-End of Namespace
