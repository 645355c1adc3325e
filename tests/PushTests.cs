/*
 * Checks push handling on the device: topic subscription, notifications that name a process,
 * tokens sent with a refill, the message-center switch, opening another app, and the push setting
 * in Settings. Open sends a JSON payload, checks that the device posted the notification, taps it
 * and returns the alert it raised. The token test uses the app's IPushHandler from the dependency
 * service and a fresh PushHandler_droid, to show that tokens are restored from storage.
 * Environment variables set which apps the device reports as installed, and they are cleared
 * afterward.
 */
using System;
using System.Linq;
using DeviceStandIn;
using Firebase.Analytics;
using Firebase.Messaging;
using Newtonsoft.Json.Linq;
using TorvaNia.Base.Services;
using TorvaNia.Base.Views.Home;
using TorvaNia.Droid;
using UrbanAirship;
using Xamarin.Forms;
using Xunit;

namespace TorvaNia.Tests
{
    public class PushTests : AppTest
    {
        /// <summary>
        /// Names the Refill process, so opening the notification asks to navigate there.
        /// </summary>
        const string RefillPush = "{\"title\":\"Refill\",\"alert\":\"Your refill is ready\",\"process\":\"Refill\"}";

        /// <summary>
        /// Resolved on the app thread from the Xamarin.Forms dependency service.
        /// </summary>
        static IPushHandler Handler => Phone.Run(() => DependencyService.Get<IPushHandler>());

        /// <summary>The push arrives, its notification is tapped: the alert it names shows.</summary>
        static string Open(string json, string alert)
        {
            Phone.Push(json);
            Assert.Contains(Phone.DeviceLog, l => l.Contains(alert));
            // Taps the posted notification, found by its alert text.
            Phone.Execute("notification " + alert);
            return Phone.WaitFor("+-- Alert");
        }

        static void Relaunch()
        {
            // Restarts with stored data kept, so the changed brand data is loaded on the next
            // start.
            Phone.Reset(keepData: true);
            Launcher.Start(typeof(MainActivity).Assembly);
            Phone.WaitFor("Refill");
        }

        static void OpenSettings()
        {
            Tap("menu list button");
            // The side menu's D entry opens Settings.
            Tap("D");
            Phone.WaitFor("== Settings ==");
        }

        [Fact]
        public void PushMessageOpensTheScreenItNames()
        {
            // The app has subscribed to the maint topic by the time the home page shows.
            Assert.Contains("maint", FirebaseMessaging.Instance.Topics);
            // A push that names a process asks before navigating; OK then opens that process's
            // first page.
            Assert.Contains("| [Cancel]  [OK]", Open(RefillPush, "Your refill is ready"));
            Tap("OK");
            Assert.Contains("Entry RxNumber1", Phone.WaitFor("== RefillRxNumbers =="));
        }

        [Fact]
        public void RefillSendsTheKeptPushTokens()
        {
            Tap("Refill");
            Type("FirstName", "Jane");
            Type("LastName", "Doe");
            Type("RxNumber1", "1000103");
            Tap("Continue");
            Phone.WaitFor("== StoreSearch ==");
            Type("ZipcodeTextBox", "54449");
            Tap("Continue");
            Tap("TorvaNia Pharmacy Marshfield");
            Tap("Choose Store");
            Tap("Continue");
            Phone.WaitFor("== RefillPickupTime ==");
            Tap("Continue");
            Phone.WaitFor("== RefillReview ==");
            Tap("Submit");
            Phone.WaitFor("== RefillResult ==");
            // Tokens are keyed by platform: the batch must carry the current Firebase token and
            // the Airship channel id.
            var sent = Server.Refills.Single().PushTokens.ToDictionary(t => (string)t["vcPlatform"], t => (string)t["vcToken"]);
            Assert.Equal(Firebase.Iid.FirebaseInstanceId.Instance.Token, sent["Firebase"]);
            Assert.Equal(Phone.Run(() => UAirship.Shared().Channel.Id), sent["UAChannel_android"]);
        }

        [Theory]
        [InlineData(1, "Flu clinic")]   // the brand turns Airship on: Airship's message center opens
        [InlineData(0, "== HomePageC ==")]   // the brand turns it off: nothing opens
        public void MessageCenterProcessFollowsTheBrandsAirshipSwitch(int enabled, string shown)
        {
            // Both Airship keys are set together, then the app is restarted so it reloads them.
            foreach (var md in Server.Company["MetaData"].Where(m => (string)m["vcKeyName"] is "enableRichPush" or "enableMessageCenter"))
                md["bIntValue"] = enabled;
            Relaunch();
            // A message carrying _uamid, which only the message center would list.
            Phone.Push("{\"title\":\"Flu clinic\",\"alert\":\"Flu shots today\",\"_uamid\":\"m1\"}");
            Tap("Messages");
            Assert.Contains(shown, Phone.Screen);
            Assert.Equal(enabled == 1, Phone.Screen.Contains("== Message Center =="));
        }

        [Theory]
        [InlineData("com.torvania.grocery", "Opens the app com.torvania.grocery")]
        [InlineData(null, "Opens https://play.google.com/store/apps/details?id=com.torvania.grocery")]
        public void GroceryOpensItsAppOrElseItsStorePage(string installed, string opened)
        {
            // Null means no app is installed, so the store page opens; either way an OpenApp
            // analytics event names the package.
            Environment.SetEnvironmentVariable("TORVANIA_INSTALLED_APPS", installed);
            try
            {
                Tap("Grocery");
                Assert.Contains(opened, Phone.DeviceLog);
                Assert.Contains(FirebaseAnalytics.GetInstance(null).Events, e => e.Key == "OpenApp" && (string)e.Value.Get("AppURL") == "com.torvania.grocery");
            }
            finally
            {
                Environment.SetEnvironmentVariable("TORVANIA_INSTALLED_APPS", null);
            }
        }

        [Theory]
        [InlineData("{\"title\":\"Flu\",\"alert\":\"Flu shots today\"}", "Flu shots today", "| [OK]", "OK")]   // names no process: an alert only
        [InlineData(RefillPush, "Your refill is ready", "| [Cancel]  [OK]", "Cancel")]   // declined: stays
        [InlineData("{\"title\":\"Sale\",\"alert\":\"Big sale\",\"process\":\"NoSuch\"}", "Big sale", "| [Cancel]  [OK]", "OK")]   // unknown process
        public void OpenedNotificationNavigatesOnlyToAConfirmedKnownProcess(string json, string alert, string buttons, string answer)
        {
            // With no process only OK is offered; after a Cancel or an unknown process the app
            // stays on home and no alert is left.
            Assert.Contains(buttons, Open(json, alert));
            Tap(answer);
            Assert.IsAssignableFrom<IHomePage>(Phone.Page);
            Assert.DoesNotContain("+-- Alert", Phone.Screen);
        }

        [Fact]
        public void RefillStatusPushReloadsThePrescriptionsShown()
        {
            Tap("My Account");
            Type("Username", "jdoe");
            Type("Password", "Refill2024");
            Tap("Log In");
            Tap("Jane Doe");
            Phone.WaitFor("In Progress");
            // Finds the prescription anywhere in the patient data with a JSONPath filter, then
            // marks it ready.
            var rx = Server.Patients.Select(p => p.SelectToken("$..[?(@.rxNum=='1000102')]")).First(t => t != null);
            rx["isInProgress"] = 0;
            rx["isReadyAndWaiting"] = 1;
            // A fetch push with no alert makes the app reload the prescriptions on screen.
            Phone.Push("{\"fetch\":\"RefillStatus\"}");
            Assert.DoesNotContain("In Progress", Phone.WaitFor(s => !s.Contains("In Progress")));
        }

        [Fact]
        public void TokensAreKeptOnePerPlatformAndRestoredOverMemory()
        {
            var handler = Handler;
            Phone.Run(() => handler.AddOrUpdateToken("Test", "a"));
            // A second token for the same platform replaces the first.
            Phone.Run(() => handler.AddOrUpdateToken("Test", "b"));
            Assert.Equal("b", handler.PushTokens.Single(t => t.vcPlatform == "Test").vcToken);
            var next = new PushHandler_droid();
            // The token x is added with false, and after RestoreTokens the stored b is the value,
            // so the restore overwrites it.
            Phone.Run(() => next.AddOrUpdateToken("Test", "x", false));
            Phone.Run(() => next.RestoreTokens());
            Assert.Equal("b", next.PushTokens.Single(t => t.vcPlatform == "Test").vcToken);
            // The restore also brings back the Firebase token.
            Assert.Contains(next.PushTokens, t => t.vcPlatform == "Firebase");
        }

        [Fact]
        public void PushSwitchIsStoredAndWinsOverAirship()
        {
            OpenSettings();
            // Turning the switch off disables Airship notifications and keeps the next push from
            // posting.
            Tap("ReceivePush");
            var airship = Phone.Run(() => UAirship.Shared().PushManager);
            Assert.False(airship.UserNotificationsEnabled);
            Phone.Push("{\"title\":\"Flu\",\"alert\":\"Flu shots today\"}");
            Assert.DoesNotContain(Phone.DeviceLog, l => l.Contains("Flu shots today"));
            // Airship is turned back on outside the app; reopening Settings shows the stored off
            // state and turns Airship off again.
            Phone.Run(() => airship.UserNotificationsEnabled = true);
            Phone.Back();
            OpenSettings();
            Assert.Contains("CheckBox ReceivePush: [ ]", Phone.Screen);
            Assert.False(airship.UserNotificationsEnabled);
        }
    }
}
