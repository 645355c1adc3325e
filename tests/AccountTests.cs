/*
 * Drives the app through its account screens by tapping and typing on the phone, then checks the
 * page it reaches, the alert it shows, the requests counted on the in-process server, and the
 * server's logins and outbox. The helpers build on each other: LogIn opens My Account and submits
 * credentials, FillAccountForm fills the creation form, and Open reaches each recovery or change
 * page, logging in first for Change Password. Checks that run on the phone are proven by zero
 * requests to the matching path, and server-side results by the seeded jdoe login's stored
 * password. Dispose clears the static user and sets IsSynoLin back to true after every test, so a
 * login or a build switch made by one test does not carry into the next.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using DeviceStandIn;
using TorvaNia.Base.Controllers;
using TorvaNia.Configs;
using Xunit;

namespace TorvaNia.Tests
{
    /// <summary>
    /// The account process: password and fingerprint login, logout, account creation, username and
    /// password recovery, password change; then the rules they rest on.
    /// </summary>
    public class AccountTests : AppTest, IDisposable
    {
        // The logged-in account is a static of the app: a killed app process would lose it.
        public new void Dispose()
        {
            // Clearing the user and restoring IsSynoLin undoes what LogIn and Open("Reset")
            // change, so every test starts logged out on the SynoLin build.
            AccountController.ClearUser(false);
            AppConfigs.IsSynoLin = true;
            base.Dispose();
        }

        /// <summary>
        /// Single throws when the seed holds no jdoe login or more than one, so the password
        /// assertions fail loudly if the seed data changes.
        /// </summary>
        static TorvaNia.Server.Login Jdoe => Server.Logins.Single(l => l.Username == "jdoe");

        /// <summary>
        /// A count of 0 shows a form was refused on the phone, and a count of 1 or more shows it
        /// reached the server.
        /// </summary>
        static int Sent(string path) => Server.Requests.Count(r => r.Path == path);

        /// <summary>
        /// The defaults are jdoe's seeded credentials, and later asserts compare the stored
        /// password against "Refill2024".
        /// </summary>
        static void LogIn(string user = "jdoe", string password = "Refill2024")
        {
            Tap("My Account");
            Type("Username", user);
            Type("Password", password);
            Tap("Log In");
        }

        /// <summary>Types "Name=value;Name=value" into the entries of those names.</summary>
        static void Fill(string fields)
        {
            // Empty entries are skipped, so Fill("") types nothing; the first recovery case relies
            // on this to submit an empty form.
            foreach (var field in fields.Split(';', StringSplitOptions.RemoveEmptyEntries))
                Type(field.Split('=')[0], field.Split('=')[1]);
        }

        static void FillAccountForm(string dob = "02/15/1990", string email = "maria@example.com", string confirm = "Garcia2024", bool terms = true)
        {
            Tap("My Account");
            Tap("Create Account");
            // With the default arguments, every field passes the phone's checks, and only the
            // store is left unchosen, which the last creation case relies on. Every other case
            // changes one argument to raise one alert.
            Fill($"FirstName=Maria;LastName=Garcia;Dob={dob};RxNumber=3000301;Email={email};Username=mgarcia;Password=Garcia2024;PasswordConfirm={confirm}");
            if (terms)
                Tap("TermsOfUse");
        }

        /// <summary>Opens the recovery or change page: from the login page, or from Settings once logged in.</summary>
        static void Open(string page)
        {
            if (page == "Change Password")
            {
                LogIn();
                Phone.WaitFor("== PatientList ==");
                Tap("menu list button");
                Tap("Settings");
            }
            else
            {
                // The flag is set on every Open call other than Change Password, true for all
                // pages except Reset, so a Reset run cannot affect the pages opened after it.
                Phone.Run(() => AppConfigs.IsSynoLin = page != "Reset");   // a PRILALIO build resets instead
                Tap("My Account");
            }
            // Reset has no link of its own; it is reached through "Forgot Password?" while
            // IsSynoLin is false.
            Tap(page == "Reset" ? "Forgot Password?" : page);
        }

        [Fact]
        public void PasswordLoginOpensThePatientList()
        {
            LogIn();
            var list = Phone.WaitFor("== PatientList ==");
            Assert.Contains("Jane Doe", list);
            Assert.Contains("John Doe", list);
            Assert.NotNull(AccountController.UserInfo);
        }

        [Theory]
        [InlineData("", "Please enter your username and password.", 0)]
        [InlineData("Refill2025", "The user name or password is incorrect.", 1)]
        public void RefusedLoginStaysOnTheLoginPage(string password, string alert, int sent)
        {
            // An empty password is refused on the phone, so no SubmitLogin is sent. A wrong
            // password is sent once and refused by the server, and in both cases UserInfo stays
            // null.
            LogIn("jdoe", password);
            Phone.WaitFor(alert);
            Tap("OK");
            Assert.Contains("== AccountLogin ==", Phone.Screen);
            Assert.Null(AccountController.UserInfo);
            Assert.Equal(sent, Sent("Account/SubmitLogin"));
        }

        [Fact]
        public void FingerprintLoginReplaysTheSavedLogin()
        {
            // Enabling the fingerprint before anyone has logged in asks for credentials to save,
            // and that login counts as the first of the two SubmitLogin requests asserted at the
            // end.
            Tap("menu list button");
            Tap("Settings");
            Tap("EnableFingerprint");
            Tap("Log In");
            Type("Username", "jdoe");
            Type("Password", "Refill2024");
            Tap("Log In");
            Phone.WaitFor("== PatientList ==");
            Tap("Log Out");
            Tap("My Account");                         // the saved login starts the prompt by itself
            Phone.WaitFor("Touch sensor");
            Tap("Cancel");
            Phone.WaitFor("BiometricIcon");             // refused: the login page offers it again
            Assert.Null(AccountController.UserInfo);
            Tap("BiometricIcon");
            Tap("Touch sensor");
            Phone.WaitFor("== PatientList ==");
            // The second request is the saved login replayed after the touch; cancelling the
            // prompt sent nothing.
            Assert.Equal(2, Sent("Account/SubmitLogin"));
        }

        [Theory]
        [InlineData("Log Out")]
        [InlineData("menu list button|Log Out")]
        public void LogOutForgetsTheLogin(string taps)
        {
            LogIn();
            Phone.WaitFor("== PatientList ==");
            // The theory logs out both from the patient list and from the menu, and both paths
            // must reach HomePageC with the user cleared.
            foreach (var target in taps.Split('|'))
                Tap(target);
            Phone.WaitFor("== HomePageC ==");
            Assert.Null(AccountController.UserInfo);
            Tap("My Account");
            Phone.WaitFor("== AccountLogin ==");
        }

        [Fact]
        public void CreatedAccountLogsIn()
        {
            FillAccountForm();
            Tap("SelectStoreButton");
            Type("ZipcodeTextBox", "54481");
            Tap("Continue");
            Tap("TorvaNia Pharmacy Stevens Point");
            Tap("Choose Store");
            Tap("No");
            var form = Phone.WaitFor("== CreateAccount ==");       // back from the store, still filled in
            Assert.Contains("Entry Dob: \"02/15/1990\"", form);
            Assert.Contains("CheckBox TermsOfUse: [x]", form);
            Tap("CreateAccountButton");
            Tap("View Patients");
            Assert.Contains("Maria Garcia", Phone.WaitFor("== PatientList =="));
            Tap("Log Out");
            // A fresh login with the new credentials shows the server stored the account, not just
            // the session the app opened after creating it.
            LogIn("mgarcia", "Garcia2024");
            Assert.Contains("Maria Garcia", Phone.WaitFor("== PatientList =="));
        }

        [Theory]
        [InlineData("02/30/1990", "maria@example.com", "Garcia2024", true, "Please enter a valid date of birth")]
        [InlineData("02/15/1990", "maria@example.com", "Garcia2024", false, "Please check the box to accept the terms of use.")]
        [InlineData("02/15/1990", "", "Garcia2024", true, "Please fill in all the required fields.")]
        [InlineData("02/15/1990", "maria@example", "Garcia2024", true, "Please enter a valid email address.")]
        [InlineData("02/15/1990", "maria@example.com", "Garcia2042", true, "The passwords do not match.")]
        [InlineData("02/15/1990", "maria@example.com", "Garcia2024", true, "Please choose the patient's pharmacy.")]
        public void CreateAccountFormIsCheckedBeforeItIsSent(string dob, string email, string confirm, bool terms, string alert)
        {
            // The alert must appear, the form must stay open and CreateLogin must never be sent,
            // so each check has to run before any request.
            FillAccountForm(dob, email, confirm, terms);
            Tap("CreateAccountButton");
            Phone.WaitFor(alert);
            Tap("OK");
            Assert.Contains("== CreateAccount ==", Phone.Screen);
            Assert.Equal(0, Sent("Account/CreateLogin"));
        }

        [Fact]
        public void UsernameIsMailed()
        {
            Open("Forgot Username?");
            Type("Email", "jane.doe@example.com");
            Tap("Send");
            Phone.WaitFor("Your username has been sent to your email.");
            Tap("OK");
            Phone.WaitFor("== AccountLogin ==");
            // Outbox.Last is the newest mail. Its address and the username in its body show that
            // the lookup went by the typed email.
            var mail = Server.Outbox.Last();
            Assert.Equal("jane.doe@example.com", mail.To);
            Assert.Contains("jdoe", mail.Body);
        }

        [Fact]
        public void MailedTemporaryPasswordLogsIn()
        {
            Open("Forgot Password?");
            Type("UserName", "jdoe");
            Tap("Send");
            Phone.WaitFor("A temporary password has been sent to your email.");
            Tap("OK");
            // The temporary password is read from jdoe's mail as "Tmp" followed by six digits.
            // Logging in with it must open the change-password page instead of the patient list.
            var temporary = Regex.Match(Server.Outbox.Last(m => m.To == "jane.doe@example.com").Body, @"Tmp\d{6}").Value;
            Type("Username", "jdoe");
            Type("Password", temporary);
            Tap("Log In");
            Phone.WaitFor("== SynoLinChangePassword ==");
        }

        [Fact]
        public void ChangedPasswordReplacesTheOldOne()
        {
            Open("Change Password");
            Fill("OldPassword=Refill2024;Password=Fresh2025;PasswordConfirm=Fresh2025");
            Tap("Change Password");
            Phone.WaitFor("Your password has been changed.");
            Tap("OK");
            Phone.WaitFor("== HomePageC ==");
            Assert.Equal("Fresh2025", Jdoe.Password);
        }

        [Fact]
        public void PasswordIsResetWithTheAccountDetails()
        {
            Open("Reset");
            // The phone number is typed with punctuation, so the reset form must count digits
            // only; the failing case further down types seven digits.
            Fill("UserName=jdoe;LastName=Doe;Email=jane.doe@example.com;Phone=(715) 555-0143;ZipCode=54449;Password=Fresh2025;PasswordConfirm=Fresh2025");
            Tap("Send");
            Phone.WaitFor("Your password has been reset.");
            Tap("OK");
            Phone.WaitFor("== AccountLogin ==");
            Assert.Equal("Fresh2025", Jdoe.Password);
        }

        [Theory]
        [InlineData("Forgot Username?", "", "Please fill in the required fields.")]
        [InlineData("Forgot Username?", "Email=jane.doe@example", "Please enter a valid email address.")]
        [InlineData("Forgot Username?", "Email=nobody@example.com", "No account uses this e-mail address.")]
        [InlineData("Forgot Password?", "Email=jane.doe", "Please enter a valid email address.")]
        [InlineData("Forgot Password?", "UserName=nobody", "No account matches this user name or e-mail address.")]
        [InlineData("Change Password", "OldPassword=Refill2024;Password=Fresh2025", "Please fill in the required fields.")]
        [InlineData("Change Password", "OldPassword=Refill2024;Password=Fresh2025;PasswordConfirm=Fresh2052", "The passwords do not match.")]
        [InlineData("Change Password", "OldPassword=Refill2025;Password=Fresh2025;PasswordConfirm=Fresh2025", "The current password is incorrect.")]
        [InlineData("Reset", "UserName=jdoe;LastName=Doe;Email=jane.doe@example.com;Phone=555-0143;ZipCode=54449;Password=Fresh2025;PasswordConfirm=Fresh2025", "Please enter a valid 10-digit phone number.")]
        [InlineData("Reset", "UserName=jdoe;LastName=Doe;Email=jane.doe@example.com;Phone=7155550143;ZipCode=5444;Password=Fresh2025;PasswordConfirm=Fresh2025", "Please enter a valid 5-digit ZIP code.")]
        [InlineData("Reset", "UserName=jdoe;LastName=Dough;Email=jane.doe@example.com;Phone=7155550143;ZipCode=54449;Password=Fresh2025;PasswordConfirm=Fresh2025", "The information entered does not match our records.")]
        public void RecoveryAndChangeFormsShowTheirAlerts(string page, string fields, string alert)
        {
            Open(page);
            Fill(fields);
            Tap(page == "Change Password" ? "Change Password" : "Send");
            Phone.WaitFor(alert);
            Tap("OK");
            // The cases mix phone-side and server-side refusals, and none of them may change the
            // seeded password.
            Assert.Equal("Refill2024", Jdoe.Password);
        }

        [Fact]
        public void TemporaryPasswordMustBeChangedBeforeTheAccountOpens()
        {
            // Setting the flag on the server login before logging in forces the change page. Once
            // the password is changed, the flag must be cleared, and My Account then opens the
            // patient list.
            Jdoe.TemporaryPassword = true;
            LogIn();
            var screen = Phone.WaitFor("== SynoLinChangePassword ==");
            Assert.DoesNotContain("Button: Cancel", screen);
            Assert.DoesNotContain("menu list button", screen);
            Phone.Back();                               // back does not get past it either
            Phone.WaitFor("== SynoLinChangePassword ==");
            Fill("OldPassword=Refill2024;Password=Fresh2025;PasswordConfirm=Fresh2025");
            Tap("Change Password");
            Tap("OK");
            Phone.WaitFor("== HomePageC ==");
            Tap("My Account");
            Phone.WaitFor("== PatientList ==");
            Assert.False(Jdoe.TemporaryPassword);
        }

        [Fact]
        public void ExpiredSessionAsksForTheLoginAgain()
        {
            LogIn();
            Phone.WaitFor("== PatientList ==");
            Tap("menu list button");
            Tap("Home");
            // The app still holds the user when the sessions expire. The next My Account tap must
            // clear UserInfo and show the login page instead of the patient list.
            Server.ExpireSessions();
            Tap("My Account");
            Phone.WaitFor("== AccountLogin ==");
            Assert.Null(AccountController.UserInfo);
        }
    }
}
