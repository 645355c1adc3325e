using System;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// One patient of a logged-in account, as Patient/GetPatientsForUser returns it. The account
    /// owner's own entry is the one whose idUserToken equals its idPatientToken.
    /// </summary>
    public class AccountPatient
    {
        public Guid idUserToken { get; set; }
        public Guid idPatientToken { get; set; }
        public bool iActivated { get; set; }
        public bool isMobile { get; set; }
        public bool isSMS { get; set; }
        public string primaryPhone { get; set; }
        public string vcFirstName { get; set; }
        public string vcLastName { get; set; }
    }
}
