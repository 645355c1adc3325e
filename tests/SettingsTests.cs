/*
 * Drives the settings page on the simulated phone by tapping and typing, then checks the rendered
 * screen text and the server's recorded state. LogIn and OpenSettings are shared preambles that
 * each test runs in a fixed order. The SMS tests log in before opening settings because the server
 * records the phone number on the logged-in account. The API-level test changes global
 * configuration, so it puts production back in a finally block, even when an assert fails.
 */
using System.Linq;
using DeviceStandIn;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Configs;
using TorvaNia.RxWebApi;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace TorvaNia.Tests
{
    /// <summary>
    /// The settings process (switches, SMS link set-up and opt-out), the debug screen reached from
    /// the version label, and the health library; then the rules they rest on.
    /// </summary>
    public class SettingsTests : AppTest
    {
        /// <summary>
        /// Logs in through the menu's account page and waits for the account holder's name, so the
        /// steps that follow see a logged-in app.
        /// </summary>
        static void LogIn()
        {
            Tap("menu list button");
            Tap("My Account");
            Type("Username", "jdoe");
            Type("Password", "Refill2024");
            Tap("Log In");
            Phone.WaitFor("Jane Doe");
        }

        /// <summary>
        /// Returns the settings screen text once the version label is shown; callers look for
        /// CheckBox lines in it, where [x] means on and [ ] means off.
        /// </summary>
        static string OpenSettings()
        {
            Tap("menu list button");
            Tap("Settings");
            return Phone.WaitFor("DisplayVersionLabel");
        }

        /// <summary>
        /// Reads the username kept in secure storage under a brand-prefixed key, on the phone's
        /// thread; the tests read null as nothing kept.
        /// </summary>
        static string StoredUsername() => Phone.Run(() => SecureStorage.GetAsync(AppText.Get("BrandName") + "_torvania_username"));

        /// <summary>
        /// The server's record of the test account; Single throws if there is no such login or more
        /// than one.
        /// </summary>
        static TorvaNia.Server.Login Jdoe => Server.Logins.Single(l => l.Username == "jdoe");

        /// <summary>
        /// Turns the SMS switch on, fills the phone box it shows and submits; the caller waits for
        /// whatever alert follows.
        /// </summary>
        static void SetUpSms(string phone)
        {
            Tap("ReceiveSMS");
            Type("SMSPhoneTextBox", phone);
            Tap("Continue");
        }

        [Fact]
        public void SwitchesAreStoredAndReadBack()
        {
            // Push starts on and fingerprint starts off, since one tap each gives [ ] and [x] on
            // the second read of the screen.
            OpenSettings();
            Tap("ReceivePush");
            Tap("EnableFingerprint");
            LogIn();                                       // with fingerprint on, the login is kept for it
            Assert.Equal("jdoe", StoredUsername());

            var screen = OpenSettings();
            Assert.Contains("CheckBox ReceivePush: [ ]", screen);
            Assert.Contains("CheckBox EnableFingerprint: [x]", screen);
            // Turning fingerprint off again must also remove the kept username.
            Tap("EnableFingerprint");
            Assert.Null(StoredUsername());
        }

        [Fact]
        public void SmsSetUpIsPendingThenOptOutDisablesIt()
        {
            LogIn();
            OpenSettings();
            // The number is typed with dashes; the server keeps only its ten digits, as the assert
            // on Phone shows.
            SetUpSms("715-555-0142");
            Phone.WaitFor("We sent a text message to your phone. Reply YES to confirm.");
            Tap("OK");
            // While the label says pending, the account already counts as SMS-enabled on the
            // server.
            var screen = Phone.WaitFor("SMSPendingLabel");
            Assert.Contains("CheckBox ReceiveSMS: [x]", screen);
            Assert.True(Jdoe.SmsEnabled);
            Assert.Equal("7155550142", Jdoe.Phone);

            // Tapping the checked switch asks for confirmation before it opts out, and opting out
            // removes the pending label.
            Tap("ReceiveSMS");
            Tap("Confirm");
            Phone.WaitFor("Text messages are turned off.");
            Tap("OK");
            screen = Phone.Screen;
            Assert.Contains("CheckBox ReceiveSMS: [ ]", screen);
            Assert.DoesNotContain("SMSPendingLabel", screen);
            Assert.False(Jdoe.SmsEnabled);
        }

        [Fact]
        public void ApiLevelSwitchSendsTheNextCallToItsUrl()
        {
            try
            {
                OpenSettings();
                // Ten taps on the version label open the debug screen; the last test traces the
                // count.
                for (int i = 0; i < 10; i++)
                    Tap("DisplayVersionLabel");
                Assert.Contains("ActiveAPIUrl: " + AppConfigs.ProductionUrl, Phone.WaitFor("API Debug"));
                Tap("Staging API");
                Tap("Change");
                Assert.Contains("ActiveAPIUrl: " + AppConfigs.StagingUrl, Phone.Screen);
                Assert.Equal(ApiProductionLevel.Staging, AppConfigs.ProductionLevel);

                // The next login must go to the staging URL; the server records the level both as
                // a path segment and as the numeric value of Staging, 1.
                LogIn();
                var login = Server.Requests.Last(r => r.Path == "Account/SubmitLogin");
                Assert.Equal("staging", login.Level);
                Assert.Equal("1", login.ProductionLevel);
            }
            finally
            {
                // Resets both static levels and rebuilds the client's URLs, so later tests talk to
                // production again.
                WebApi.ProductionLevel = AppConfigs.ProductionLevel = ApiProductionLevel.Production;
                Phone.Run(() => DependencyService.Get<IWebApi>().UpdateUrls());
            }
        }

        [Fact]
        public void HealthProcessShowsItsWebPage()
        {
            // The health library opens a web view on a fixed page under its own title.
            Tap("Health Library");
            var screen = Phone.WaitFor("WebView");
            Assert.Contains("WebView: http://m.medlineplus.gov", screen);
            Assert.Contains("TitleBarLabel: Health Library", screen);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ExpiredSessionLogsOutToTheLoginPage(bool optOut)
        {
            LogIn();
            OpenSettings();
            // Both branches expire every server session just before the call that needs one: the
            // opt-out Confirm in one branch, the SMS set-up Continue in the other.
            if (optOut)
            {
                SetUpSms("7155550142");
                Tap("OK");
                Phone.WaitFor("SMSPendingLabel");
                Server.ExpireSessions();
                Tap("ReceiveSMS");
                Tap("Confirm");
            }
            else
            {
                Tap("ReceiveSMS");
                Type("SMSPhoneTextBox", "7155550142");
                Server.ExpireSessions();
                Tap("Continue");
            }
            Assert.Contains("Please log back in.", Phone.WaitFor("Session timed out."));
            Tap("OK");
            Assert.Contains("Username", Phone.WaitFor("TitleBarLabel: My Account"));
            // The logout must clear the controller's static user info, not just change the page.
            Assert.Null(AccountController.UserInfo);
        }

        [Theory]
        [InlineData("", "Please fill in all the required fields.", false)]
        [InlineData("12345", "Please enter a valid 10-digit phone number.", false)]
        [InlineData("1 (715) 555-0142", "We sent a text message to your phone.", true)]
        public void SmsPhoneIsCheckedBeforeItIsSent(string phone, string alert, bool sent)
        {
            // Only a number with ten digits once formatting is dropped reaches the server: empty
            // fails the required-field check, five digits fails the length check, and the
            // formatted number with a leading 1 is accepted.
            LogIn();
            OpenSettings();
            SetUpSms(phone);
            Phone.WaitFor(alert);
            Assert.Equal(sent, Server.Requests.Any(r => r.Path == "Account/PDXSMSLinkSetupRequest"));
        }

        [Fact]
        public void VersionLabelCountsTapsFromTheFifthAndOpensDebugOnTheTenth()
        {
            // Takes the version label line without its " (tap)" suffix to use as the base text.
            var version = OpenSettings().Split('\n').First(l => l.Contains("DisplayVersionLabel")).Replace(" (tap)", "");
            // Taps one to four keep the suffix; from the fifth the label shows the count instead,
            // up to "Taps: 9", and the tenth opens the debug screen.
            for (int i = 1; i <= 4; i++)
                Tap("DisplayVersionLabel");
            Assert.Contains(version + " (tap)", Phone.Screen);
            Tap("DisplayVersionLabel");
            Assert.Contains(version + ", Taps: 5", Phone.Screen);
            for (int i = 6; i <= 9; i++)
                Tap("DisplayVersionLabel");
            Assert.Contains(version + ", Taps: 9", Phone.Screen);
            Tap("DisplayVersionLabel");
            Assert.Contains("== DebugScreen ==", Phone.Screen);
        }
    }
}
