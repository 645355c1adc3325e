using System;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// The PIN check of one patient of an account: sent to Patient/ValidatePatientPIN, and to
    /// Patient/SendAuthenticationPIN to have the PIN texted. The PIN dialog writes vcPIN and
    /// optInToSMS and binds isShowSMSCheckbox.
    /// </summary>
    public class ValidateInfo
    {
        public Guid idUserToken { get; set; }
        public Guid idPatientToken { get; set; }
        public string vcPIN { get; set; }
        public bool optInToSMS { get; set; }
        public bool isShowSMSCheckbox { get; set; }
    }
}
