using System;
using System.Collections.Generic;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// A logged-in account. Metadata is the server's JSON text; Account.ParseMetaData copies it
    /// into Settings with lowercase keys (for example "smsenabled", "temporarypassword").
    /// idSessionToken is the session sent as X-SessionId.
    /// </summary>
    public class UserAccount
    {
        public Guid idUserToken { get; set; }
        public Guid idSessionToken { get; set; }
        public string Phone { get; set; }
        public string Metadata { get; set; }
        public Dictionary<string, object> Settings { get; set; }
    }

    public class SubmitLoginInfo
    {
        public string vcUsername { get; set; }
        public string vcPassword { get; set; }
    }

    public class CreateLoginInfo
    {
        public string vcUsername { get; set; }
        public string vcPassword { get; set; }
        public string vcEmail { get; set; }
        public string nvcFirstName { get; set; }
        public string nvcLastName { get; set; }
        public DateTime dtDateOfBirth { get; set; }
        public string vcRxNumber { get; set; }
        public int iStoreID { get; set; }
    }

    public class AddPatientInfo
    {
        public Guid idUserToken { get; set; }
        public string nvcFirstName { get; set; }
        public string nvcLastName { get; set; }
        public DateTime dtDateOfBirth { get; set; }
        public string vcRxNumber { get; set; }
        public int iStoreID { get; set; }
        public string vcPassword { get; set; }
    }

    public class RemovePatientInfo
    {
        public Guid idUserToken { get; set; }
        public Guid idPatientToken { get; set; }
    }

    public class PasswordInfo
    {
        public string vcOldPassword { get; set; }
        public string vcNewPassword { get; set; }
    }

    public class EmailInfo
    {
        public string vcEmail { get; set; }
    }

    /// <summary>
    /// A password recovery by username or by email; one of the two is set.
    /// </summary>
    public class RecoverInfo
    {
        public string vcUsername { get; set; }
        public string vcEmail { get; set; }
    }

    /// <summary>
    /// A password reset: the account is identified by username, email, last name, phone and
    /// zip, and vcPassword is the new password.
    /// </summary>
    public class PRILALIOResetPasswordInfo
    {
        public string vcUsername { get; set; }
        public string vcEmail { get; set; }
        public string nvcLastName { get; set; }
        public string vcPhone { get; set; }
        public string vcZip { get; set; }
        public string vcPassword { get; set; }
    }

    /// <summary>
    /// Links the phone to the account for text messages (bEnable true) or opts it out (false).
    /// </summary>
    public class SMSLinkInfo
    {
        public Guid idUserToken { get; set; }
        public string vcPhone { get; set; }
        public bool bEnable { get; set; }
    }

    public class LanritorTensInfo
    {
        public string vcAccount { get; set; }
    }

    public class LanritorTensAccount
    {
    }
}
