/*
 * Holds the JSON shapes of patient requests and answers. Patient serializes the requests with
 * Json.NET, so each property name is the field name the service sees, and renaming one changes
 * what is sent.
 */
using System;
using System.Collections.Generic;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// Names one patient of an account.
    /// </summary>
    public class AccountPatientInfo
    {
        public Guid idUserToken { get; set; }
        public Guid idPatientToken { get; set; }
    }

    /// <summary>
    /// A patient's prescriptions: the current ones (grouped by their status flags) and the
    /// history of past fills.
    /// </summary>
    public class PatientProfileResult
    {
        public List<PatientProfile> Prescriptions { get; set; }
        public List<PatientProfile> History { get; set; }
    }

    /// <summary>
    /// Goes as the whole body of Patient.RXCancelRequest with no header, so both tokens, the
    /// facility and the Rx number must be set here.
    /// </summary>
    public class RXCancelRequestInfo
    {
        public Guid idUserToken { get; set; }
        public Guid idPatientToken { get; set; }
        public string facilityID { get; set; }
        public string rxNum { get; set; }
    }

    /// <summary>
    /// A class with no members serializes to an empty JSON object, so posting one sends {}.
    /// </summary>
    public class AuthorizeInfo
    {
    }

    public class PatientInfo
    {
    }

    public class CompanyRefillContactName
    {
    }

    public class TxProfile
    {
    }

    public class RxProfile
    {
    }

    public class PatientStatement
    {
    }

    public class PatientStatementInfo
    {
    }

    public class PatientCCDetail
    {
    }

    public class CCInfo
    {
    }

    public class NDCInfo
    {
        public string ndc { get; set; }
    }

    public class NDCInfoResults
    {
        public string ndc { get; set; }
        public string drugName { get; set; }
        public string description { get; set; }
        public string imageUrl { get; set; }
    }
}
