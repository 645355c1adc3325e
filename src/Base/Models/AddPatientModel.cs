using System;
using TorvaNia.RxWebApi;

namespace TorvaNia.Base.Models
{
    /// <summary>
    /// The add-patient form; it travels through the store locator and back while a store is
    /// chosen.
    /// </summary>
    public class AddPatientModel
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime DOB { get; set; } = DateTime.MinValue;
        public string RxNumber { get; set; }
        public CompanyStore SelectedStore { get; set; }
        public string Password { get; set; }

        public bool HasRequiredInfo()
        {
            return !string.IsNullOrWhiteSpace(FirstName)
                && !string.IsNullOrWhiteSpace(LastName)
                && !string.IsNullOrWhiteSpace(RxNumber)
                && !string.IsNullOrEmpty(Password);
        }
    }
}
