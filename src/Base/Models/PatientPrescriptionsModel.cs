using System.Collections.Generic;
using TorvaNia.RxWebApi;

namespace TorvaNia.Base.Models
{
    /// <summary>
    /// A patient's prescriptions in the groups the prescriptions tab shows, and the history tab.
    /// </summary>
    public class PatientPrescriptionsModel
    {
        public List<PatientProfile> ReadyPickup { get; set; } = new List<PatientProfile>();
        public List<PatientProfile> InProgress { get; set; } = new List<PatientProfile>();
        public List<PatientProfile> ReadyRefill { get; set; } = new List<PatientProfile>();
        public List<PatientProfile> Filled { get; set; } = new List<PatientProfile>();
        public List<PatientProfile> History { get; set; } = new List<PatientProfile>();
    }
}
