using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.Views;
using TorvaNia.RxWebApi;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorvaNia.Base.Controllers
{
    /// <summary>
    /// Drives the account process: login (password or biometrics), account creation, password
    /// recovery and change, and the patient pages of the logged-in user. Holds the logged-in
    /// account and its patients; every page it returns is a new page, never null.
    /// </summary>
    public class AccountController : IAppProcessController
    {
        /// <summary>
        /// Falls back to the mockup web API when no IWebApi is registered with the
        /// DependencyService, as the other controllers do.
        /// </summary>
        static IWebApi WebApi = DependencyService.Get<IWebApi>() ?? new RxWebApi.Mockup.WebApiMockup();

        /// <summary>
        /// The logged-in account, null while nobody is logged in.
        /// </summary>
        public static UserAccount UserInfo { get; private set; }

        /// <summary>
        /// The patients of the logged-in account, loaded by Validate; the patient list page edits
        /// this same list.
        /// </summary>
        static List<AccountPatient> Patients;

        static string StoredUsernameKey => $"{AppText.Get("BrandName")}_torvania_username";
        static string StoredPasswordKey => $"{AppText.Get("BrandName")}_torvania_pw";

        public async Task<Page> GetNextPage(AppProcess process)
        {
            return await Validate();
        }

        #region Login

        /// <summary>
        /// The account entry: the login page while nobody is logged in, the forced password change
        /// while the password is temporary, else the patient list (or the prescriptions of the one
        /// patient). reload fetches the patients again instead of using the loaded list.
        /// </summary>
        public static async Task<Page> Validate(bool reload = true)
        {
            if (UserInfo == null)
            {
                return new AccountLogin();
            }

            if (IsTemporaryPassword)
            {
                return new SynoLinChangePassword(false);
            }

            if (reload || Patients == null)
            {
                var response = await WebApi.Patient.GetPatientsForUser(UserInfo);
                if (response.errorCode == -122)
                {
                    // Session expired on the server: log out and ask for the login again.
                    ClearUser(false);
                    return new AccountLogin();
                }
                if (response.error)
                {
                    throw new UserException(AppResources.Get("Account_PatientList"), response.errorMessage);
                }
                Patients = response.data ?? new List<AccountPatient>();
            }

            if (Features.IsOnePatientPerAccount)
            {
                var patient = Patients.FirstOrDefault(a => a.idUserToken == a.idPatientToken) ?? Patients.FirstOrDefault();
                if (patient != null)
                {
                    return await ShowPrescriptions(patient);
                }
            }

            return new PatientList(Patients);
        }

        public static async Task<Page> Login(string username, string password, bool fromSettings = false)
        {
            await SignIn(username, password);

            if (IsTemporaryPassword)
            {
                return new SynoLinChangePassword(false);
            }

            if (fromSettings)
            {
                return new Views.Settings();
            }

            return await Validate();
        }

        /// <summary>
        /// Logs in and keeps the account; throws a UserException with the server's message when
        /// the login is refused.
        /// </summary>
        static async Task SignIn(string username, string password)
        {
            var response = await WebApi.Account.SubmitLogin(new SubmitLoginInfo
            {
                vcUsername = username,
                vcPassword = password
            });

            if (response.error || response.data == null)
            {
                throw new UserException(AppResources.Get("AccountLogin_AlertTitle"), response.errorMessage);
            }

            UserInfo = response.data;
            Patients = null;
            Analytics.LogInfo("Login", "Logged in");

            // Biometric login replays these credentials later.
            if (SessionSettings.UseFingerPrint)
            {
                await SecureStorage.SetAsync(StoredUsernameKey, username);
                await SecureStorage.SetAsync(StoredPasswordKey, password);
            }
        }

        public static async Task<Page> LoginWithFingerPrint()
        {
            var request = new AuthenticationRequestConfiguration(AppResources.Get("AccountLogin_Title"), AppResources.Get("AccountLogin_BiometricprintSubTitle"));
            var result = await CrossFingerprint.Current.AuthenticateAsync(request);
            if (!result.Authenticated)
            {
                // Back to the login page without starting the biometric prompt again.
                return new AccountLogin(false, true);
            }

            var username = await SecureStorage.GetAsync(StoredUsernameKey);
            var password = await SecureStorage.GetAsync(StoredPasswordKey);
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                throw new UserException(AppResources.Get("AccountLogin_AlertTitle"), AppResources.Get("AccountLogin_NoInfo"));
            }

            return await Login(username, password);
        }

        /// <summary>
        /// Forgets the logged-in account and its patients. trackLogout logs the logout event.
        /// </summary>
        public static void ClearUser(bool trackLogout = true)
        {
            if (trackLogout && UserInfo != null)
            {
                Analytics.LogInfo("Logout", "Logged out");
            }
            UserInfo = null;
            Patients = null;
        }

        /// <summary>
        /// Logs out and returns the login page (which returns to Settings after the login), or the
        /// Settings page when showLogin is false. cancelLogin keeps the login page from starting
        /// the biometric login by itself.
        /// </summary>
        public static Page Logout(bool showLogin = true, bool cancelLogin = false)
        {
            ClearUser();
            if (showLogin)
            {
                return new AccountLogin(true, cancelLogin);
            }
            return new Views.Settings();
        }

        static bool IsTemporaryPassword
        {
            get
            {
                return UserInfo?.Settings != null
                    && UserInfo.Settings.ContainsKey("temporarypassword")
                    && SafeConvert.ToBool(UserInfo.Settings["temporarypassword"]);
            }
        }

        #endregion

        #region Create account

        /// <summary>
        /// The create-account steps: the form until its info is entered, the terms until they are
        /// accepted, then the new login is created and logged in.
        /// </summary>
        public static async Task<Page> CreateAccountControl(CreateAccountModel data = null)
        {
            if (data == null)
            {
                data = new CreateAccountModel();
                data.SelectedStore = StoreLocatorController.TryGetCurrentStore();
            }

            if (!data.IsEnteredInfo)
            {
                return new CreateAccount(data);
            }

            if (!data.IsAcceptedTOS)
            {
                return new CreateAccountTOS(data);
            }

            var title = AppResources.Get("CreateAccount_AlertTitle");
            string problem = null;
            if (string.IsNullOrEmpty(data.FirstName) || string.IsNullOrEmpty(data.LastName) ||
                string.IsNullOrEmpty(data.RxNumber) || string.IsNullOrEmpty(data.Email) ||
                string.IsNullOrEmpty(data.Username) || string.IsNullOrEmpty(data.Password))
            {
                problem = AppResources.Get("Label_MissingRequiredInformation");
            }
            else if (!Validator.Instance.Email.IsValid(data.Email))
            {
                problem = AppResources.Get("Label_InvalidEmail");
            }
            else if (data.Password != data.PasswordConfirm)
            {
                problem = AppResources.Get("CreateAccount_PasswordNoMatch");
            }
            else if (data.SelectedStore == null)
            {
                problem = AppResources.Get("AddPatient_NoStore");
            }

            if (problem != null)
            {
                data.IsEnteredInfo = false;
                throw new UserException(title, problem);
            }

            var response = await WebApi.Account.CreateLogin(new CreateLoginInfo
            {
                vcUsername = data.Username,
                vcPassword = data.Password,
                vcEmail = data.Email,
                nvcFirstName = data.FirstName,
                nvcLastName = data.LastName,
                dtDateOfBirth = data.Dob,
                vcRxNumber = data.RxNumber,
                iStoreID = data.SelectedStore.iStoreID
            });
            if (response.error)
            {
                data.IsEnteredInfo = false;
                throw new UserException(title, response.errorMessage);
            }

            Analytics.LogInfo("CreateAccount", "Account created");
            await SignIn(data.Username, data.Password);

            return new CreateAccountResult();
        }

        #endregion

        #region Password recovery and change

        public static Page ShowPasswordReset()
        {
            return new PasswordRecovery();
        }

        public static async Task<string> SubmitPasswordReset(string username, string email, string lastName, string phone, string zip, string password)
        {
            var response = await WebApi.Account.PRILALIOResetPassword(new PRILALIOResetPasswordInfo
            {
                vcUsername = username,
                vcEmail = email,
                nvcLastName = lastName,
                vcPhone = phone,
                vcZip = zip,
                vcPassword = password
            });
            if (response.error)
            {
                throw new UserException(AppResources.Get("RecoverPassword_AlertTitle"), response.errorMessage);
            }
            return response.data;
        }

        public static Page ShowSynoLinRecoverUsername()
        {
            return new SynoLinRecoverUsername();
        }

        public static Page ShowSynoLinRecoverPassword()
        {
            return new SynoLinRecoverPassword();
        }

        public static Page ShowSynoLinChangePassword()
        {
            return new SynoLinChangePassword(true);
        }

        public static async Task<string> SubmitSynoLinRecoverUsername(string email)
        {
            var response = await WebApi.Account.RecoverUserName(new EmailInfo { vcEmail = email });
            if (response.error)
            {
                throw new UserException(AppResources.Get("SynoLin_RecoverUsername_AlertTitle"), response.errorMessage);
            }
            return response.data;
        }

        /// <summary>
        /// usernameOrEmail is the username, or the email when the user gave only that.
        /// </summary>
        public static async Task<string> SubmitSynoLinRecoverPassword(string usernameOrEmail)
        {
            var info = new RecoverInfo();
            if (Validator.Instance.Email.IsValid(usernameOrEmail))
            {
                info.vcEmail = usernameOrEmail;
            }
            else
            {
                info.vcUsername = usernameOrEmail;
            }

            var response = await WebApi.Account.RecoverPassword(info);
            if (response.error)
            {
                throw new UserException(AppResources.Get("SynoLin_RecoverPassword_AlertTitle"), response.errorMessage);
            }
            return response.data;
        }

        public static async Task<string> SubmitSynoLinChangePassword(string oldPassword, string newPassword)
        {
            var title = AppResources.Get("SynoLin_ChangePassword_AlertTitle");
            if (UserInfo == null)
            {
                throw new UserException(title, AppResources.Get("AccountLogin_NoInfo"));
            }

            var response = await WebApi.Account.UpdatePassword(new PasswordInfo
            {
                vcOldPassword = oldPassword,
                vcNewPassword = newPassword
            }, UserInfo.idSessionToken);
            if (response.errorCode == -122)
            {
                ClearUser(false);
                throw new UserException("Session timed out.", "Please log back in.");
            }
            if (response.error)
            {
                throw new UserException(title, response.errorMessage);
            }

            // The new password is no longer temporary, and biometric login must replay it.
            if (UserInfo.Settings != null)
            {
                UserInfo.Settings["temporarypassword"] = 0;
            }
            if (!string.IsNullOrEmpty(await SecureStorage.GetAsync(StoredPasswordKey)))
            {
                await SecureStorage.SetAsync(StoredPasswordKey, newPassword);
            }

            return response.data;
        }

        #endregion

        #region Patients

        public static Page ShowAddPatient(AddPatientModel data = null)
        {
            if (data == null)
            {
                data = new AddPatientModel();
                data.SelectedStore = StoreLocatorController.TryGetCurrentStore();
            }
            return new Views.AddPatient(data);
        }

        public static async Task<bool> AddPatient(AddPatientModel data)
        {
            var response = await WebApi.Account.AddPatient(new AddPatientInfo
            {
                idUserToken = UserInfo.idUserToken,
                nvcFirstName = data.FirstName,
                nvcLastName = data.LastName,
                dtDateOfBirth = data.DOB,
                vcRxNumber = data.RxNumber,
                iStoreID = data.SelectedStore.iStoreID,
                vcPassword = data.Password
            });
            if (response.error)
            {
                throw new UserException(AppResources.Get("AddPatient_AlertTitle"), response.errorMessage);
            }
            return true;
        }

        /// <summary>
        /// Returns an empty string when the patient was removed, else the error text.
        /// </summary>
        public static async Task<string> RemovePatient(AccountPatient patient)
        {
            var response = await WebApi.Account.RemovePatient(new RemovePatientInfo
            {
                idUserToken = patient.idUserToken,
                idPatientToken = patient.idPatientToken
            });
            if (response.error)
            {
                return string.IsNullOrEmpty(response.errorMessage) ? AppResources.Get("Label_ErrorTitle") : response.errorMessage;
            }
            return string.Empty;
        }

        /// <summary>
        /// Asks the server to text the patient's PIN; returns the text to show, if any.
        /// </summary>
        public static async Task<string> SendAuthenticationPIN(ValidateInfo pin)
        {
            var response = await WebApi.Patient.SendAuthenticationPIN(pin);
            if (response.error)
            {
                return response.errorMessage;
            }
            return !string.IsNullOrEmpty(response.message) ? response.message : response.data;
        }

        public static bool IsValidPIN(string pin)
        {
            return !string.IsNullOrEmpty(pin) && Regex.IsMatch(pin, @"^\d{4,10}$");
        }

        public static async Task<ApiResponse<string>> ValidatePatientPIN(ValidateInfo pin)
        {
            return await WebApi.Patient.ValidatePatientPIN(pin);
        }

        public static async Task<Page> ShowPrescriptions(AccountPatient patient)
        {
            var response = await WebApi.Patient.GetPatientProfile(new AccountPatientInfo
            {
                idUserToken = patient.idUserToken,
                idPatientToken = patient.idPatientToken
            });
            if (response.error || response.data == null)
            {
                throw new UserException(AppResources.Get("Prescriptions_AlertTitle"), response.errorMessage);
            }

            // Each prescription goes to the first group its status flags put it in.
            var model = new PatientPrescriptionsModel();
            foreach (var rx in response.data.Prescriptions ?? new List<PatientProfile>())
            {
                if (rx.isReadyAndWaiting == 1)
                {
                    model.ReadyPickup.Add(rx);
                }
                else if (rx.isInProgress == 1)
                {
                    model.InProgress.Add(rx);
                }
                else if (rx.isRefillable == 1)
                {
                    model.ReadyRefill.Add(rx);
                }
                else
                {
                    model.Filled.Add(rx);
                }
            }
            model.History = response.data.History;

            return new PatientPrescriptions(model, patient);
        }

        public static async Task<Page> ShowPrescriptionDetail(PatientProfile prescription, AccountPatient patient, PatientSessionTimer timer)
        {
            // Without an image url from the profile, the drug's image is looked up by its NDC.
            if (Configs.AppConfigs.IsNdcDrugImageEnabled && string.IsNullOrEmpty(prescription.imageUrl))
            {
                prescription.imageUrl = (await WebApi.Patient.GetMediSpanDrugDetails(new NDCInfo { ndc = prescription.ndc })).data?.imageUrl;
            }
            return new PatientPrescriptionDetail(prescription, patient, timer);
        }

        public static async Task<Page> ShowDrugImageReview(PatientProfile prescription, PatientSessionTimer timer)
        {
            return await Task.FromResult<Page>(new DrugImageReview(prescription, timer));
        }

        /// <summary>
        /// Refills the chosen prescriptions through the refill flow: the patient, store and Rx
        /// numbers are already known, so it continues at the pickup time and review.
        /// </summary>
        public static async Task<Page> StartBatchRefill(List<PatientProfile> prescriptions, AccountPatient patient, bool treatAsTransfer)
        {
            var first = prescriptions[0];
            var data = await RefillModel.GetDefault();
            data.bFromBatchRefill = true;
            data.bTreatAsTransfer = treatAsTransfer;
            data.Contact = new ContactInfo
            {
                nvcFirstName = patient.vcFirstName,
                nvcLastName = patient.vcLastName,
                idPatientToken = patient.idPatientToken
            };
            data.SelectedStore = (await WebApi.Store.GetStoreByID(new StoreInfo { iStoreID = first.iStoreID })).data ?? new CompanyStore
            {
                iStoreID = first.iStoreID,
                vcPharmacyPhone = first.vcPharmacyPhone,
                nvcAddress1 = first.nvcAddress1,
                nvcCity = first.nvcCity,
                nvcState = first.nvcState,
                vcZip = first.vcZip
            };
            data.RxNumbers = prescriptions.Select(p => new RxNumberInfo
            {
                RxNumber = p.rxNum,
                IsAutofill = p.isAutofill == 1,
                RxEntryMethod = (int)RxEntryMethod.SelectedFromProfile,
                vcCompanyStoreID = p.iStoreID.ToString()
            }).ToList();
            data.IsFinishedRxNumber = true;
            data.IsFinishedContact = true;
            data.IsFinishedSelectStore = true;
            data.ShowAutofill = false;
            data.IsFinishedPickupTime = false;
            data.IsFinishedReview = false;

            return await RefillController.GetNextPage(data);
        }

        /// <summary>
        /// Asks the pharmacy to cancel an in-progress request; returns the server's message.
        /// </summary>
        public static async Task<string> SubmitRXCancelRequest(AccountPatient patient, string facilityID, string rxNum)
        {
            var response = await WebApi.Patient.RXCancelRequest(new RXCancelRequestInfo
            {
                idUserToken = patient.idUserToken,
                idPatientToken = patient.idPatientToken,
                facilityID = facilityID,
                rxNum = rxNum
            });
            if (response.error)
            {
                throw new UserException(AppResources.Get("RXCancel_AlertTitle"), response.errorMessage);
            }
            return !string.IsNullOrEmpty(response.message) ? response.message : response.data;
        }

        #endregion
    }
}
