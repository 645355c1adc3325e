/*
 * Drives a page where the user enters patient details, picks a store and submits them. The page is
 * its own binding context, so its controls read Data, LabelWidth and StoreClicked. The same Data
 * object is handed to the store locator, which is where SelectedStore can be filled in.
 * Add_Clicked checks required info, store, Rx number and birth date in that order, and stops with
 * an alert at the first failure. Then it adds the patient and shows the page
 * AccountController.Validate returns. Cancel and the back action skip the add and go straight to
 * that page.
 */
using System.Threading.Tasks;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.UIControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddPatient : BasePage
    {
        /// <summary>
        /// Passed to the store locator as ProcessModel, so values typed here and a store chosen
        /// there end up in one object.
        /// </summary>
        public AddPatientModel Data { get; set; }

        public double LabelWidth { get { return 100; } }

        public Command StoreClicked { get; set; }

        public AddPatient(AddPatientModel model)
        {
            Data = model;
            StoreClicked = new Command(HandleStoreClicked);
            Content.BindingContext = this;
            InitializeComponent();
            TitleBar.TitleBarText = AppResources.Get("AddPatient_Title");

            // DateTime.MinValue is treated as no birth date, so the field starts empty instead of
            // showing that value.
            if (Data.DOB == System.DateTime.MinValue)
            {
                DOB.Text = string.Empty;
            }

        }

        void HandleStoreClicked(object sender)
        {
            var storeSearchModel = new StoreLocatorModel();
            storeSearchModel.Process = MainProcesses.Patient;
            storeSearchModel.ProcessModel = Data;
            NavController.SwitchPage(StoreLocatorController.ShowStoreSearch(storeSearchModel));
        }


        async void Add_Clicked(object sender, System.EventArgs e)
        {
            await ShowActivityIndicator(async () =>
           {
               if (!Data.HasRequiredInfo())
               {
                   await ShowAlertAsync(AppResources.Get("AddPatient_AlertTitle"), AppResources.Get("AddPatient_NoInfo"));
                   return;
               }

               if (Data.SelectedStore == null)
               {
                   await ShowAlertAsync(AppResources.Get("AddPatient_AlertTitle"), AppResources.Get("AddPatient_NoStore"));
                   return;
               }
               if (!Validator.Instance.RxNumber.IsValid(Data.RxNumber))
               {
                   await ShowAlertAsync(AppResources.Get("AddPatient_AlertTitle"), AppResources.Get("Label_InvalidRxNumber"));
                   return;
               }

               // If someone tries to type a special/unsupported char in the DOB field bigger than [A-Za-z0-9], we should block that to call the APIs.
               if (!Validator.Instance.Date.IsValidDateOfBirth(DOB.Text))
               {
                   await ShowAlertAsync(AppResources.Get("AddPatient_AlertTitle"), AppResources.Get("Label_InvalidBirthdate"));
                   return;
               }

               // Runs only after the text passed IsValidDateOfBirth, so the conversion gets
               // checked input.
               Data.DOB = SafeConvert.ToDateTime(DOB.Text);

               var didAddPatient = await AccountController.AddPatient(Data);
               // The next page comes from Validate, not from the add result.
               NavController.SwitchPage(await AccountController.Validate());

           }, AppResources.Get("CreateAccount_AlertTitle"));
        }

        async void Cancel_Clicked(object sender, System.EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                NavController.SwitchPage(await AccountController.Validate(), false);
            });
        }

        protected async override Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
            {
                NavController.SwitchPage(await AccountController.Validate(), false);

            });
            return true;
        }
    }
}
