/*
 * Drives the app from launch to its home page and checks what the brand's settings change there:
 * home style, banners, process buttons, side menus, start-up alerts and the rating prompt. The
 * base class is told not to launch, so most tests edit the seeded server data first and only then
 * call Launch, and the app reads the edited brand metadata when it starts. Two tests skip the
 * device and call HomeController.ImportSettings and ProcessControllerFactory directly, to check
 * how metadata keys map to settings and process lists. Helpers name the current page by its class
 * and ask the navigation controller whether home is showing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeviceStandIn;
using Newtonsoft.Json.Linq;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Services;
using TorvaNia.Configs;
using TorvaNia.RxWebApi;
using Xamarin.Forms;
using Xunit;

namespace TorvaNia.Tests
{
    /// <summary>Launch to the home page (styles A/B/C), process buttons, side menus, start-up alerts,
    /// and the rules under them: brand metadata import, process groups and overrides, rating prompt.</summary>
    public class HomeTests : AppTest
    {
        /// <summary>
        /// Passing launch: false leaves the app unstarted, so each test can change Server data
        /// before the first request reads it.
        /// </summary>
        public HomeTests() : base(launch: false)
        {
        }

        /// <summary>Sets a metadata value of the seeded brand (before the app launches).</summary>
        static void Meta(string key, string value) =>
            ((JArray)Server.Company["MetaData"]).First(m => (string)m["vcKeyName"] == key)["vcStringValue"] = value;

        /// <summary>
        /// Starts the app from the Android activity's assembly and blocks until the given text is
        /// on screen, then returns the screen text. The default waits for the Refill button, which
        /// shows once the home page is up.
        /// </summary>
        static string Launch(string waitFor = "Refill")
        {
            Launcher.Start(typeof(TorvaNia.Droid.MainActivity).Assembly);
            return Phone.WaitFor(waitFor);
        }

        /// <summary>
        /// Compared against page class names such as HomePageB or RefillRxNumbers.
        /// </summary>
        static string PageName => Phone.Page.GetType().Name;

        /// <summary>
        /// Read through Phone.Run, because the NavController state belongs to the running app and
        /// is read on its thread.
        /// </summary>
        static bool AtHome => Phone.Run(() => NavController.IsAtHome);

        /// <summary>
        /// Builds metadata rows for the ImportSettings tests, which run without a launched app:
        /// text, flag and number fill the string, int and numeric fields.
        /// </summary>
        static MetaData M(string key, string text = null, int flag = 0, double number = 0) =>
            new MetaData { vcKeyName = key, vcStringValue = text, bIntValue = flag, fNumericValue = number };

        [Theory]
        [InlineData("A")]
        [InlineData("B")]
        [InlineData("C")]
        public void LaunchShowsTheBrandsHomeStyle(string style)
        {
            // Set before Start so the style is part of the company data the app downloads at
            // launch.
            Meta("mobileHomeStyle", style);
            Launcher.Start(typeof(TorvaNia.Droid.MainActivity).Assembly);
            // Labels through AppResources, a custom process from the metadata, a banner from the brand's pages.
            var screen = Phone.WaitFor(s => s.Contains("\"My Account\"") && s.Contains("\"Messages\"") && s.Contains("banner-flu.png"));
            // Each style letter selects its own page class, so style "B" expects HomePageB.
            Assert.Equal("HomePage" + style, PageName);
            if (style == "A") // customMenuAOrderUpdate puts Weekly Ad before Grocery
                Assert.True(screen.IndexOf("\"Weekly Ad\"") < screen.IndexOf("\"Grocery\""));
        }

        [Theory]
        [InlineData("A")]
        [InlineData("B")]
        [InlineData("C")]
        public void BannerOpensItsLinkAndIgnoresOneThatIsNoAddress(string style)
        {
            Meta("mobileHomeStyle", style);
            // Gives the second banner a link with no scheme; the test later expects a tap on it to
            // open nothing.
            Server.Pages[1]["vcLinkURL"] = "www.torvania.example/medsync";
            // Banner images are served by the local test server by file name, and these image URLs
            // double as the tap targets.
            const string flu = "http://127.0.0.1:5080/production/Company/GetImage?name=banner-flu.png";
            const string medSync = "http://127.0.0.1:5080/production/Company/GetImage?name=banner-medsync.png";
            // Waiting for the first banner's image makes sure the carousel has loaded before it is
            // tapped.
            Launch(flu);
            Tap(flu);
            Assert.Contains("Opened https://www.torvania.example/flu in the browser", Phone.DeviceLog);
            // The page is captured outside Phone.Run, so the lambda can set the carousel position
            // on the app thread.
            var page = Phone.Page;
            Phone.Run(() => page.FindByName<CarouselView>("BannerImageView").Position = 1);   // swiped on
            Tap(medSync);
            // Exactly one Opened entry means the second tap, on the link without a scheme, opened
            // nothing.
            Assert.Single(Phone.DeviceLog, l => l.StartsWith("Opened"));
        }

        [Fact]
        public void ProcessButtonOpensItsPageAndBackReturnsHome()
        {
            Launch();
            Tap("Refill");
            Assert.Equal("RefillRxNumbers", PageName);
            // Back must land on home whatever style is set, hence StartsWith instead of an exact
            // page name.
            Tap("back button");
            Assert.StartsWith("HomePage", PageName);
            // Checks that the navigation controller agrees with the visible page.
            Assert.True(AtHome);
        }

        [Theory]
        [InlineData("Weekly Ad", "Opened https://www.torvania.example/weekly-ad")]  // URL from overrideURLs
        [InlineData("Grocery", "https://play.google.com/store/apps/details?id=com.torvania.grocery")]  // open app: not installed, so its store page
        [InlineData("Messages", "== Message Center ==")]
        public void ProcessButtonHandsOverToTheDevice(string button, string shows)
        {
            Launch();
            Tap(button);
            // Joins the device log and the screen so one assertion covers both outcomes: a URL or
            // store page opened outside the app shows up in the log, while the message center
            // shows up on screen.
            Assert.Contains(shows, string.Join("\n", Phone.DeviceLog) + Phone.Screen);
        }

        [Theory]
        [InlineData("B")]
        [InlineData("C")]
        public void SideMenuStartsAProcessAndGoesHome(string style)
        {
            // Side menu style B or C; the menu is opened from a process page to show it works away
            // from home.
            Meta("sidemenuStyle", style);
            Launch();
            // Transfer is opened first, so the menu's Home entry has a page to return from.
            Tap("Transfer");
            Tap("menu list button");
            Tap("Store Locator");
            Assert.Equal("StoreSearch", PageName);
            Tap("menu list button");
            Tap("Home");
            Assert.True(AtHome);
        }

        [Fact]
        public void StartupErrorShowsAnAlert()
        {
            // With the server down the start-up requests fail; the app must show the network alert
            // and still leave the user at home after OK.
            StopServer();
            Launch("Network connection issue");
            Tap("OK");
            Assert.True(AtHome);
        }

        [Fact]
        public void ForcedUpgradeAlertKeepsSendingToTheStore()
        {
            // A minimum version far above any build makes the app demand an upgrade.
            Server.Company["_minAppVersion"] = "99.0.0";
            Launch("Upgrade Required!");
            Tap("OK");
            Assert.Contains("Opened https://play.google.com/store/apps/details?id=com.torvania.pharmacy in the browser", Phone.DeviceLog);
            // After the store page opens, the alert comes back, so the user cannot dismiss it and
            // go on into the app.
            Phone.WaitFor("Upgrade Required!");
        }

        [Fact]
        public void ImportSettingsAppliesTheBrandKeys()
        {
            // Prepares the process factory before the import, since no app launch happens in this
            // test.
            ProcessControllerFactory.Init();
            var info = new CompanyInfo
            {
                MetaData = new List<MetaData>
                {
                    M("MOBILEHOMESTYLE", "b"), M("sidemenuStyle", "x"), M("supportNumber", "8005550100"),
                    M("patientProfileTimeout", flag: 60000), M("disableBarcodeScanner", flag: 1),
                    M("enableRichPush", flag: 1), M("enableMessageCenter", flag: 0), M("unknownKey", "ignored"),
                },
            };
            // Key names match regardless of case: MOBILEHOMESTYLE with the lower-case letter b
            // still yields StyleB, while unknownKey is passed over.
            HomeController.ImportSettings(info);
            Assert.Equal(HomePageStyle.StyleB, HomeController.CurrentHomePageStyle);
            Assert.Equal(HomePageStyle.StyleA, HomeController.CurrentSideMenuStyle);  // unknown letter
            // The support number is kept as typed and also as a tel: link.
            Assert.Equal(("tel:8005550100", "8005550100"), (info.supportNumber, info.supportNumberRaw));
            // The flag 60000 is read as milliseconds, giving one minute.
            Assert.Equal(TimeSpan.FromMinutes(1), AppConfigs.PatientProfileLimit);
            Assert.False(AppConfigs.BarcodeScannerEnabled);
            Assert.False(Features.IsEnableUrbanAirship);  // the later of the two keys wins
            Assert.Equal((false, true), (info.bRxNotifications, info.bHealthNotifications));  // defaults
        }

        [Fact]
        public void ProcessesFollowFeaturesGroupsAndOverrides()
        {
            ProcessControllerFactory.Init();
            Features.FeatureMask = FeatureMask.RxAccount;  // no transfer, no grocery
            // Custom processes, home and side-menu groups, URL overrides and per-process overrides
            // all arrive as JSON strings inside metadata values.
            HomeController.ImportSettings(new CompanyInfo
            {
                MetaData = new List<MetaData>
                {
                    M("customAppProcesses", "[{\"Title\":\"Coupons\",\"ActionType\":\"URL\",\"URL\":\"https://c.example\",\"HomeGroup\":\"Deals\"}]"),
                    M("homePageGroups", "[\"Store\",\"Pharmacy\",\"Deals\"]"),
                    M("sideMenuGroups", "[\"Settings\"]"),
                    M("overrideURLs", "[{\"ProcessKey\":\"EyeExam\",\"URL\":\"https://eye.example\"}]"),
                    M("customProcessOverride", "[{\"Title\":\"Refill\",\"CustomLabel\":\"Quick Refill\",\"HomeGroup\":\"Store\"}]"),
                },
            });
            // The expected order follows homePageGroups, Store then Pharmacy then Deals: Refill
            // joins Store through its override, and the custom Coupons process ends up last in
            // Deals. Transfer and Grocery are absent because the feature mask leaves them out.
            var home = ProcessControllerFactory.GetHomePageProcesses();
            Assert.Equal(new[] { "Refill", "StoreLocator", "Health", "EyeExam", "Patient", "Coupons" }, home.Select(p => p.Title));
            // Index 0 is Refill with its custom label; index 3 is EyeExam with the URL from
            // overrideURLs.
            Assert.Equal(("Quick Refill", "https://eye.example"), (home[0].CustomLabel, home[3].URL));
            // Only Settings is listed in sideMenuGroups, and Logout still follows it.
            Assert.Equal(new[] { "Settings", "Logout" }, ProcessControllerFactory.GetSideMenuProcesses().Select(p => p.Title));
        }

        /// <summary>Counts two events, then comes home again: the rating prompt shows.</summary>
        static void OpenRatingPrompt()
        {
            Launch();
            // Each ManageRating call counts one event toward the prompt.
            Phone.Run(() => RateApp.ManageRating());
            Assert.False(Phone.Run(() => RateApp.NeedToShowRatingPrompt()));  // EventsUntilPromptMin is 2
            // The second event reaches the minimum. The prompt is checked on coming home, so a
            // trip to Refill and back brings it up.
            Phone.Run(() => RateApp.ManageRating());
            Tap("Refill");
            Tap("back button");
            Phone.WaitFor("Rate Our App!");
        }

        [Theory]
        [InlineData("Yes, Rate It", "Opened the store review page", 0)]
        [InlineData("No, Send Feedback", "Mail to ratings@torvania.example", 5)]
        [InlineData("Remind Me Later", null, 5)]
        public void RatingPromptComesAfterTheCountedEvents(string answer, string deviceShows, int eventsLeft)
        {
            OpenRatingPrompt();
            Tap(answer);
            if (deviceShows != null)
                Assert.Contains(Phone.DeviceLog, l => l.StartsWith(deviceShows));
            // Rating sets the remaining count to 0, while declining or deferring sets it to 5, so
            // the prompt waits for five more events.
            Assert.Equal(eventsLeft, Phone.Run(() => MiscUtils.GetAppIntProperty("EventsUntilRatingPrompt")));
            // Right after any answer, the prompt is not due again.
            Assert.False(Phone.Run(() => RateApp.NeedToShowRatingPrompt()));
        }

        [Fact]
        public void DeclinedRatingOnAPhoneWithoutMailCallsSupportInstead()
        {
            // The variable makes the device report no mail app. It is cleared in finally so that
            // later tests see mail again.
            Environment.SetEnvironmentVariable("TORVANIA_NO_MAIL", "1");
            try
            {
                OpenRatingPrompt();
                Tap("No, Send Feedback");
                // Only the support tel: link is opened, so no mail was attempted.
                Assert.Equal(new[] { "Opened tel:8005550199 in the browser" }, Phone.DeviceLog);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TORVANIA_NO_MAIL", null);
            }
        }
    }
}
