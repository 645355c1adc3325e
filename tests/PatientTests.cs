/*
 * Logs into the seeded account and exercises the patient profile: the patient list, PIN
 * validation, adding and removing patients, prescription groups, batch refill, detail, cancel and
 * the idle timeout. Unlike the home tests, these keep the base class's default construction and
 * begin by tapping on the home page. Assertions read the screen dump, where lines such as "Label
 * title:" and "Label:" describe the rendered controls. They also read the test server's records of
 * requests, logins, outgoing texts and cancel requests.
 */
using System;
using System.Linq;
using DeviceStandIn;
using TorvaNia.Base.Services;
using TorvaNia.Configs;
using Xunit;

namespace TorvaNia.Tests
{
    /// <summary>The patient profile: patient list, PIN, add and remove, prescriptions, batch refill, detail, timeout.</summary>
    public class PatientTests : AppTest
    {
        /// <summary>
        /// Logs in with the seeded account and waits for either the patient list or, when the
        /// account opens one patient directly, that patient's prescriptions; returns that screen.
        /// </summary>
        static string LogIn()
        {
            Tap("My Account");
            Type("Username", "jdoe");
            Type("Password", "Refill2024");
            Tap("Log In");
            return Phone.WaitFor(s => s.Contains("== PatientList ==") || s.Contains("== PatientPrescriptions =="));
        }

        /// <summary>
        /// Opens the account owner's prescriptions from the patient list.
        /// </summary>
        static string OpenJane()
        {
            LogIn();
            Tap("Jane Doe");
            return Phone.WaitFor("== PatientPrescriptions ==");
        }

        /// <summary>
        /// Counts requests whose path ends with the given API path, to tell whether the app asked
        /// the server at all.
        /// </summary>
        static int Requests(string path) => Server.Requests.Count(r => r.Path.EndsWith(path));

        /// <summary>The section title a prescription is listed under.</summary>
        static string GroupOf(string screen, string rx)
        {
            // Finds the line of the prescription's label, then the nearest section title above it;
            // Substring(13) drops the 13-character "Label title: " prefix. If the label is
            // missing, FindIndex gives -1, Take yields nothing and Last throws, failing the test.
            var lines = screen.Split('\n');
            return lines.Take(Array.FindIndex(lines, l => l.Trim() == "Label: " + rx)).Last(l => l.StartsWith("Label title: ")).Substring(13);
        }

        [Fact]
        public void PatientListOpensThePrescriptionsAndHistory()
        {
            var list = LogIn();
            Assert.Contains("Jane Doe", list);
            Assert.Contains("Label: Validate", list);               // John Doe is not activated yet
            Tap("Jane Doe");
            var screen = Phone.WaitFor("== PatientPrescriptions ==");
            // Each seeded prescription's flags put it in a different section.
            Assert.Equal("Ready for Pickup", GroupOf(screen, "1000101"));
            Assert.Equal("In Progress", GroupOf(screen, "1000102"));
            Assert.Equal("Ready to Refill", GroupOf(screen, "1000104"));
            Assert.Equal("Filled", GroupOf(screen, "1000105"));
            Tap("History");
            Assert.Contains("11/1/2025", Phone.Screen);              // Lisinopril's last fill
        }

        [Theory]
        [InlineData(1, 1, 1, "Ready for Pickup")]
        [InlineData(0, 1, 1, "In Progress")]
        [InlineData(0, 0, 1, "Ready to Refill")]
        [InlineData(0, 0, 0, "Filled")]
        public void EachPrescriptionGoesToTheFirstGroupItsFlagsName(int ready, int inProgress, int refillable, string group)
        {
            // Searches every seeded patient for the prescription and sets its three flags before
            // the app loads it.
            var rx = Server.Patients.SelectMany(p => p["_prescriptions"]).Single(r => (string)r["rxNum"] == "1000103");
            rx["isReadyAndWaiting"] = ready;
            rx["isInProgress"] = inProgress;
            rx["isRefillable"] = refillable;
            // The flags are checked in order, ready, then in progress, then refillable: with ready
            // and in progress both 1, ready wins, and with all three 0 the prescription falls to
            // Filled.
            Assert.Equal(group, GroupOf(OpenJane(), "1000103"));
        }

        [Fact]
        public void PinSentByTextActivatesThePatient()
        {
            LogIn();
            Tap("John Doe");
            // A wrong but well-formed PIN goes to the server and is refused there.
            Type("PINIdNumberFrame", "1111");
            Tap("Submit");
            Assert.Contains("The PIN is incorrect", Phone.WaitFor("Validation Failed"));
            Tap("OK");
            Tap("John Doe");
            Tap("Send PIN");
            // Only the last four digits of the phone number are shown, both before and after
            // sending.
            Assert.Contains("ending in: 0187.", Phone.Screen);
            Tap("Send");
            Assert.Contains("ending in 0187", Phone.Screen);
            Tap("OK");
            // The PIN is the last word of the latest text the server sent to that number, with its
            // trailing period trimmed.
            var pin = Server.Outbox.Last(m => m.To == "sms:7155550187").Body.Split(' ').Last().TrimEnd('.');
            Tap("John Doe");
            Type("PINIdNumberFrame", pin);
            Tap("Submit");
            Assert.Contains("The patient has been validated.", Phone.Screen);
            Tap("OK");
            // Once validated, the patient opens straight into prescriptions.
            Assert.Contains("TitleBarLabel: John Doe", Phone.WaitFor("== PatientPrescriptions =="));
        }

        [Theory]
        [InlineData("")]
        [InlineData("123")]
        [InlineData("12a4")]
        public void MalformedPinIsRefusedWithoutAskingTheServer(string pin)
        {
            LogIn();
            Tap("John Doe");
            Type("PINIdNumberFrame", pin);
            Tap("Submit");
            Assert.Contains("Please enter a valid PIN.", Phone.Screen);
            Tap("OK");
            Assert.Contains("PINIdNumberFrame", Phone.Screen);        // the PIN dialog opens again
            // Empty, short or non-digit input is refused on the device, so no validation request
            // reaches the server.
            Assert.Equal(0, Requests("Patient/ValidatePatientPIN"));
        }

        [Fact]
        public void AddedPatientIsListedToBeValidated()
        {
            LogIn();
            Tap("Add Patient");
            Type("First Name", "Maria");
            Type("Last Name", "Garcia");
            Type("DOB", "02/15/1990");
            Type("Rx Number", "3000301");
            Type("Account Password", "Refill2024");
            // The store is picked through the store search and then not saved as the user's store,
            // which returns to the form with its fields kept.
            Tap("SelectStoreButton");
            Type("ZipcodeTextBox", "54481");
            Tap("Continue");
            Tap("TorvaNia Pharmacy Stevens Point");
            Tap("Choose Store");
            Tap("No");                                             // not saved as my store
            Assert.Contains("Entry DOB: \"02/15/1990\"", Phone.WaitFor("== AddPatient =="));
            // Scoped with ">" like the other taps, to pick one of the controls sharing the Add
            // Patient text.
            Tap("Add Patient > Add Patient");
            var list = Phone.WaitFor("== PatientList ==");
            Assert.Contains("Maria Garcia", list);
            // The server must link the new patient's token to the login, not only show the name.
            Assert.Contains(Server.Logins.Single(l => l.Username == "jdoe").Patients, t => Server.Patients.Any(p => (string)p["vcFirstName"] == "Maria" && (Guid)p["idPatientToken"] == t));
        }

        [Fact]
        public void RemovedPatientLeavesTheListButTheOwnerCannot()
        {
            LogIn();
            // Deleting the owner is refused with an alert, and the list stays as it was.
            Tap("Jane Doe > Delete");
            Assert.Contains("The account owner cannot be removed.", Phone.Screen);
            Tap("OK");
            Tap("John Doe > Delete");
            Tap("Yes");
            var list = Phone.WaitFor(s => !s.Contains("John Doe"));
            Assert.Contains("Jane Doe", list);
            // After the removal, exactly one patient remains linked to the login.
            Assert.Single(Server.Logins.Single(l => l.Username == "jdoe").Patients);
        }

        [Fact]
        public void BatchRefillOfCheckedPrescriptionsReachesTheReview()
        {
            OpenJane();
            // Checking a prescription brings up an autofill question; Yes answers it before the
            // batch goes on.
            Tap("Metformin > refillCheckBox");
            Tap("Levothyroxine > refillCheckBox");
            Assert.Contains("Autofill is on", Phone.Screen);
            Tap("Yes");
            // The button label counts the checked prescriptions.
            Tap("Refill (2)");
            Phone.WaitFor("== RefillPickupTime ==");
            Tap("Continue");
            var review = Phone.WaitFor("== RefillReview ==");
            // The review names the store, both prescription numbers and the patient.
            Assert.Contains("TorvaNia Pharmacy Marshfield", review);
            Assert.Contains("1000103", review);
            Assert.Contains("1000104", review);
            Assert.Contains("Jane Doe", review);
        }

        [Fact]
        public void DetailShowsThePrescriptionAndCallsStoreAndPrescriber()
        {
            OpenJane();
            Tap("Atorvastatin");
            var detail = Phone.WaitFor("== PatientPrescriptionDetail ==");
            // The detail shows status, price, the pharmacy's phone and address, and the
            // prescriber.
            foreach (var text in new[] { "Label: In Progress", "$6.25", "(715) 555-0101", "1001 N Central Ave", "Emily Hart" })
                Assert.Contains(text, detail);
            Tap("Pharmacy > Call");
            Tap("Prescriber > Call");
            // Each Call button opens a tel: link, so both numbers appear in the device log.
            Assert.Contains(Phone.DeviceLog, l => l.Contains("tel:7155550101"));
            Assert.Contains(Phone.DeviceLog, l => l.Contains("tel:7155550900"));
        }

        [Fact]
        public void DrugImageIsLookedUpByNdcAndEnlarged()
        {
            OpenJane();
            Tap("Metformin");
            // The image name is built from the drug's NDC.
            var image = "GetImage?name=ndc-00093104801.png";
            Assert.Contains(image, Phone.WaitFor("== PatientPrescriptionDetail =="));
            // The drug details are fetched once, for the detail page.
            Assert.Equal(1, Requests("Patient/GetMediSpanDrugDetails"));
            Tap(image);
            var review = Phone.WaitFor("== DrugImageReview ==");
            Assert.Contains("Rx Image", review);
            Assert.Contains("Image DrugImage: http://127.0.0.1:5080/production/Company/" + image, review);
            // System back from the enlarged image is expected to end on the prescriptions page.
            Phone.Back();
            Phone.WaitFor("== PatientPrescriptions ==");
        }

        [Fact]
        public void InProgressRequestIsCancelled()
        {
            OpenJane();
            Tap("Atorvastatin");
            Tap("Request Cancel");
            // The cancel reaches the server as exactly one request for that number, and the detail
            // page then marks it as requested.
            Assert.Contains("Your request to cancel Rx 1000102 was received.", Phone.Screen);
            Tap("OK");
            Assert.Contains("RequestedLabel: Cancel requested", Phone.Screen);
            Assert.Equal("1000102", (string)Server.CancelRequests.Single()["rxNum"]);
        }

        [Fact]
        public void IdleProfileTimesOutAndLogsOut()
        {
            // A one-second limit, set on the app thread before the profile opens, lets the idle
            // timeout fire within the test.
            Phone.Run(() => AppConfigs.PatientProfileLimit = TimeSpan.FromSeconds(1));
            OpenJane();
            Phone.WaitFor("Your session has timed out. Please log in again.");
            Tap("OK");
            // After the timeout the app goes home and is logged out, so My Account asks for a
            // login again.
            Phone.WaitFor("== HomePageC ==");
            Tap("My Account");
            Assert.Contains("== AccountLogin ==", Phone.Screen);
        }

        [Fact]
        public void OnePatientPerAccountOpensTheOwnersPrescriptions()
        {
            // In one-patient mode, login skips the list and opens the owner's prescriptions; back
            // then goes home, not to a list.
            Phone.Run(() => Features.IsOnePatientPerAccount = true);
            Assert.Contains("TitleBarLabel: Jane Doe", LogIn());
            Tap("back button");
            Phone.WaitFor("== HomePageC ==");
        }
    }
}
