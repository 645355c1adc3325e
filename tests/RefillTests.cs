/*
 * Walks the refill flow: Rx numbers page, store search, the optional autofill and pickup-time
 * steps, review, submit and result. EnterRx and ChooseStore cover the first two steps, and the
 * FeatureMask set on the app thread decides which optional steps follow the store. Server.Refills
 * records the one batch a test submits, so assertions check what the app sent, such as autofill
 * and entry method, the refill date, and the transfer target. A scan session built in the test
 * feeds a barcode to the scan listener.
 */
using System.Collections.Generic;
using System.Linq;
using DeviceStandIn;
using Newtonsoft.Json.Linq;
using ScanditBarcodePicker.Android;
using ScanditBarcodePicker.Android.Recognition;
using TorvaNia.Base.Services;
using TorvaNia.RxWebApi;
using TorvaNia.Server;
using Xunit;

namespace TorvaNia.Tests
{
    public class RefillTests : AppTest
    {
        /// <summary>Refill from the home page: the names and one typed Rx number, then Continue.</summary>
        static string EnterRx(string rx = "1000103", string first = "Jane", string last = "Doe")
        {
            Tap("Refill");
            Type("FirstName", first);
            Type("LastName", last);
            Type("RxNumber1", rx);
            Tap("Continue");
            return Phone.Screen;
        }

        /// <summary>The store locator in the refill: a zip code, then the store's Choose Store.</summary>
        static string ChooseStore(string zip = "54449", string store = "TorvaNia Pharmacy Marshfield")
        {
            // Waits for the store search so that the zip code is not typed into the page before
            // it.
            Phone.WaitFor("== StoreSearch ==");
            Type("ZipcodeTextBox", zip);
            Tap("Continue");
            Tap(store);
            Tap("Choose Store");
            return Phone.Screen;
        }

        static void SetFeatures(FeatureMask mask) => Phone.Run(() => Features.FeatureMask = mask);

        /// <summary>
        /// Each test submits at most one batch; Single fails if there is none or more than one.
        /// </summary>
        static Batch Refill => Server.Refills.Single();

        [Fact]
        public void TypedRxNumberIsRefilledAndMedSyncRequested()
        {
            EnterRx();
            Assert.Contains("== RefillAutofill ==", ChooseStore());
            // Turns on autofill for that prescription.
            Tap("1000103 > Switch");
            Tap("Continue");
            Phone.WaitFor("== RefillPickupTime ==");
            Tap("Continue");
            Assert.Contains("Switch: on", Phone.WaitFor("== RefillReview =="));
            Tap("Submit");
            var screen = Phone.WaitFor("== RefillResult ==");
            Assert.Contains("Refill request submitted.", screen);
            Assert.True(Refill.Submitted);
            // The batch records autofill as requested and entry method 1 for this typed number.
            Assert.Equal(1, (int)Refill.RxSet[0]["iAutoRefillRequested"]);
            Assert.Equal(1, (int)Refill.RxSet[0]["iRxEntryMethod"]);
            Assert.NotNull(Refill.dtRefillDate);
            // After the submit, asking for a medication sync call records a lead on the same batch
            // and stays on the result page.
            Tap("Medication Sync");
            Tap("Yes, Call Me");
            Assert.True(Refill.MedSyncLead);
            Assert.Contains("== RefillResult ==", Phone.Screen);
        }

        /// <summary>
        /// A scan session holding one ITF barcode with the given data, handed to the scan listener
        /// as a scanner would.
        /// </summary>
        sealed class Scan : IScanSession
        {
            public Scan(string data) => NewlyRecognizedCodes = new List<Barcode> { new Barcode("itf", data) };
            public IList<Barcode> NewlyRecognizedCodes { get; }
            public void StopScanning() { }
        }

        [Fact]
        public void ScannedLabelBarcodeFillsTheRxNumber()
        {
            Tap("Refill");
            // Without a licence the scanner reports the missing key, so the scan is delivered by
            // hand to the top activity.
            Assert.Contains("Scandit: no valid licence key", Tap("Scan Rx Label") + Phone.Screen);
            Phone.Run(() => ((IOnScanListener)Activities.Top).DidScan(new Scan("01011000103")));
            var screen = Phone.WaitFor(s => s.Contains("== RefillRxNumbers ==") && s.Contains("\"1000103\""));
            // The scanned number fills the first field and leaves the second empty.
            Assert.Contains("Entry RxNumber2: \"\"", screen);
        }

        [Theory]
        [InlineData("", "1000103", "Please enter a valid name.")]
        [InlineData("Doe", "", "Please enter at least one Rx number.")]
        [InlineData("Doe", "12", "is not a valid Rx number")]
        [InlineData("Doe", "9999999", "Rx number 9999999 was not found")]
        public void RxNumbersPageShowsWhyItCannotGoOn(string last, string rx, string alert)
        {
            // Each case fails a different check (empty last name, no number, too short, unknown to
            // the server), and the page stays open.
            var screen = EnterRx(rx, "Jane", last);
            Assert.Contains(alert, screen);
            Assert.Contains("== RefillRxNumbers ==", screen);
        }

        [Theory]
        [InlineData(1, 1, "Continue", "== RefillAutofill ==")]
        [InlineData(2, 0, "OK", "== StoreList ==")]
        public void StoreMessageIsShownBeforeTheStoreIsTaken(int type, int allowRefills, string answer, string next)
        {
            // Attaches a notice to store 101, the one chosen below. Type 1 with refills allowed
            // goes on to autofill, while type 2 without refills returns to the store list after
            // OK.
            Server.Stores.First(s => (int)s["iStoreID"] == 101)["_message"] = new JObject
            {
                ["messageType"] = type, ["allowRefills"] = allowRefills, ["messageHeader"] = "Notice", ["messageBody"] = "Store notice",
            };
            EnterRx();
            Assert.Contains("Store notice", ChooseStore());
            Tap(answer);
            Assert.Contains(next, Phone.Screen);
        }

        [Theory]
        [InlineData(FeatureMask.None, "== RefillReview ==")]
        [InlineData(FeatureMask.AutoRefill, "== RefillAutofill ==")]
        [InlineData(FeatureMask.RefillPickupTime, "== RefillPickupTime ==")]
        public void AutofillAndPickupTimeStepsFollowTheFeatures(FeatureMask mask, string next)
        {
            SetFeatures(mask);
            EnterRx();
            // With no optional feature, the review follows the store directly and shows no Pickup
            // Time section.
            Assert.Contains(next, ChooseStore());
            if (mask == FeatureMask.None)
                Assert.DoesNotContain("Pickup Time", Phone.Screen);
        }

        [Theory]
        [InlineData(FeatureMask.AutoRefill | FeatureMask.RefillPickupTime, "RefillPickupTime", "RefillRxNumbers", "HomePageC")]
        [InlineData(FeatureMask.None, "RefillRxNumbers", "HomePageC")]
        public void BackGoesToTheStepBefore(FeatureMask mask, params string[] pages)
        {
            SetFeatures(mask);
            EnterRx();
            ChooseStore();
            // Continue is tapped at most twice, through whichever optional steps are on, until the
            // review shows.
            for (int i = 0; i < 2 && !Phone.Screen.Contains("== RefillReview =="); i++)
                Tap("Continue");
            foreach (var page in pages)
            {
                Tap("back button");
                var screen = Phone.Screen;
                Assert.Contains($"== {page} ==", screen);
                // Going back to the Rx numbers page keeps the typed number.
                if (page == "RefillRxNumbers")
                    Assert.Contains("\"1000103\"", screen);
            }
        }

        [Theory]
        [InlineData("Pharmacy", "StoreSearch")]
        [InlineData("Name", "RefillRxNumbers")]
        [InlineData("Rx Numbers", "RefillRxNumbers")]
        [InlineData("Pickup Time", "RefillPickupTime")]
        public void EachPartOfTheReviewCanBeEditedAndComesBack(string part, string page)
        {
            EnterRx();
            ChooseStore();
            Tap("1000103 > Switch");
            Tap("Continue");
            Tap("Continue");
            // Edit buttons are scoped by section name; a store edit needs a new store, while other
            // pages just continue back to the review.
            Tap(part + " > Edit");
            Assert.Contains($"== {page} ==", Phone.Screen);
            if (page == "StoreSearch")
                ChooseStore();
            else
                Tap("Continue");
            var screen = Phone.WaitFor("== RefillReview ==");
            // The autofill switch set earlier survives the edit.
            Assert.Contains("Switch: on", screen);
        }

        [Fact]
        public void RxTheServerRefusesShowsWhyOnTheResult()
        {
            // No optional steps, so Submit is on the page that follows the store.
            SetFeatures(FeatureMask.None);
            // This prescription is already ready for pickup, so the server refuses it.
            EnterRx("1000101");
            ChooseStore();
            Tap("Submit");
            var screen = Phone.WaitFor("== RefillResult ==");
            Assert.Contains("This prescription is ready for pickup.", screen);
            Assert.DoesNotContain("Refill request submitted.", screen);
        }

        [Fact]
        public void RxFromAnotherStoreIsSubmittedAsInternalTransfer()
        {
            EnterRx();
            // Choosing a store other than the one that filled the prescription makes the batch an
            // internal transfer, with the chosen store as its target.
            ChooseStore("54401", "TorvaNia Pharmacy Wausau");
            Tap("Continue");
            Tap("Continue");
            Tap("Submit");
            var screen = Phone.WaitFor("== TransferSubmitted ==");
            Assert.Contains("originally filled at different stores", screen);
            Assert.True(Refill.bIsInternalTransfer && Refill.Submitted);
            Assert.Equal(102, Refill.iTargetStoreID);
        }
    }
}
