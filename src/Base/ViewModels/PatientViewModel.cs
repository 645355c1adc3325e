using System;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.ViewModels
{
    /// <summary>
    /// One row of the patient list. The patient and the actions may be null: an account without
    /// patients shows one empty row.
    /// </summary>
    public class PatientViewModel
    {
        readonly AccountPatient patient;

        public PatientViewModel(AccountPatient patient, Action<AccountPatient> onTapped, Action<AccountPatient> onDelete)
        {
            this.patient = patient;
            OnTapped = new Command(() => { if (patient != null) onTapped?.Invoke(patient); });
            OnDelete = new Command(() => { if (patient != null) onDelete?.Invoke(patient); });
        }

        public string Name
        {
            get { return patient == null ? string.Empty : $"{patient.vcFirstName} {patient.vcLastName}"; }
        }

        public Style NameLabelStyle
        {
            get { return (Style)Application.Current.Resources["BaseLabel"]; }
        }

        /// <summary>
        /// The patient still needs the PIN check before its prescriptions show.
        /// </summary>
        public bool NotValidated
        {
            get { return patient != null && !patient.iActivated; }
        }

        public bool HasPatient
        {
            get { return patient != null; }
        }

        public Command OnTapped { get; private set; }
        public Command OnDelete { get; private set; }
    }
}
