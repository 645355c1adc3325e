// Stands in for the web API's Account and Patient controllers: logins (create, log in, sessions,
// password and e-mail changes, recovery by mail, temporary passwords), SMS link set-up and opt-out,
// the patients of a login (add, remove, authorise with a PIN sent by text), prescription profiles,
// drug details and cancel requests.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TorvaNia.Server
{
    public sealed partial class ServerState
    {
        void RegisterAccount()
        {
            Route("Account/CreateLogin", CreateLogin);
            Route("Account/SubmitLogin", SubmitLogin);
            Route("Account/VerifySession", c => { RequireSession(c.SessionId); return ""; });
            Route("Account/UpdatePassword", UpdatePassword);
            Route("Account/UpdateEmail", UpdateEmail);
            Route("Account/RecoverPassword", RecoverPassword);
            Route("Account/RecoverUserName", RecoverUserName);
            Route("Account/RecoverLogin", RecoverUserName);
            Route("Account/PDXResetPassword", ResetPassword);
            Route("Account/PRILALIOResetPassword", ResetPassword);
            Route("Account/PDXSMSLinkSetupRequest", SmsLink);
            Route("Account/AddPatientAccount", AddPatient);
            Route("Account/RemovePatientAccount", RemovePatient);
            Route("Patient/AuthorizeNewPatient", AddPatient);
            Route("Patient/RemovePatient", RemovePatient);
            Route("Patient/GetPatientsForUser", GetPatientsForUser);
            Route("Patient/SendAuthenticationPIN", SendPIN);
            Route("Patient/ResendPatientPIN", SendPIN);
            Route("Patient/ValidatePatientPIN", ValidatePIN);
            Route("Patient/GetPatientProfile", GetPatientProfile);
            Route("Patient/GetMediSpanDrugDetails", GetDrugDetails);
            Route("Patient/RXCancelRequest", CancelRequest);
        }

        // ---- logins ----

        Login FindLogin(string username) => Logins.FirstOrDefault(l => Data.SameText(l.Username, username));

        static void CheckPassword(string password)
        {
            if (password == null || password.Length < 8 || !password.Any(char.IsLetter) || !password.Any(char.IsDigit))
            {
                throw new ApiError(-1, "Passwords must be at least 8 characters long and contain a letter and a number.");
            }
        }

        /// <summary>The patient with this name, birth date and Rx number (at the store, when one is given).</summary>
        JObject IdentifyPatient(Call c)
        {
            string last = c.Str("nvcLastName"), rxNum = Data.Digits(c.Str("vcRxNumber"));
            DateTime.TryParse(c.Str("dtDateOfBirth"), out var dob);
            int store = c.Int("iStoreID");
            var (patient, rx) = FindRx(rxNum);
            if (patient == null || !Data.SameText(Data.S(patient, "vcLastName"), last)
                || !DateTime.TryParse(Data.S(patient, "_dob"), out var pdob) || pdob.Date != dob.Date
                || (store != 0 && Data.ToInt(rx["iStoreID"]) != store))
            {
                throw new ApiError(-1, "We could not find a patient with this name, birth date and Rx number at the selected store.");
            }
            return patient;
        }

        /// <summary>A new login for a known patient (who becomes its owner), checked for a free user
        /// name, a valid password and e-mail address.</summary>
        object CreateLogin(Call c)
        {
            string username = c.Str("vcUsername"), password = c.Str("vcPassword"), email = c.Str("vcEmail");
            if (string.IsNullOrWhiteSpace(username) || username.Length < 4)
            {
                throw new ApiError(-1, "Please choose a user name of at least 4 characters.");
            }
            if (FindLogin(username) != null)
            {
                throw new ApiError(-1, "This user name is already taken. Please choose another.");
            }
            CheckPassword(password);
            if (string.IsNullOrEmpty(email) || !System.Text.RegularExpressions.Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            {
                throw new ApiError(-1, "Please enter a valid e-mail address.");
            }
            var patient = IdentifyPatient(c);
            Guid token = Data.G(patient, "idPatientToken");
            if (Logins.Any(l => l.idUserToken == token))
            {
                throw new ApiError(-1, "An account already exists for this patient. Please log in or recover your password.");
            }
            var login = new Login
            {
                Username = username, Password = password, Email = email, idUserToken = token,
                Phone = Data.S(patient, "primaryPhone"),
            };
            login.Patients.Add(token);
            login.Activated.Add(token);
            Logins.Add(login);
            Mail(login.Email, "Welcome to " + Data.S(Company, "nvcName"), $"Your account {login.Username} was created.");
            return token.ToString();
        }

        object SubmitLogin(Call c)
        {
            var login = FindLogin(c.Str("vcUsername"));
            if (login == null || login.Password != c.Str("vcPassword"))
            {
                throw new ApiError(-101, "The user name or password is incorrect.");
            }
            var session = NewSession(login);
            return UserAccount(login, session);
        }

        JObject UserAccount(Login login, Session session)
        {
            var meta = new JObject
            {
                ["temporaryPassword"] = login.TemporaryPassword,
                ["smsEnabled"] = login.SmsEnabled,
                ["smsConfirmed"] = login.SmsConfirmed,
            };
            return new JObject
            {
                ["idUserToken"] = login.idUserToken.ToString(),
                ["idSessionToken"] = session.Id.ToString(),
                ["Phone"] = login.Phone,
                ["Metadata"] = meta.ToString(Formatting.None),
            };
        }

        /// <summary>For the session's login: the old (or temporary) password must match; clears a
        /// temporary password.</summary>
        object UpdatePassword(Call c)
        {
            var login = RequireSession(c.SessionId);
            string old = c.Str("vcOldPassword"), now = c.Str("vcNewPassword");
            if (login.Password != old)
            {
                throw new ApiError(-1, "The current password is incorrect.");
            }
            CheckPassword(now);
            if (now == old)
            {
                throw new ApiError(-1, "The new password must differ from the current one.");
            }
            login.Password = now;
            login.TemporaryPassword = false;
            return "";
        }

        object UpdateEmail(Call c)
        {
            var login = RequireSession(c.SessionId);
            string email = c.Str("vcEmail");
            if (string.IsNullOrEmpty(email) || !email.Contains("@"))
            {
                throw new ApiError(-1, "Please enter a valid e-mail address.");
            }
            login.Email = email;
            return "";
        }

        /// <summary>Sets a temporary password for the login named by user name or e-mail and mails
        /// it; the next login must change it.</summary>
        object RecoverPassword(Call c)
        {
            string name = c.Str("vcUsername"), email = c.Str("vcEmail");
            var login = !string.IsNullOrEmpty(name) ? FindLogin(name) : Logins.FirstOrDefault(l => Data.SameText(l.Email, email));
            if (login == null)
            {
                throw new ApiError(-1, "No account matches this user name or e-mail address.");
            }
            login.Password = "Tmp" + NewCode(random, 6);
            login.TemporaryPassword = true;
            Mail(login.Email, "Your temporary password", $"Your temporary password is {login.Password}. Please log in and choose a new password.");
            return $"A temporary password was sent to {MaskEmail(login.Email)}.";
        }

        object RecoverUserName(Call c)
        {
            string email = c.Str("vcEmail");
            var logins = Logins.Where(l => Data.SameText(l.Email, email)).ToList();
            if (logins.Count == 0)
            {
                throw new ApiError(-1, "No account uses this e-mail address.");
            }
            Mail(email, "Your user name", "Your user name: " + string.Join(", ", logins.Select(l => l.Username)));
            return $"Your user name was sent to {MaskEmail(email)}.";
        }

        /// <summary>Resets the password when user name, e-mail, last name, phone and zip all match.</summary>
        object ResetPassword(Call c)
        {
            var login = FindLogin(c.Str("vcUsername"));
            var owner = login == null ? null : Patients.FirstOrDefault(p => Data.G(p, "idPatientToken") == login.idUserToken);
            if (login == null || owner == null || !Data.SameText(login.Email, c.Str("vcEmail"))
                || !Data.SameText(Data.S(owner, "vcLastName"), c.Str("nvcLastName"))
                || Data.Digits(login.Phone) != Data.Digits(c.Str("vcPhone"))
                || Data.S(owner, "_zip") != Data.Digits(c.Str("vcZip")))
            {
                throw new ApiError(-1, "The information entered does not match our records.");
            }
            string password = c.Str("vcPassword");
            CheckPassword(password);
            login.Password = password;
            login.TemporaryPassword = false;
            return Guid.NewGuid().ToString();
        }

        /// <summary>Sets up (text sent, confirmation pending) or disables the SMS link of a logged-in
        /// user; -122 without a live session.</summary>
        object SmsLink(Call c)
        {
            var login = RequireUser(c);
            bool disable = !c.Bool("bEnable");
            string phone = Data.Digits(c.Str("vcPhone"));
            if (phone.Length == 11 && phone[0] == '1') phone = phone.Substring(1);
            var record = new JObject { ["time"] = DateTime.Now.ToString("s"), ["user"] = login.Username, ["phone"] = phone, ["disable"] = disable };
            SmsLinks.Add(record);
            if (disable)
            {
                login.SmsEnabled = login.SmsConfirmed = false;
                Text(login.Phone, "You will no longer receive pharmacy text messages.");
                return new Reply { Data = 0, ErrorMessage = "Text messages are turned off." };
            }
            if (phone.Length != 10)
            {
                throw new ApiError(-1, "Please enter a valid 10-digit mobile number.");
            }
            login.Phone = phone;
            login.SmsEnabled = true;
            login.SmsConfirmed = false;
            Text(phone, "Reply YES to receive pharmacy text messages. Msg & data rates may apply.");
            return new Reply { Data = 1, ErrorMessage = "We sent a text message to your phone. Reply YES to confirm." };
        }

        // ---- patients of a login ----

        JObject FindPatient(Guid token) => Patients.FirstOrDefault(p => Data.G(p, "idPatientToken") == token);

        JObject AccountPatient(Login login, JObject p)
        {
            Guid token = Data.G(p, "idPatientToken");
            return new JObject
            {
                ["idUserToken"] = login.idUserToken.ToString(),
                ["idPatientToken"] = token.ToString(),
                ["vcFirstName"] = p["vcFirstName"],
                ["vcLastName"] = p["vcLastName"],
                ["primaryPhone"] = Last4(Data.S(p, "primaryPhone")),   // shown as "ending in"
                ["isMobile"] = p["isMobile"],
                ["isSMS"] = p["isSMS"],
                ["iActivated"] = login.Activated.Contains(token),
            };
        }

        static string Last4(string phone) => Data.Digits(phone).Substring(Math.Max(0, Data.Digits(phone).Length - 4));

        object GetPatientsForUser(Call c)
        {
            var login = RequireUser(c);
            return new JArray(login.Patients.Select(FindPatient).Where(p => p != null).Select(p => AccountPatient(login, p)));
        }

        /// <summary>Adds a patient proven by name, birth date and Rx number (and the account password
        /// when sent); the patient still has to be authorised with a PIN unless the account owns
        /// it.</summary>
        object AddPatient(Call c)
        {
            var login = RequireUser(c);
            string password = c.Str("vcPassword");
            if (password != null && password != login.Password)
            {
                throw new ApiError(-1, "The account password is incorrect.");
            }
            var patient = IdentifyPatient(c);
            Guid token = Data.G(patient, "idPatientToken");
            if (login.Patients.Contains(token))
            {
                throw new ApiError(-1, "This patient is already on your account.");
            }
            login.Patients.Add(token);
            if (password != null) login.Activated.Add(token);
            return token.ToString();
        }

        object RemovePatient(Call c)
        {
            var login = RequireUser(c);
            Guid token = c.Guid("idPatientToken");
            if (token == login.idUserToken)
            {
                throw new ApiError(-1, "The account owner cannot be removed.");
            }
            if (!login.Patients.Remove(token))
            {
                throw new ApiError(-1, "This patient is not on your account.");
            }
            login.Activated.Remove(token);
            return "";
        }

        (Login login, JObject patient) LinkedPatient(Call c)
        {
            var login = RequireUser(c);
            Guid token = c.Guid("idPatientToken");
            var patient = login.Patients.Contains(token) ? FindPatient(token) : null;
            if (patient == null)
            {
                throw new ApiError(-1, "This patient is not on your account.");
            }
            return (login, patient);
        }

        /// <summary>Makes a new PIN and texts it to the patient's phone.</summary>
        object SendPIN(Call c)
        {
            var (login, patient) = LinkedPatient(c);
            patient["_pin"] = NewCode(random, 4);
            string phone = Data.S(patient, "primaryPhone");
            Text(phone, $"Your {Data.S(Company, "nvcName")} PIN is {patient["_pin"]}.");
            string text = $"A PIN was sent to the phone number ending in {Last4(phone)}.";
            return new Reply { Data = text, Message = text };
        }

        object ValidatePIN(Call c)
        {
            var (login, patient) = LinkedPatient(c);
            if (Data.Digits(c.Str("vcPIN")) != Data.S(patient, "_pin"))
            {
                throw new ApiError(-1, "The PIN is incorrect. Please try again or have a new PIN sent.");
            }
            Guid token = Data.G(patient, "idPatientToken");
            if (!login.Activated.Contains(token)) login.Activated.Add(token);
            if (c.Bool("optInToSMS")) patient["isSMS"] = true;
            return new Reply { Data = "", Message = $"{patient["vcFirstName"]} {patient["vcLastName"]} was added to your account." };
        }

        /// <summary>The prescriptions of an authorised patient, with the pharmacy of each, and the
        /// fill history.</summary>
        object GetPatientProfile(Call c)
        {
            var (login, patient) = LinkedPatient(c);
            if (!login.Activated.Contains(Data.G(patient, "idPatientToken")))
            {
                throw new ApiError(-1, "Please validate this patient with a PIN first.");
            }
            JArray list(string key) => new JArray((patient[key]?.Children<JObject>() ?? Enumerable.Empty<JObject>()).Select(WithStore));
            return new JObject { ["Prescriptions"] = list("_prescriptions"), ["History"] = list("_history") };
        }

        JObject WithStore(JObject rx)
        {
            var r = (JObject)rx.DeepClone();
            var store = FindStore(Data.ToInt(rx["iStoreID"]));
            if (store != null)
            {
                r["facilityID"] = Data.S(store, "iStoreID");
                foreach (var k in new[] { "vcPharmacyPhone", "nvcAddress1", "nvcAddress2", "nvcCity", "nvcState", "vcZip" })
                    r[k] = store[k]?.DeepClone();
            }
            return r;
        }

        object GetDrugDetails(Call c)
        {
            string ndc = Data.Digits(c.Str("ndc"));
            var drug = Drugs.FirstOrDefault(d => Data.Digits(Data.S(d, "ndc")) == ndc);
            if (drug == null)
            {
                throw new ApiError(-1, "No drug details are available.");
            }
            return drug.DeepClone();
        }

        /// <summary>Cancels an in-progress refill: the refill is given back and the Rx is refillable again.</summary>
        object CancelRequest(Call c)
        {
            string rxNum = Data.Digits(c.Str("rxNum"));
            var (patient, rx) = FindRx(rxNum);
            Guid token = c.Guid("idPatientToken");
            if (rx == null || (token != Guid.Empty && Data.G(patient, "idPatientToken") != token))
            {
                throw new ApiError(-1, "This prescription was not found.");
            }
            if (Data.ToInt(rx["isInProgress"]) != 1)
            {
                throw new ApiError(-1, "Only a prescription in progress can be cancelled.");
            }
            rx["isInProgress"] = 0;
            rx["isRefillable"] = 1;
            rx["refillsRemaining"] = Data.ToInt(rx["refillsRemaining"]) + 1;
            CancelRequests.Add(new JObject { ["time"] = DateTime.Now.ToString("s"), ["rxNum"] = rxNum, ["facilityID"] = c.Str("facilityID"), ["idPatientToken"] = Data.S(patient, "idPatientToken") });
            return $"Your request to cancel Rx {rxNum} was received.";
        }

        // ---- mail and texts ----

        void Mail(string to, string subject, string body) => Outbox.Add(new Message { Time = DateTime.Now, To = to, Subject = subject, Body = body });
        void Text(string to, string body) => Outbox.Add(new Message { Time = DateTime.Now, To = "sms:" + Data.Digits(to), Subject = "SMS", Body = body });

        static string MaskEmail(string email)
        {
            int at = email?.IndexOf('@') ?? -1;
            return at <= 1 ? email : email.Substring(0, 1) + new string('*', at - 1) + email.Substring(at);
        }
    }
}
