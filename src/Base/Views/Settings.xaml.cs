/*
 * Drives the settings screen and acts as its own binding source. The constructor reads the current
 * account and company info and derives the visibility flags and text that the layout binds to.
 * Only then does it set BindingContext and build the components. SMS state lives in the account's
 * Settings dictionary as 1/0 values and is read and written through SMSEnabled and SMSConfirmed,
 * which OnAppearing and the SMS checkbox handler use to keep the checkbox and the pending label in
 * step. Other handlers update push, fingerprint and SMS preferences or switch pages, and repeated
 * taps on the version label lead to a debug screen.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;
using TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Configs;
using TorvaNia.RxWebApi;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views
{
    public partial class Settings : BasePage
    {
        /// <summary>
        /// Taken from AccountController.UserInfo; the page treats null as logged out, and the SMS
        /// properties then read false and ignore writes.
        /// </summary>
        public UserAccount Model { get; set; }
        public bool IsLoggedIn { get; set; }
        /// <summary>
        /// Kept separate from IsLoggedIn because a special patient profile sets both to false,
        /// hiding logged-in-only and logged-out-only content alike.
        /// </summary>
        public bool NotLoggedIn { get; set; }

        public bool IsLoggedInRxSMS { get; set; }
        /// <summary>
        /// Set to 30 when the Rx SMS row applies and 0 otherwise.
        /// </summary>
        public int BindingHeight { get; set; }

        public bool ContainsHipaa { get; set; }
        public bool ContainsSupportNumber { get; set; }
        public bool ContainsSupportNumberPrompt { get; set; }
        public bool ContainsFeedbackEmail { get; set; }
        public bool EnabledHealthSMS { get; set; }

        public bool IsShowChangePasswordButton { get; set; }
        public bool IsShowResetPasswordButton { get; set; }
        public bool IsShowContactUs { get; set; }
        public bool IsShowPatientPrivacyCallButton { get; set; }
        public bool IsShowNotificationsSection { get; set; }

        public string PatientPrivacyNumber { get; set; }
        public string SupportNumberPrompt { get; set; }

        /// <summary>
        /// Holds the token of the last push token whose platform is one of the two UAChannel
        /// values, or stays null if none matches.
        /// </summary>
        public string UADisplayToken { get; set; }

        /// <summary>
        /// True when SMS has been turned on but not yet confirmed; drives SMSPendingLabel.
        /// </summary>
        public bool IsPending
        {
            get
            {
                return SMSEnabled && !SMSConfirmed;
            }
        }

        public bool IsNotPending
        {
            get
            {
                return !IsPending;
            }
        }
        /// <summary>
        /// Backed by the "smsenabled" entry of the account settings, stored as 1 or 0. A missing
        /// model, dictionary or entry reads as false, and a set with no dictionary is dropped
        /// without effect.
        /// </summary>
        public bool SMSEnabled
        {
            get
            {
                if (Model?.Settings == null || !Model.Settings.ContainsKey("smsenabled"))
                {
                    return false;
                }
                return SafeConvert.ToBool(Model.Settings["smsenabled"]);
            }
            set
            {
                if (Model?.Settings == null) { return; }
                Model.Settings["smsenabled"] = value ? 1 : 0;
            }
        }
        /// <summary>
        /// Same storage pattern as SMSEnabled, under the "smsconfirmed" key.
        /// </summary>
        public bool SMSConfirmed
        {
            get
            {
                if (Model?.Settings == null || !Model.Settings.ContainsKey("smsconfirmed"))
                {
                    return false;
                }
                return SafeConvert.ToBool(Model.Settings["smsconfirmed"]);
            }
            set
            {
                if (Model?.Settings == null) { return; }
                Model.Settings["smsconfirmed"] = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Counts taps on the version label for the debug-screen gesture; reset only when the page
        /// is constructed.
        /// </summary>
        private int TapsOnVersion { get; set; }

        public string PatientPrivacyLabel
        {
            get
            {
                // A lookup that returns the key itself is treated as untranslated, and the English
                // text is used instead.
                return AppText.Get("Settings_PatientPrivacyLabel") != "Settings_PatientPrivacyLabel" ? AppText.Get("Settings_PatientPrivacyLabel") : "Patient Privacy";
            }
        }
        public string PatientPrivacyMessage { get; set; }

        public Settings()
        {
            // init ViewModel
            Model = AccountController.UserInfo;
            // These values are computed before BindingContext and InitializeComponent further
            // down; the auto-properties raise no change notification of their own, so bindings see
            // the values as set here.
            IsLoggedIn = (Model != null);
            NotLoggedIn = !IsLoggedIn;
            // Rx SMS needs both a session and the company flag, e.g. a logged-in user with
            // bRxNotifications false gets no Rx row and a BindingHeight of 0.
            IsLoggedInRxSMS = IsLoggedIn && HomeController.CompanyInfo.bRxNotifications;

            ContainsHipaa = !string.IsNullOrEmpty(HomeController.CompanyInfo.hipaaUrl);
            ContainsSupportNumber = !string.IsNullOrEmpty(HomeController.CompanyInfo.supportNumber);
            ContainsFeedbackEmail = !string.IsNullOrEmpty(HomeController.CompanyInfo.feedbackEmail);
            ContainsSupportNumberPrompt = !string.IsNullOrEmpty(HomeController.CompanyInfo.supportNumberPrompt);

            EnabledHealthSMS = HomeController.CompanyInfo.bHealthNotifications;
            // The section shows if either health SMS or Rx SMS applies, so a logged-out user still
            // sees it when health notifications are on.
            IsShowNotificationsSection = EnabledHealthSMS || IsLoggedInRxSMS;

            IsShowContactUs = ContainsSupportNumber || ContainsFeedbackEmail;
            SupportNumberPrompt = HomeController.CompanyInfo.supportNumberPrompt;

            // Patient Privacy
            IsShowPatientPrivacyCallButton = false;
            // Runs before the special-profile override, so the privacy message and call button do
            // not depend on login state.
            SetupPatientPrivacy();

            // A special patient profile hides both logged-in and logged-out content;
            // IsLoggedInRxSMS was already computed above and is not reset here.
            if (AppConfigs.IsSpecialPatientProfile)
            {
                IsLoggedIn = false;
                NotLoggedIn = false;
            }

            // SynoLin builds offer change password and all other builds offer reset; both require
            // a logged-in, non-special profile.
            IsShowChangePasswordButton = IsLoggedIn && AppConfigs.IsSynoLin;
            // Computed after the special-profile override, so that profile never shows either
            // password button.
            IsShowResetPasswordButton = IsLoggedIn && !AppConfigs.IsSynoLin;


            if(AppConfigs.EnableUrbanAirship)
            {
                PushHandler.RefreshUrbanAirshipToken();
            }

          

            // Each matching token overwrites UADisplayToken, so with several matches the last one
            // enumerated is displayed.
            foreach (var pushToken in PushHandler.PushTokens)
            {
                if (pushToken.vcPlatform == "UAChannel_android" || pushToken.vcPlatform == "UAChannel_iOS")
                {
                    SetupUATokenDisplay(pushToken);
                }
            }

            BindingHeight = IsLoggedInRxSMS ? 30 : 0;

            BindingContext = this;
            InitializeComponent();

            TitleBar.TitleBarText = "Settings";
            DisplayVersionLabel.Text = new AppText().DisplayVersion;

            // The biometric label, view and divider are hidden together when biometrics are
            // disabled in config or the special profile is active.
            if (!AppConfigs.IsBiometricsEnabled|| AppConfigs.IsSpecialPatientProfile)
            {
                BiometricLabel.IsVisible = false;
                FingerprintView.IsVisible = false;
                BiometricDivider.IsVisible = false;
            }

            // Initial checkbox states come from the stored settings that the ValueChanged handlers
            // below write back to.
            ReceivePush.Checked = PushHandler.PushNotificationsEnabled;
            ReceiveSMS.Checked = SMSEnabled;

            EnableFingerprint.Checked = SessionSettings.UseFingerPrint;

            TapsOnVersion = 0;

            // The recognizer is attached in code so that taps on the version label reach
            // Version_Clicked.
            TapGestureRecognizer tge = new TapGestureRecognizer();
            DisplayVersionLabel.GestureRecognizers.Add(tge);
            tge.Tapped += Version_Clicked;
        }

        protected void SetupUATokenDisplay(PushToken pt)
        {
            UADisplayToken = pt.vcToken;
        }


        
        /// <summary>
        /// Picks the number for the privacy call: the company's raw support number first, otherwise
        /// the pharmacy phone of the store stored as JSON under the "selectStore" application
        /// property. The call-button flag becomes true as soon as either source exists, even if the
        /// number later fails to parse.
        /// </summary>
        protected void SetupPatientPrivacy()
        {
            // The "." default does not parse as a number, so with no source PatientPrivacyNumber
            // stays unset and the message simply ends with a period.
            string pharmPrivacyPhone = ".";
            long numberOut;

            if (!string.IsNullOrEmpty(HomeController.CompanyInfo.supportNumberRaw))
            {
                pharmPrivacyPhone = HomeController.CompanyInfo.supportNumberRaw;
                IsShowPatientPrivacyCallButton = true;
            }
            else if (Xamarin.Forms.Application.Current.Properties.ContainsKey("selectStore"))
            {
                var storeInfo = Xamarin.Forms.Application.Current.Properties["selectStore"].ToString();
                var storeObj = JsonConvert.DeserializeObject<CompanyStore>(storeInfo);
                pharmPrivacyPhone = storeObj.vcPharmacyPhone;
                IsShowPatientPrivacyCallButton = true;
            }


            string formatted = ".";
            // Only a value that parses as a long sets PatientPrivacyNumber, which
            // PatientPrivacy_Clicked then offers to dial.
            if (long.TryParse(pharmPrivacyPhone, out numberOut))
            {
                PatientPrivacyNumber = pharmPrivacyPhone;
                // Eleven digits, e.g. 12345678901, format as "1 (234) 567-8901", and ten digits,
                // e.g. 2345678901, as "(234) 567-8901". Other lengths keep the number callable but
                // leave it out of the text.
                if (pharmPrivacyPhone.Length == 11)
                {
                    formatted = " at " + String.Format("{0:# (###) ###-####}", numberOut);
                }
                else if (pharmPrivacyPhone.Length == 10)
                {
                    formatted = " at " + String.Format("{0:(###) ###-####}", numberOut);
                }
            }

            // The suffix fills {0}, giving either "...call the pharmacy at (234) 567-8901" or
            // "...call the pharmacy.".
            PatientPrivacyMessage = String.Format("The mobile and web applications offer the ability to create an account and access prescription history. Additionally, users can create access to family member history. This requires the family member to explicitly authorize access by providing a PIN for the primary user to unlock records. Primary users may add and delete family accounts when logged in to the primary account. Family members that previously authorized a primary user access to their records may revoke that access by calling the pharmacy. Family members added as minors automatically have their access revoked on their 18th birthday. For more information or to request that authorization be revoked, call the pharmacy{0}", formatted);
        }

        /// <summary>
        /// Goes home under the activity indicator and returns true once that navigation has been
        /// requested.
        /// </summary>
        protected override async Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
            {
                NavController.GoHome();
                await Task.FromResult(true);
                return;
            });

            return true;
        }

        private void OnPush_ValueChanged(object source, EventArgs args)
        {
            var checkbox = (Base.UIControls.CheckBox)source;
            // Writes straight through to the push handler, with no confirmation or rollback on
            // this toggle.
            PushHandler.PushNotificationsEnabled = checkbox.Checked;
        }

        private async void OnFingerprint_ValueChanged(object source, EventArgs args)
        {
            var checkbox = (Base.UIControls.CheckBox)source;

            SessionSettings.UseFingerPrint = checkbox.Checked;

            // clear out the temp values
            if (!checkbox.Checked)
            {
                // Stored credentials use brand-prefixed keys; each key is read and is removed only
                // when it holds a non-empty value.
                var storedUsernameKey = $"{AppText.Get("BrandName")}_torvania_username";
                var storedUsernameValue = await SecureStorage.GetAsync(storedUsernameKey);
                if (!string.IsNullOrEmpty(storedUsernameValue))
                {
                    SecureStorage.Remove(storedUsernameKey);
                }

                var storedPasswordKey = $"{AppText.Get("BrandName")}_torvania_pw";
                var storedPasswordValue = await SecureStorage.GetAsync(storedPasswordKey);
                if (!string.IsNullOrEmpty(storedPasswordValue))
                {
                    SecureStorage.Remove(storedPasswordKey);
                }

                SessionSettings.UseFingerPrint = false;
            }
        }

        protected override void OnAppearing()
        {
            // Re-syncs the checkbox and pending label each time the page appears, so they reflect
            // the model's current SMS settings.
            ReceiveSMS.Checked = SMSEnabled;
            SMSPendingLabel.IsVisible = IsPending;
            base.OnAppearing();
        }

        private async void OnSMS_ValueChanged(object source, EventArgs args)
        {
            var checkbox = (Base.UIControls.CheckBox)source;
            var newValue = checkbox.Checked;

            // Turning SMS on only starts the link flow and leaves the model unchanged, so the last
            // line sets the checkbox back to the stored value.
            if (newValue)
            {
                SettingsController.InitSMSLink();
            }
            else
            {
                // Turning SMS off needs confirmation; on cancel nothing changes and the checkbox
                // returns to the still-enabled stored value.
                var result =
                        await ShowDialog(
                          AppResources.Get("Settings_SMS_Optout_Title"),
                          AppResources.Get("Settings_SMS_Optout_Text"),
                          AppResources.Get("Btn_Confirm"),
                          AppResources.Get("Btn_Cancel")
                        );
                if (result)
                {

                    await ShowActivityIndicator(async () =>
                    {
                        var disableSMSResult = await SettingsController.DisableSMSLink(Model.idUserToken, Model.Phone);
                        // Error code -122 is handled by alerting the user and switching to the
                        // page returned by a logout that shows login, without touching the SMS
                        // settings.
                        if (disableSMSResult.errorCode == -122)
                        {
                            await ShowAlertAsync("Session timed out.", "Please log back in.");
                            NavController.SwitchPage(AccountController.Logout(showLogin : true, cancelLogin : false), true);
                            return;
                        }
                        else if (disableSMSResult.error)
                        {
                            // Any other error throws a UserException carrying the server message,
                            // which skips the settings update below.
                            throw new Models.UserException(AppResources.Get("Settings_SMSAlert"), disableSMSResult.errorMessage);
                        }

                        // A success can still carry a message, which is shown before the settings
                        // change.
                        if (disableSMSResult.success && !string.IsNullOrEmpty(disableSMSResult.errorMessage))
                        {
                            await ShowAlertAsync(AppResources.Get("Settings_SMSAlert"), disableSMSResult.errorMessage);
                        }

                        // Set new settings.
                        SMSEnabled = newValue;
                        // Disabling also clears confirmation, so enabling again later starts out
                        // pending.
                        SMSConfirmed = false;
                    }, AppResources.Get("Settings_SMSAlert"), true);
                }
            }
            // Runs after both branches, so the checkbox ends up mirroring the model rather than
            // the raw tap.
            SMSPendingLabel.IsVisible = IsPending;
            checkbox.Checked = SMSEnabled;
        }

        private void Feedback_Clicked(object sender, EventArgs e)
        {
            var returnValue = MiscUtils.LeaveFeedbackEmail();
        }

        private async void Login_Clicked(object sender, EventArgs e)
        {
            var switchPageModel = await AccountController.Validate();
            NavController.SwitchPage(switchPageModel, false);
        }

        private void SynoLin_ChangePassword_Clicked(object sender, EventArgs e)
        {
            Analytics.LogInfo("Button_Change_Password", "Change password clicked");
            var switchPageModel = AccountController.ShowSynoLinChangePassword();
            NavController.SwitchPage(switchPageModel);
        }

        private void ResetPassword_Clicked(object sender, EventArgs e)
        {
            Analytics.LogInfo("Button_Reset_Password", "Reset password clicked");
            var switchPageModel = AccountController.ShowPasswordReset();
            NavController.SwitchPage(switchPageModel);
        }

        private async void Privacy_Clicked(object sender, EventArgs e)
        {
            // Each of the three link handlers does nothing when its URL is empty and opens the URL
            // only after the user confirms the dialog.
            if (!string.IsNullOrEmpty(HomeController.CompanyInfo.nvcPrivacyPolicyURL))
            {
                var asktitle = AppResources.Get("Privacy_AlertTitle");
                var askmsg = AppResources.Get("Privacy_AlertDialogue");
                var result = await ShowDialog(asktitle, askmsg, AppResources.Get("Website_Alert_Yes"), AppResources.Get("Website_Alert_No"));
                if (result)
                {
                    NavController.OpenURL(HomeController.CompanyInfo.nvcPrivacyPolicyURL);
                }
            }
        }

        private async void HIPAA_Clicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(HomeController.CompanyInfo.hipaaUrl))
            {
                var asktitle = AppResources.Get("HIPAA_AlertTitle");
                var askmsg = AppResources.Get("HIPAA_AlertDialogue");
                var result = await ShowDialog(asktitle, askmsg, AppResources.Get("Website_Alert_Yes"), AppResources.Get("Website_Alert_No"));
                if (result)
                {
                    NavController.OpenURL(HomeController.CompanyInfo.hipaaUrl);
                }
            }
        }

        private async void Terms_Clicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(HomeController.CompanyInfo.nvcTermsOfServiceURL))
            {
                var asktitle = AppResources.Get("AccountTOS_AlertTitle");
                var askmsg = AppResources.Get("AccountTOS_AlertDialogue");
                var result = await ShowDialog(asktitle, askmsg, AppResources.Get("Website_Alert_Yes"), AppResources.Get("Website_Alert_No"));
                if (result)
                {
                    NavController.OpenURL(HomeController.CompanyInfo.nvcTermsOfServiceURL);
                }
            }
        }

        private async void PatientPrivacy_Clicked(object sender, EventArgs e)
        {
            // With a parsed number, the dialog offers a tel: call; without one, the same message
            // is shown as a plain alert.
            if (!string.IsNullOrEmpty(PatientPrivacyNumber))
            {
                var asktitle = "Revoke Account Permissions";

                var askmsg = PatientPrivacyMessage;
                var result = await ShowDialog(asktitle, askmsg, "Call", "Cancel");
                if (result)
                {
                    Uri uri = new Uri("tel:" + PatientPrivacyNumber);
                    MiscUtils.OpenBrowserWithURL(uri);
                }
            }
            else
            {
                var asktitle = "Revoke Account Permissions";

                var askmsg = PatientPrivacyMessage;
                await ShowAlert(asktitle, askmsg, "Ok");                
            }

        }

        private void CallSupport_Clicked(object sender, EventArgs e)
        {
            var callSupport = MiscUtils.MakeFeedbackPhoneCall();
        }

        /// <summary>
        /// Taps one to four do nothing, taps five to nine append the tap count to the version text,
        /// and the tenth and every later tap open DebugScreen.
        /// </summary>
        private void Version_Clicked(object sender, EventArgs e)
        {
            TapsOnVersion += 1;
            if (TapsOnVersion < 5)
            {
                return;
            }
            else if (TapsOnVersion < 10)
            {
                AppText appText = new AppText();
                DisplayVersionLabel.Text = appText.DisplayVersion +  ", Taps: " + TapsOnVersion.ToString();
            }
            else
            {
                NavController.SwitchPage(new DebugScreen());
            }            
        }    
    }
}
