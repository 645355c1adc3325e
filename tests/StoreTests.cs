/*
 * Exercises the store locator: zip and position searches, the list and map they fill, filters,
 * store details, and every flow that opens the search to pick a store. The phone's position comes
 * from the TORVANIA_POSITION environment variable, which At sets around a test body and clears
 * afterwards. Special values make the location lookup fail or the network vanish. Results are read
 * from the screen text with regular expressions, and the chosen store is read back from the store
 * controller on the phone's thread. Some tests change the server's store and zip tables before
 * they search.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using DeviceStandIn;
using Newtonsoft.Json.Linq;
using TorvaNia.Base.Controllers;
using Xunit;

namespace TorvaNia.Tests
{
    public class StoreTests : AppTest
    {
        /// <summary>
        /// Position for the current-location tests; the store of the same name lists first from
        /// here.
        /// </summary>
        const string Wausau = "44.96,-89.63";

        /// <summary>
        /// Type name of the page on top, used to check where navigation landed.
        /// </summary>
        static string PageName => Phone.Page.GetType().Name;

        /// <summary>The store names the list shows, in order.</summary>
        static string[] Listed(string screen) =>
            Regex.Matches(screen, @"Label: (TorvaNia [^\n]+)").Select(m => m.Groups[1].Value).ToArray();

        /// <summary>
        /// Store names from map pins, in pin order; the lazy match stops before the optional spaces
        /// and "&gt;" that end a pin line, and Trim drops any spaces left over.
        /// </summary>
        static string[] Pins(string screen) =>
            Regex.Matches(screen, @"Pin: (TorvaNia [^\n]+?)\s*>").Select(m => m.Groups[1].Value.Trim()).ToArray();

        /// <summary>
        /// ID of the store saved as the user's store, or 0 when none is set.
        /// </summary>
        static int MyStore => Phone.Run(() => StoreLocatorController.TryGetCurrentStore()?.iStoreID ?? 0);

        /// <summary>The phone's last known position (TORVANIA_POSITION) for the body, then the default again.</summary>
        static void At(string position, Action body)
        {
            // Setting null later removes the variable, so the default position applies again even
            // when the body throws.
            Environment.SetEnvironmentVariable("TORVANIA_POSITION", position);
            try { body(); }
            finally { Environment.SetEnvironmentVariable("TORVANIA_POSITION", null); }
        }

        static string SearchZip(string zip)
        {
            Type("ZipcodeTextBox", zip);
            Tap("Continue");
            return Phone.Screen;
        }

        [Fact]
        public void ZipSearchShowsDetailsAndMakesItMyStore()
        {
            Tap("Store Locator");
            // Results are ordered nearest first; the nearest shows a distance label of 5.6.
            var list = SearchZip("54467");
            Assert.Equal(new[] { "TorvaNia Pharmacy Stevens Point", "TorvaNia Pharmacy Marshfield", "TorvaNia Pharmacy Wausau", "TorvaNia Pharmacy Abbotsford" }, Listed(list));
            Assert.Contains("Label: 5.6", list);
            // Details show the pharmacy phone and hours; Call and Directions go to the device log
            // as a dial and as a map query holding the street.
            Tap("TorvaNia Pharmacy Stevens Point");
            Tap("View Details");
            var details = Phone.Screen;
            Assert.Contains("Pharmacy - (715) 555-0301", details);
            Assert.Contains("Sun Closed", details);
            Tap("Call");
            Tap("Directions");
            Assert.Contains(Phone.DeviceLog, l => l.Contains("Dial 7155550301"));
            Assert.Contains(Phone.DeviceLog, l => l.Contains("1500+Division+St"));
            // Choosing from the plain locator returns home, saves store 103 as the user's store
            // and pre-fills it in a refill.
            Tap("Choose this store");
            Assert.Equal("HomePageC", PageName);
            Assert.Equal(103, MyStore);
            Tap("Refill");
            Assert.Contains("TorvaNia Pharmacy Stevens Point", Phone.Screen);
        }

        [Fact]
        public void LocationSearchListsAndMapsStoresNearThePhone() => At(Wausau, () =>
        {
            Tap("Store Locator");
            Tap("Use Current Location");
            var list = Phone.Screen;
            Assert.Equal("TorvaNia Pharmacy Wausau", Listed(list).First());
            Assert.Equal(5, Listed(list).Length);
            Assert.Contains("Label: 1.4", list);
            // The location search sends the position in the request body.
            Assert.Contains(Server.Requests, r => r.Path.EndsWith("Store/GetStores") && r.Body.Contains("44.96"));
            Tap("Map");
            Assert.Equal(5, Pins(Phone.Screen).Length);
        });

        [Fact]
        public void PickingAStoreForARefillReturnsToTheRefillWithIt()
        {
            // The refill flow opens the search for a pick-up location with the pharmacy filter
            // forced on and the filter toggle hidden, so non-pharmacy stores are not offered.
            Tap("Refill");
            Type("FirstName", "Jane");
            Type("LastName", "Doe");
            Type("RxNumber1", "1000103");
            Tap("Continue");
            Assert.Contains("Pick-Up Location", Phone.Screen);
            Tap("Use Current Location");
            var list = Phone.Screen;
            Assert.DoesNotContain("Show Filters", list);
            Assert.DoesNotContain("TorvaNia Market Medford", list);   // the pharmacy filter is on
            Tap("TorvaNia Pharmacy Marshfield");
            // Choosing returns to the refill form and also makes store 101 the user's store.
            Tap("Choose Store");
            Assert.Equal("RefillAutofill", PageName);
            Assert.Equal(101, MyStore);
        }

        /// <summary>
        /// A zip that is empty or shorter than five digits is rejected with no request. A valid zip
        /// with no stores nearby, or a far position, gives "No Stores!". The values "off" and
        /// "none" make the location lookup fail or the network unavailable. After OK, the search
        /// page stays.
        /// </summary>
        [Theory]
        [InlineData("", null, "Please enter a valid 5-digit ZIP code.")]
        [InlineData("5446", null, "Please enter a valid 5-digit ZIP code.")]
        [InlineData("90210", null, "No Stores!")]
        [InlineData(null, "34.09,-118.40", "No Stores!")]
        [InlineData(null, "off", "Your location could not be found.")]
        [InlineData(null, "none", "Network not available")]
        public void SearchProblemsShowTheirAlerts(string zip, string position, string alert) => At(position, () =>
        {
            Tap("Store Locator");
            if (zip != null)
                SearchZip(zip);
            else
                Tap("Use Current Location");
            Assert.Contains(alert, Phone.Screen);
            if (zip != null)   // the zip is checked on the phone first
                Assert.Equal(zip == "90210", Server.Requests.Any(r => r.Path.EndsWith("Store/GetStoresByZip")));
            Tap("OK");
            Assert.Equal("StoreSearch", PageName);
        });

        [Fact]
        public void FiltersFromTheBrandNarrowListAndMap() => At(Wausau, () =>
        {
            Tap("Store Locator");
            Tap("Use Current Location");
            // Filter names come from the brand and start unchecked.
            Tap("Show Filters");
            Assert.Equal(new[] { "Pharmacy", "Drive-Thru", "Immunizations" },
                Regex.Matches(Phone.Screen, @"CheckBox: \[ \] ""([^""]+)""").Select(m => m.Groups[1].Value));
            // Checked filters combine: Drive-Thru leaves two stores and adding Immunizations
            // leaves one. Unchecking it brings back two, and the map pins match the list.
            Tap("Drive-Thru");
            var drive = new[] { "TorvaNia Pharmacy Stevens Point", "TorvaNia Pharmacy Marshfield" };
            Assert.Equal(drive, Listed(Phone.Screen));
            Tap("Immunizations");
            Assert.Equal(new[] { "TorvaNia Pharmacy Marshfield" }, Listed(Phone.Screen));
            Tap("Immunizations");
            Tap("Map");
            Assert.Equal(drive, Pins(Phone.Screen));
        });

        [Fact]
        public void StoreWithoutAPositionIsListedButLeftOffTheMap()
        {
            // Copies the first store under a new ID and name with null coordinates.
            var unplaced = (JObject)Server.Stores[0].DeepClone();
            unplaced["iStoreID"] = 199;
            unplaced["nvcStoreName"] = "TorvaNia Pharmacy Marshfield East";
            unplaced["fLatitude"] = null;
            unplaced["fLongitude"] = null;
            Server.Stores.Add(unplaced);
            Server.Zips.Remove("54449");   // a zip without a known position: its stores come as they are
            Tap("Store Locator");
            // The store without coordinates is still listed but gets no pin.
            Assert.Equal(new[] { "TorvaNia Pharmacy Marshfield", "TorvaNia Pharmacy Marshfield East" }, Listed(SearchZip("54449")));
            Tap("Map");
            Assert.Equal(new[] { "TorvaNia Pharmacy Marshfield" }, Pins(Phone.Screen));
        }

        /// <summary>Opens the store search from the flow that picks a store.</summary>
        static void OpenSearchFrom(string flow)
        {
            // Each case walks its flow up to the point where a store must be picked; the patient
            // flow logs in first. Every path must end on StoreSearch.
            switch (flow)
            {
                case "Refill":
                    Tap("Refill");
                    Type("FirstName", "Jane");
                    Type("LastName", "Doe");
                    Type("RxNumber1", "1000103");
                    Tap("Continue");
                    break;
                case "Transfer":
                    Tap("Transfer");
                    Type("firstName", "Jane");
                    Type("lastName", "Doe");
                    Type("dateOfBirth", "04-12-1980");
                    Type("phone", "7155551234");
                    Tap("Continue");
                    Type("phone", "7155559999");
                    Type("rxNumber", "7654321");
                    Tap("Continue");
                    break;
                case "Patient":
                    Tap("My Account");
                    Type("Username", "jdoe");
                    Type("Password", "Refill2024");
                    Tap("Log In");
                    Tap("Add Patient");
                    Tap("No pharmacy chosen");
                    break;
                case "Account":
                    Tap("My Account");
                    Tap("Create Account");
                    Tap("No pharmacy chosen");
                    break;
                default:
                    Tap("Store Locator");
                    break;
            }
            Assert.Equal("StoreSearch", PageName);
        }

        [Theory]
        [InlineData("Locator", "HomePageC", "Store Locator", "HomePageC")]
        [InlineData("Refill", "RefillRxNumbers", "Continue", "HomePageC")]
        [InlineData("Transfer", "TransferOldPharmacyInfo", "Continue", "HomePageC")]
        [InlineData("Account", "CreateAccount", "No pharmacy chosen", "CreateAccount")]
        [InlineData("Patient", "AddPatient", "No pharmacy chosen", "AddPatient")]
        public void BackAndCancelReturnWhereTheFlowSays(string flow, string back, string reopen, string cancel)
        {
            // Back returns to the page that opened the search, and the reopen tap there brings the
            // search back. Cancel then goes home for the locator, refill and transfer flows, but
            // stays on the account or patient page.
            OpenSearchFrom(flow);
            Phone.Back();
            Assert.Equal(back, PageName);
            Tap(reopen);
            Assert.Equal("StoreSearch", PageName);
            Tap("Cancel");
            Assert.Equal(cancel, PageName);
        }

        /// <summary>
        /// After choosing a store for a new account, the app asks whether to make it My Store. Yes
        /// adds a "selectStore" entry to the application properties and No adds none; both return
        /// to the form with the store shown.
        /// </summary>
        [Theory]
        [InlineData("Yes", 101)]
        [InlineData("No", 0)]
        public void ChoosingForANewAccountAsksToMakeItMyStore(string answer, int favourite)
        {
            OpenSearchFrom("Account");
            SearchZip("54449");
            Tap("TorvaNia Pharmacy Marshfield");
            Tap("Choose Store");
            Assert.Contains("My Store", Phone.Screen);
            Tap(answer);
            Assert.Equal("CreateAccount", PageName);
            Assert.Contains("TorvaNia Pharmacy Marshfield", Phone.Screen);
            Assert.Equal(favourite != 0, Phone.Run(() => Xamarin.Forms.Application.Current.Properties.ContainsKey("selectStore")));
        }
    }
}
