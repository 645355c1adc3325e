/*
 * Shows the patients linked to an account and lets the user open a patient's prescriptions,
 * activate a patient with a PIN, or remove a patient. PatientAccounts is the shared state: each
 * refresh rebuilds the bound view-model collection from it, and removals and activations change it
 * before InitPatientListView redraws. A tap goes through PatientClicked, which navigates for
 * activated patients and otherwise opens the PIN dialog, whose result leads to SubmitPIN or
 * AlertAndSendPIN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using TorvaNia.RxWebApi;
using TorvaNia.Base.UIControls;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services;
using TorvaNia.Base.ViewModels;
using TorvaNia.Base.Controllers;
using System.Threading.Tasks;
using TorvaNia.Configs;

namespace TorvaNia.Base.Views
{
	public partial class PatientList : BasePage
	{
		#region Private Fields

		/// <summary>
		/// Holds the caller's list by reference, so the reordering and removals below also change
		/// that list.
		/// </summary>
		List<AccountPatient> PatientAccounts;
		ObservableCollection<PatientViewModel> PatientViews;

		#endregion

		#region Constructors

		public PatientList(List<AccountPatient> patients)
		{
			InitializeComponent();

			PatientAccounts = patients;
		}

		#endregion

		#region Overrides

		protected override void OnPageRefreshed()
		{
			base.OnPageRefreshed();

			TitleBar.TitleBarText = AppResources.Get("Account_PatientList");

			if (!AppConfigs.IsSynoLin)
			{
				// The account owner's own entry is the one whose user token equals its patient
				// token. Outside SynoLin it is moved to the top of the list.
				AccountPatient mainUser = PatientAccounts.FirstOrDefault(a => a.idUserToken == a.idPatientToken);
				if (mainUser != null)
				{
					PatientAccounts.Remove(mainUser);
					PatientAccounts.Insert(0, mainUser);
				}
			}

			// A fresh collection is bound before it is filled, so the rows added by
			// InitPatientListView show up through change notifications.
			PatientViews = new ObservableCollection<PatientViewModel>();
			PatientListView.ItemsSource = PatientViews;

			InitPatientListView();
		}

		void InitPatientListView()
		{
			PatientViews.Clear();
			if (PatientAccounts.Count == 0)
			{
				// With no patients, one view model with a null patient and null callbacks is
				// added; what it shows is up to PatientViewModel.
				PatientViews.Add(new PatientViewModel(null, null, null));
			}
			else
			{
				foreach (var patient in PatientAccounts)
				{
					// Each row's callbacks send taps and delete requests back to this page with
					// that row's patient.
					PatientViews.Add(new PatientViewModel(patient,
						(p) => { PatientClicked(p); },
						(p) => { DeletePatient(p); }
					));
				}
			}
		}

		async void PatientClicked(AccountPatient patient)
		{
			if (patient.iActivated)
			{
				await ShowActivityIndicator(async () => {
					NavController.SwitchPage(await AccountController.ShowPrescriptions(patient), true);
				});
			}
			else
			{
				ValidatePatient(patient);
			}
		}

		async void ValidatePatient(AccountPatient patient)
		{
			// Starts with an empty PIN. The same object is bound to the dialog view and passed to
			// ShowPINDialog, and SubmitPIN later reads vcPIN from it. The SMS checkbox is offered
			// only to mobile patients who are not already on SMS.
			ValidateInfo pin = new ValidateInfo() {
				idUserToken = patient.idUserToken,
				idPatientToken = patient.idPatientToken,
				vcPIN = string.Empty,
				optInToSMS = false,
				isShowSMSCheckbox = patient.isMobile && !patient.isSMS
			};

			var view = GetPINDialogView();
			view.BindingContext = pin;

			int result = await ShowPINDialog(AppResources.Get("Account_EnterPIN"), patient, pin);

			// 1 submits the PIN and 3 asks for a PIN to be sent; any other result closes without
			// action.
			switch (result)
			{
				case 1:
					SubmitPIN(pin, patient);
					break;

				case 3:
					AlertAndSendPIN(pin, patient);
					break;
			}
		}

		async void DeletePatient(AccountPatient patient)
		{
			// The account owner's own entry, whose user token equals its patient token, cannot be
			// removed.
			if (patient.idUserToken == patient.idPatientToken)
			{
				await ShowAlert(
					AppResources.Get("RemovePatient_CannotRemoveTitle"),
					AppResources.Get("RemovePatient_CannotRemove"));
				return;
			}

			if (await ShowDialog(
				AppResources.Get("RemovePatient_ConfirmTitle"),
				AppResources.Get("RemovePatient_ConfirmMsg")))
			{
				await ShowActivityIndicator(async () => {
					string resultString = await AccountController.RemovePatient(patient);
					// An empty or null result means success, and only then is the patient dropped
					// locally and the list rebuilt.
					if (!string.IsNullOrEmpty(resultString))
					{
						await ShowAlertAsync(AppResources.Get("Label_ErrorTitle"), resultString);
					}
					else
					{
						PatientAccounts.Remove(patient);
						InitPatientListView();
					}
				}, null, true);
			}
		}

		public async void AlertAndSendPIN(ValidateInfo pin, AccountPatient patient)
		{
			await ShowActivityIndicator(async () => {
				// For example, a primaryPhone of "1234" adds ", ending in: 1234"; a blank phone
				// adds nothing.
				var phone = string.IsNullOrWhiteSpace(patient.primaryPhone) ?
					string.Empty : $", ending in: {patient.primaryPhone}";
				var msg = $"The PIN will be sent to the phone number on file with the pharmacy{phone}. To change the phone number on file, please visit your pharmacy.";

				var result = await ShowDialog(
					AppResources.Get("Account_SendPIN"),
					msg,
					"Send", "Cancel");

				if (result)
				{
					var response = await AccountController.SendAuthenticationPIN(pin);
					// A non-empty response is shown to the user; an empty one produces no alert.
					if (!string.IsNullOrEmpty(response))
					{
						await ShowAlertAsync(AppResources.Get("Account_SendPIN"), response);
					}
				}
			}, null, true);
		}

		public async void SubmitPIN(ValidateInfo pin, AccountPatient patient)
		{
			await ShowActivityIndicator(async () => {
				//do some pin checking
				if (!AccountController.IsValidPIN(pin.vcPIN)) {
					await ShowAlertAsync(
						AppResources.Get("Account_InvalidPIN"),
						AppResources.Get("Account_EnterPIN"));

					// Re-enters PatientClicked, which reopens the PIN dialog because this patient
					// is still not activated.
					PatientClicked(patient);
					return;
				}

				var response = await AccountController.ValidatePatientPIN(pin);
				if (response.error)
				{
					// The message falls back from errorMessage to message, then to the localized
					// failure text.
					string message = !string.IsNullOrEmpty(response.errorMessage) ?
						response.errorMessage : response.message;
					if (string.IsNullOrEmpty(message))
					{
						message = AppResources.Get("Account_ValidateFail");
					}
					
					await ShowAlertAsync(
						AppResources.Get("Account_ValidateFailTitle"),
						message);
				}
				else
				{
					// Marked activated locally, so the rebuilt list and later taps go straight to
					// prescriptions.
					patient.iActivated = true;
					await ShowAlertAsync(
						AppResources.Get("Account_ValidateSuccessTitle"),
						AppResources.Get("Account_ValidateSuccess"));
					InitPatientListView();

					await ShowActivityIndicator(async () => {
						NavController.SwitchPage(await AccountController.ShowPrescriptions(patient), true);
					});
				}
			}, null, true);
		}

		#region Control Events

		private void AddPatient_Clicked(object sender, EventArgs e)
		{
			NavController.SwitchPage(AccountController.ShowAddPatient(), true);
		}

		private void Logout_Clicked(object sender, EventArgs e)
		{
			// The user is cleared before going home.
			AccountController.ClearUser();
			NavController.GoHome();
		}

		protected override async Task<bool> OnBackActionAsync()
		{
			// Back always goes home rather than to the previous page.
			await ShowActivityIndicator(async () => {
				NavController.GoHome();
				await Task.FromResult(true);
			});

			return true;
		}

		#endregion
		#endregion
	}
}
