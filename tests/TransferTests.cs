/*
 * Walks the prescription transfer wizard: patient page, old pharmacy page with an optional label
 * photo, store pick, review and submit. The helpers fill each page's fields and skip empty ones,
 * so validation tests can leave a field blank. The submitted request is read back as the only
 * transfer the server recorded. Tests check navigation by page type name and check the fields the
 * server stored, image size included.
 */
using System.Linq;
using DeviceStandIn;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TorvaNia.Tests
{
    public class TransferTests : AppTest
    {
        static string PageName => Phone.Page.GetType().Name;

        /// <summary>
        /// Single throws unless exactly one transfer was submitted.
        /// </summary>
        static JObject Transfer => Server.Transfers.Single();

        /// <summary>
        /// Null or empty text types nothing, leaving the field as it was.
        /// </summary>
        static void TypeIfAny(string name, string text)
        {
            if (!string.IsNullOrEmpty(text))
                Type(name, text);
        }

        /// <summary>Transfer from the home page: the patient's information, then Continue.</summary>
        static void EnterPatient(string first = "Jane", string last = "Doe", string dob = "04-12-1980", string phone = "7155551234")
        {
            Tap("Transfer");
            TypeIfAny("firstName", first);
            TypeIfAny("lastName", last);
            TypeIfAny("dateOfBirth", dob);
            TypeIfAny("phone", phone);
            Tap("Continue");
        }

        static void EnterOldPharmacy(string phone = "7155559999", string rx = "7654321", bool photo = false)
        {
            // Asserts the page first, so a failed patient step fails here and not on a missing
            // field.
            Assert.Equal("TransferOldPharmacyInfo", PageName);
            TypeIfAny("phone", phone);
            TypeIfAny("rxNumber", rx);
            if (photo)
                Tap("Rx Label Photo");
            Tap("Continue");
        }

        /// <summary>
        /// Always picks the same store by zip, so submitted transfers carry store 101.
        /// </summary>
        static void ChooseStore()
        {
            Assert.Contains("Transfer Location", Phone.Screen);
            Type("ZipcodeTextBox", "54449");
            Tap("Continue");
            Tap("TorvaNia Pharmacy Marshfield");
            Tap("Choose Store");
        }

        [Fact]
        public void TransferWithLabelPhotoIsSubmittedToTheChosenStore()
        {
            EnterPatient();
            Assert.Equal("TransferOldPharmacyInfo", PageName);
            Type("phone", "7155559999");
            Type("rxNumber", "7654321");
            // The photo button takes a picture at once; tapping the thumbnail opens the review,
            // where Use Photo keeps it.
            Tap("Rx Label Photo");
            Assert.Contains(Phone.DeviceLog, l => l.Contains("Camera took a photo"));
            Tap("Tap the photo to take it again.");
            Assert.Contains("Image ReviewPhoto: (picture)", Phone.Screen);
            Tap("Use Photo");
            Tap("Continue");
            ChooseStore();
            var review = Phone.Screen;
            Assert.Equal("TransferInfoReview", PageName);
            Assert.Contains("Jane Doe", review);
            Assert.Contains("Rx Number: 7654321", review);
            Assert.DoesNotContain("No photo", review);
            Tap("Submit");
            var done = Phone.WaitFor("== TransferSubmitted ==");
            Assert.Contains("received your transfer request", done);
            // The date of birth is typed month-day-year and arrives as a date; _imageBytes is
            // above zero only when a photo was sent.
            var t = Transfer;
            Assert.Equal("Jane", (string)t["nvcFirstname"]);
            Assert.Equal("7155551234", (string)t["vcPatientPhone"]);
            Assert.Equal("7155559999", (string)t["vcStorePhone"]);
            Assert.Equal("7654321", (string)t["vcOriginatingRxNumber"]);
            Assert.Equal(101, (int)t["iStoreID"]);
            Assert.Equal(new System.DateTime(1980, 4, 12), ((System.DateTime)t["dtDateOfBirth"]).Date);
            Assert.True((int)t["_imageBytes"] > 0);
            // A transfer with a photo goes to the image endpoint, one without goes to
            // SubmitTransfer.
            Assert.Contains(Server.Requests, r => r.Path.EndsWith("Refill/SubmitTransferWithImage"));
            Tap("Return Home");
            Assert.Equal("HomePageC", PageName);
        }

        /// <summary>
        /// Each case breaks one rule: a missing required field is named in the alert, and a short
        /// phone or a future birth date gets its own message; OK keeps the patient page.
        /// </summary>
        [Theory]
        [InlineData("", "Doe", "04-12-1980", "7155551234", "- First Name")]
        [InlineData("Jane", "Doe", "", "", "- Date of Birth")]
        [InlineData("Jane", "Doe", "04-12-1980", "715555", "valid 10-digit phone number")]
        [InlineData("Jane", "Doe", "04-12-2999", "7155551234", "valid date of birth")]
        public void PatientInfoProblemsKeepThePage(string first, string last, string dob, string phone, string alert)
        {
            EnterPatient(first, last, dob, phone);
            Assert.Contains(alert, Phone.Screen);
            Tap("OK");
            Assert.Equal("TransferPatientInfo", PageName);
        }

        /// <summary>
        /// Empty fields are named in the alert; a short phone and a negative Rx number are each
        /// rejected as invalid.
        /// </summary>
        [Theory]
        [InlineData("", "7654321", "- Phone")]
        [InlineData("7155559999", "", "- Rx Number")]
        [InlineData("12345", "7654321", "valid pharmacy phone number")]
        [InlineData("7155559999", "-76", "valid Rx number")]
        public void OldPharmacyProblemsKeepThePage(string phone, string rx, string alert)
        {
            EnterPatient();
            EnterOldPharmacy(phone, rx);
            Assert.Contains(alert, Phone.Screen);
            Tap("OK");
            Assert.Equal("TransferOldPharmacyInfo", PageName);
        }

        [Fact]
        public void StepsGoBackInOrderAndKeepWhatWasEntered()
        {
            // Back from each page keeps its entries. From the review, Back returns to the old
            // pharmacy page with the store kept, so Continue goes straight back to the review.
            EnterPatient();
            Phone.Back();
            Assert.Contains("Entry firstName: \"Jane\"", Phone.Screen);
            Tap("Continue");
            EnterOldPharmacy();
            ChooseStore();
            Assert.Equal("TransferInfoReview", PageName);
            Phone.Back();                                 // review → old pharmacy, the store is kept
            Assert.Contains("Entry rxNumber: \"7654321\"", Phone.Screen);
            Tap("Continue");
            Assert.Equal("TransferInfoReview", PageName);
            Tap("New Pharmacy");                          // edit the store: search again
            // Back from the new search lands on the old pharmacy page, and each further Back steps
            // one page until home.
            Phone.Back();
            Assert.Equal("TransferOldPharmacyInfo", PageName);
            Phone.Back();
            Assert.Equal("TransferPatientInfo", PageName);
            Phone.Back();
            Assert.Equal("HomePageC", PageName);
        }

        [Fact]
        public void TransferWithoutPhotoIsSubmittedWithoutImage()
        {
            EnterPatient();
            EnterOldPharmacy();
            ChooseStore();
            Assert.Contains("No photo", Phone.Screen);
            Tap("Submit");
            Phone.WaitFor("== TransferSubmitted ==");
            // Without a photo, the server records zero image bytes and the plain transfer
            // endpoint.
            Assert.Equal(0, (int)Transfer["_imageBytes"]);
            Assert.Contains(Server.Requests, r => r.Path.EndsWith("Refill/SubmitTransfer"));
        }

        [Theory]
        [InlineData("Use Photo", 1)]
        [InlineData("Retake", 2)]
        [InlineData("Cancel", 1)]
        public void PhotoReviewReturnsToTheOldPharmacyPage(string button, int photos)
        {
            // Use Photo and Cancel keep the one picture taken and Retake takes a second; all three
            // end on the old pharmacy page with a picture shown.
            EnterPatient();
            Tap("Rx Label Photo");
            Tap("Tap the photo to take it again.");
            Tap(button);
            Assert.Equal("TransferOldPharmacyInfo", PageName);
            Assert.Contains("Image: (picture)", Phone.Screen);
            Assert.Equal(photos, Phone.DeviceLog.Count(l => l.Contains("Camera took a photo")));
        }
    }
}
