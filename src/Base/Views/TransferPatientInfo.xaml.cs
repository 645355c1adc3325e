/*
 * A Xamarin.Forms page that collects a patient's phone, first and last name, and date of birth for
 * a prescription transfer, working on the TransferModel handed to its constructor. The constructor
 * pre-fills the phone and birth date from that model. Continue first builds a list of empty
 * fields, then validates the phone and birth date. Only when every check passes does it write the
 * birth date and names into the model, mark this step finished and ask TransferController for the
 * next page. Back defers to TransferController with the same model, while Cancel goes straight
 * home.
 */
#pragma warning disable 1591

using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorvaNia.Base.Views {
    public partial class TransferPatientInfo : global::TorvaNia.Base.Views.BasePage {
        private global::TorvaNia.Base.Controllers.TransferPages PageID;
        
        public global::TorvaNia.Base.Models.TransferModel Data {
            get;
            set;
        }

        public TransferPatientInfo(global::TorvaNia.Base.Models.TransferModel data)
        {
            Data = data;
            // Creating an empty ImageTransfer here lets the reads below and the writes in
            // Continue_Clicked use it without null checks.
            if (Data.ImageTransfer == null)
            {
                Data.ImageTransfer = new global::TorvaNia.RxWebApi.TransferInfoWithImage();
            }
            TitleBar.TitleBarText = "Transfer Rx";
            // The page itself is the binding context, so XAML bindings can reach Data through this
            // page.
            this.BindingContext = this;

            InitializeComponent();

            // A stored phone is shown formatted only when it is present and passes validation;
            // otherwise the field is left as InitializeComponent created it.
            if (!(Data.ImageTransfer.vcPatientPhone == null) && global::TorvaNia.Base.Services.Validator.Instance.PhoneNumber.IsValid(Data.ImageTransfer.vcPatientPhone))
            {
                this.phone.Text = global::TorvaNia.Base.Services.Validator.Instance.PhoneNumber.Format(Data.ImageTransfer.vcPatientPhone);
            }
            // DateTime.MinValue is the unset value of a DateTime, so it is treated as no birth
            // date and shows an empty field.
            if (Data.ImageTransfer.dtDateOfBirth != DateTime.MinValue)
            {
                this.dateOfBirth.Text = global::TorvaNia.Base.Services.Validator.Instance.Date.Format(Data.ImageTransfer.dtDateOfBirth);
            }
            else
            {
                dateOfBirth.Text = string.Empty; 
            }
        }

        private async void Continue_Clicked(object sender, EventArgs e)
        {
            await ShowActivityIndicator(
                    async () =>
                    {
                        string message = GetMissingItems();
                        // GetMissingItems adds at least "\n - " for each empty field, so a message
                        // exactly as long as the bare header means no field was missing.
                        if (message.Length == global::TorvaNia.Base.i18n.AppResources.Get("Label_MissingRequiredInformation").Length)
                        {
                            // The cleaned phone is stored before the remaining checks, so the
                            // model keeps it even when a later alert stops the flow.
                            Data.ImageTransfer.vcPatientPhone = global::TorvaNia.Base.Services.Validator.Instance.PhoneNumber.Clean(this.phone.Text);  // Data Model is updated with cleansed phone for sending
                            if (string.IsNullOrEmpty(firstName.Text) || string.IsNullOrEmpty(lastName.Text) || string.IsNullOrEmpty(phone.Text)) // need all items
                            {
                                await ShowAlertAsync(global::TorvaNia.Base.i18n.AppResources.Get("Transfer_PatientInfo_AlertTitle")
                                    , global::TorvaNia.Base.i18n.AppResources.Get("Transfer_PatientInfo_NoContactInfo"), null, TextAlignment.Center);
                            }
                            else if (!global::TorvaNia.Base.Services.Validator.Instance.PhoneNumber.IsValid(Data.ImageTransfer.vcPatientPhone))
                            {
                                await ShowAlertAsync(global::TorvaNia.Base.i18n.AppResources.Get("Transfer_PatientInfo_AlertTitle")
                                    , global::TorvaNia.Base.i18n.AppResources.Get("Label_InvalidPhone"), null, TextAlignment.Center);
                            }
                            else if (!global::TorvaNia.Base.Services.Validator.Instance.Date.IsValidDateOfBirth(this.dateOfBirth.Text))
                            {
                                await ShowAlertAsync(global::TorvaNia.Base.i18n.AppResources.Get("Transfer_PatientInfo_AlertTitle")
                                    , global::TorvaNia.Base.i18n.AppResources.Get("Label_InvalidBirthdate"), null, TextAlignment.Center);
                            }
                            else
                            {
                                // The text is converted only after IsValidDateOfBirth has accepted
                                // it.
                                Data.ImageTransfer.dtDateOfBirth = global::TorvaNia.Base.Services.SafeConvert.ToDateTime(this.dateOfBirth.Text);
                                Data.Contact = new global::TorvaNia.RxWebApi.ContactInfo();
                                Data.Contact.nvcFirstName = this.firstName.Text;
                                Data.Contact.nvcLastName = this.lastName.Text;
                                // Setting this flag before calling GetNextPage means the model it
                                // receives already records this step as complete.
                                Data.IsFinishedPatientInfo = true;
                                global::TorvaNia.Base.Controllers.NavController.SwitchPage(global::TorvaNia.Base.Controllers.TransferController.GetNextPage(Data), true);
                            }
                        }
                        else
                        {
                            await ShowAlertAsync(global::TorvaNia.Base.i18n.AppResources.Get("Title_MissingRequiredInformation"), message, null, TextAlignment.Center);
                        }
                    });
        }

        /// <summary>
        /// Starts from the localized header and appends one "\n - label" line per empty field, in
        /// the order phone, first name, last name, birth date. For example, an empty phone and an
        /// empty last name give the header followed by two lines.
        /// </summary>
        private string GetMissingItems()
        {
            string message = global::TorvaNia.Base.i18n.AppResources.Get("Label_MissingRequiredInformation");
            if (string.IsNullOrEmpty(phone.Text))
            {
                message = message + string.Format("\n - {0}", phone.LabelText);
            }
            if (string.IsNullOrEmpty(firstName.Text))
            {
                message = message + string.Format("\n - {0}", firstName.LabelText);
            }
            if (string.IsNullOrEmpty(lastName.Text))
            {
                message = message + string.Format("\n - {0}", lastName.LabelText);
            }
            if (string.IsNullOrEmpty(dateOfBirth.Text))
            {
                message = message + string.Format("\n - {0}", dateOfBirth.LabelText);
            }

            return message;
        }

        /// <summary>
        /// Always returns true once the controller's back handling has finished, passing along this
        /// page's PageID and the current Data.
        /// </summary>
        protected override async Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(
                async () =>
                {
                    await global::TorvaNia.Base.Controllers.TransferController.BackBtnClicked(this.PageID, this.Data);
                });
            return true;
        }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            // Unlike Back, Cancel neither shows the activity indicator nor calls
            // TransferController.
            global::TorvaNia.Base.Controllers.NavController.GoHome();
        }
    }
}
#pragma warning restore 1591
