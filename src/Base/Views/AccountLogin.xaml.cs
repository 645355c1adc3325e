/*
 * Login page that signs a user in by username and password or by biometrics, and links to account
 * creation and recovery pages. The constructor records where the page was opened from and may
 * start biometric sign-in at once. OnPageRefreshed works out whether the biometric button applies
 * and binds the content to the page itself. Each action logs an analytics event, then passes the
 * page returned by AccountController to NavController.SwitchPage, mostly inside
 * ShowActivityIndicator. Biometrics need the app-level and session switches plus a username saved
 * in SecureStorage under a key built from the brand name.
 */
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;
using TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.Views;
using TorvaNia.Configs;
using System.Threading.Tasks;

namespace TorvaNia.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountLogin : BasePage
    {
        /// <summary>
        /// Passed to AccountController.Login as its third argument, so the controller knows the
        /// page was opened from settings.
        /// </summary>
        bool FromSettings;

        bool fingerPrintEligible;
        /// <summary>
        /// The setter raises OnPropertyChanged so bound UI updates when the async check in
        /// SetFingerPrintButton finishes after the refresh has returned.
        /// </summary>
        public bool FingerPrintEligible { get { return fingerPrintEligible; } set { fingerPrintEligible = value; OnPropertyChanged(); } }

        public AccountLogin(bool fromSettings = false, bool fromProfile = false)
        {
            FromSettings = fromSettings;
            InitializeComponent();
            if (AppConfigs.IsBiometricsEnabled && SessionSettings.UseFingerPrint && !fromProfile)
            {
                
                // Starts biometric sign-in as soon as the page is built, without a tap, when the
                // user has it switched on and a username is saved. It is skipped when the page is
                // opened from the profile.
                CheckForFingerprint();
            }
        }

        protected override void OnPageRefreshed()
        {
            base.OnPageRefreshed();
            
            SetFingerPrintButton();
            // Makes bindings in the page content, such as FingerPrintEligible, resolve against
            // this page.
            Content.BindingContext = this;
            TitleBar.TitleBarText = AppResources.Get("AccountLogin_Title");
        }

        /// <summary>
        /// Async void, so the constructor does not wait for it. IsAvailableAsync(true) also counts
        /// the device's alternative authentication as available. Without a saved username nothing
        /// happens.
        /// </summary>
        async void CheckForFingerprint()
        {
            var available = await CrossFingerprint.Current.IsAvailableAsync(true);
            if (available)
            {
                var username = await SecureStorage.GetAsync($"{AppText.Get("BrandName")}_torvania_username");
                if (!string.IsNullOrEmpty(username))
                    await ShowActivityIndicator(async () => NavController.SwitchPage(await AccountController.LoginWithFingerPrint(), true), null);
            }
                
        }

        async void SetFingerPrintButton()
        {
            // Reset first so the button stays off unless every check below passes on this refresh.
            FingerPrintEligible = false;
            //Biometric enabled on app.
            if (AppConfigs.IsBiometricsEnabled && SessionSettings.UseFingerPrint)
            {
                var available = await CrossFingerprint.Current.IsAvailableAsync(true);

                var type =  await CrossFingerprint.Current.GetAuthenticationTypeAsync();
                // When the authentication type is "Face", the icon glyph is replaced. Otherwise it
                // keeps its XAML value.
                if (!string.IsNullOrEmpty(type.ToString()) && type.ToString() == "Face") 
                    BiometricIcon.Text = "c";

                Console.WriteLine("Auth: " + type.ToString());

                if (available)
                {
                    var username = await SecureStorage.GetAsync($"{AppText.Get("BrandName")}_torvania_username");
                    if (!string.IsNullOrEmpty(username))
                        FingerPrintEligible = true;
                    
                }
            }
                
            
        }

        async void Login_Clicked(object sender, EventArgs e)
        {
           
            //inputs
            if (string.IsNullOrEmpty(Username.Text) || string.IsNullOrEmpty(Password.Text))
            {
                // If either field is empty, an alert is shown and the handler returns before
                // logging or calling the controller.
                await ShowAlertAsync(AppResources.Get("AccountLogin_AlertTitle"), AppResources.Get("AccountLogin_NoInfo"));
                return;
            }
            
            Analytics.LogInfo("Button_Login", $"Login Clicked");
            
            await ShowActivityIndicator(async () => NavController.SwitchPage(await AccountController.Login(Username.Text, Password.Text,
                FromSettings)), null);
            
        }

        async void Biometric_Clicked(object sender, EventArgs e)
        {
            
            Analytics.LogInfo("Button_FPLogin", $"Biometric login clicked");
            await ShowActivityIndicator(async () => NavController.SwitchPage(await AccountController.LoginWithFingerPrint(), true), null);
        }

        async void CreateAccount_Clicked(object sender, EventArgs e)
        {
            Analytics.LogInfo("Button_Create_Account", $"Create account clicked");
            await ShowActivityIndicator(async () => NavController.SwitchPage(await AccountController.CreateAccountControl(), true), null);
        }

        /// <summary>
        /// No activity indicator here, because ShowPasswordReset returns a page synchronously.
        /// </summary>
        void RecoverPassword_Clicked(object sender, EventArgs e)
        {
            Analytics.LogInfo("Button_Password_Recovery", $"Password recover clicked");
            NavController.SwitchPage(AccountController.ShowPasswordReset());
        }

        void SynoLin_RecoverUsername_Clicked(object sender, EventArgs e)
        {
            Analytics.LogInfo("Button_Recover_Username", $"Recover username clicked");
            NavController.SwitchPage(AccountController.ShowSynoLinRecoverUsername());
        }

        void SynoLin_RecoverPassword_Clicked(object sender, EventArgs e)
        {
            Analytics.LogInfo("Button_Recover_Password", $"Recover password clicked");
            NavController.SwitchPage(AccountController.ShowSynoLinRecoverPassword());
        }

        protected override async Task<bool> OnBackActionAsync()
        {
            // Back always navigates home. The lambda awaits a completed task only so it fits the
            // async delegate that ShowActivityIndicator expects.
            await ShowActivityIndicator(async () => { NavController.GoHome(); await Task.FromResult(true); }, null);
            return true;
        }
    }
}
