using System;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// The person a refill or transfer is for; idPatientToken is set when the refill comes from
    /// an account patient.
    /// </summary>
    public class ContactInfo
    {
        public string nvcFirstName { get; set; }
        public string nvcLastName { get; set; }
        public Guid? idPatientToken { get; set; }
    }

    public class SettingsInfo
    {
    }

    public class VersionInfo
    {
    }
}
