/*
 * Account-creation page that edits the CreateAccountModel handed to its constructor and binds its
 * XAML to the page itself. Each refresh sets the title, blanks the birth-date field when the model
 * holds no date, recomputes HasStore and chooses the password instructions text. Create checks the
 * birth date and terms acceptance, writes the date back into the model, and passes the model to
 * AccountController, switching to the page it returns. Cancel and the back action both switch to
 * the page returned by AccountController.Validate(false).
 */
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.UIControls;
using TorvaNia.Base.Validations;
using TorvaNia.Base.Views;
using TorvaNia.Configs;
using System;
using System.Threading.Tasks;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views
{
    [XamlFilePath("Views/Account/CreateAccount.xaml")]
    public partial class CreateAccount : BasePage
    {
        public double LabelWidth => 100;

        public bool ShowSelectStoreButton { get; set; }
        public bool ShowStoreInfo { get; set; }

        public bool HasStore { get; set; }

        public CreateAccountModel Data { get; set; }

        public CreateAccount(CreateAccountModel data)
        {
            this.Data = data;
            // Bindings in the XAML resolve against this page, so they reach Data, LabelWidth and
            // the store flags.
            this.Content.BindingContext = this;
            this.InitializeComponent();
        }

        protected override void OnPageRefreshed()
        {
            base.OnPageRefreshed();

            TitleBar.TitleBarText = AppResources.Get("CreateAccount_Title");

            // DateTime.MinValue marks a model with no birth date yet, so the field shows empty
            // text instead of that value.
            if (this.Data.Dob == DateTime.MinValue)
            {
                this.Dob.Text = String.Empty;
            }

            // Recomputed on each refresh from SelectedStore, so a store set on the model elsewhere
            // is seen the next time the page refreshes.
            this.HasStore = this.Data.SelectedStore != null;

            String restrictions = HomeController.CompanyInfo.passwordRequirements;
            // Company-supplied requirements take priority; only when they are null or empty does
            // the text fall back to one of two resources picked by AppConfigs.IsSynoLin.
            if (String.IsNullOrEmpty(restrictions))
            {
                if (AppConfigs.IsSynoLin)
                {
                    restrictions = AppResources.Get("CreateAccount_PasswordRestrictions_SynoLin");
                }
                else 
                { 
                    restrictions = AppResources.Get("CreateAccount_PasswordRestrictions_PRILALIO");
                }
            }

            PasswordInstructions.Text = restrictions;
            // The checkbox is restored from the model, so an earlier acceptance is kept across
            // refreshes.
            TermsOfUse.Checked = this.Data.IsAcceptedTOS;
        }

        private async void ViewTerms_Clicked(object sender, EventArgs e)
        {
			// With no terms URL configured the tap does nothing; otherwise the URL opens only
			// after the user confirms the dialog.
			if (!String.IsNullOrEmpty(HomeController.CompanyInfo.nvcTermsOfServiceURL))
			{
				var ttl = AppResources.Get("AccountTOS_AlertTitle");
				var msg = AppResources.Get("AccountTOS_AlertDialogue");
				var ans = await ShowDialog(ttl, msg, AppResources.Get("Website_Alert_Yes"), AppResources.Get("Website_Alert_No"), TextAlignment.Center);

				if (ans)
				{
					NavController.OpenURL(HomeController.CompanyInfo.nvcTermsOfServiceURL);
				}
			}
		}


		/// <summary>
		/// A new Command is built on every read; the store search gets this same Data instance as
		/// its ProcessModel, together with the Patient process.
		/// </summary>
		public Command StoreClicked => new Command(() =>
        {
            var data = new StoreLocatorModel();
            data.Process = MainProcesses.Patient;
            data.ProcessModel = this.Data;

            var page = StoreLocatorController.ShowStoreSearch(data);
            NavController.SwitchPage(page);
        });

        private async void Create_Clicked(object sender, EventArgs e)
        {
            await this.ShowActivityIndicator(async () =>
            {
                // The birth-date check runs first, then the terms check; either failure shows an
                // alert and returns before the model is changed.
                if (!Validator.Instance.Date.IsValidDateOfBirth(this.Dob.Text))
                {
                    await this
                        .ShowAlertAsync(AppResources.Get("CreateAccount_AlertTitle"), AppResources.Get("Label_InvalidBirthdate"));
                    return;
                }

                if (!this.Data.IsAcceptedTOS)
                {
					await this
						.ShowAlertAsync(AppResources.Get("CreateAccount_AlertTitle"), AppResources.Get("AccountTOS_CheckboxAlert"));
					return;
				}

                // Dob and IsEnteredInfo are set only after both checks pass, so ToDateTime parses
                // text that IsValidDateOfBirth accepted.
                this.Data.Dob = this.Dob.Text.ToDateTime();
                this.Data.IsEnteredInfo = true;

                var page = await AccountController.CreateAccountControl(this.Data);
                NavController.SwitchPage(page);

            }, AppResources.Get("CreateAccount_AlertTitle"));
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                var page = await AccountController.Validate(false);

                NavController.SwitchPage(page, false);
            });
        }

        protected override async Task<Boolean> OnBackActionAsync()
        {
            await this.ShowActivityIndicator(async () =>
            {
                var page = await AccountController.Validate(false);
                NavController.SwitchPage(page, false);
            });
            // Returns true after navigating, reporting the back action as handled.
            return true;
        }

        private void OnTermsCheckbox_ValueChanged(object source, System.EventArgs args)
        {
            // The sender is cast with as, so this handler expects to be attached only to a
            // UIControls.CheckBox.
            var ctl = source as UIControls.CheckBox;
            this.Data.IsAcceptedTOS = ctl.Checked;
        }
    }
}
