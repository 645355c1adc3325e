/*
 * Sends each patient request to the web service. Every method serializes its argument with
 * Json.NET, hands the JSON to BaseApi.SendPostAsync under a path made of Patient/ and the method's
 * name, and returns the awaited ApiResponse as it is. Calls with a session pass null in the third
 * slot, where Refill passes its contact id, and the session in the fourth. The rest pass only the
 * path and the body. The class holds no state of its own, so one instance can serve any patient
 * and session.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// Patient endpoints. The calls that take a sessionId send it as the X-SessionId header; the
    /// others go without a session.
    /// </summary>
    public class Patient : BaseApi, IPatient
    {
        /// <summary>
        /// The base URL and HttpClient go straight to BaseApi, which does the sending for every
        /// method below.
        /// </summary>
        public Patient(string baseUrl, HttpClient httpClient)
            : base(baseUrl, httpClient)
        {
        }

        /// <summary>
        /// The null keeps the contact-id slot empty: patient calls never send a contact id, only
        /// the session.
        /// </summary>
        public async Task<ApiResponse<string>> AuthorizeNewPatient(AuthorizeInfo info, Guid sessionId)
        {
            return await SendPostAsync<string>("Patient/AuthorizeNewPatient", JsonConvert.SerializeObject(info), null, sessionId);
        }

        /// <summary>
        /// No session goes with this call, so ValidateInfo is all the service receives.
        /// </summary>
        public async Task<ApiResponse<string>> ValidatePatientPIN(ValidateInfo info)
        {
            return await SendPostAsync<string>("Patient/ValidatePatientPIN", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<string>> ResendPatientPIN(PatientInfo info, Guid sessionId)
        {
            return await SendPostAsync<string>("Patient/ResendPatientPIN", JsonConvert.SerializeObject(info), null, sessionId);
        }

        public async Task<ApiResponse<string>> RemovePatient(PatientInfo info, Guid sessionId)
        {
            return await SendPostAsync<string>("Patient/RemovePatient", JsonConvert.SerializeObject(info), null, sessionId);
        }

        public async Task<ApiResponse<string>> SendAuthenticationPIN(ValidateInfo info)
        {
            return await SendPostAsync<string>("Patient/SendAuthenticationPIN", JsonConvert.SerializeObject(info));
        }

        /// <summary>
        /// The body is empty. The session travels only in the header.
        /// </summary>
        public async Task<ApiResponse<CompanyRefillContactName[]>> GetCompanyRefillContactNames(Guid sessionId)
        {
            return await SendPostAsync<CompanyRefillContactName[]>("Patient/GetCompanyRefillContactNames", "", null, sessionId);
        }

        public async Task<ApiResponse<TxProfile[]>> SubmitTxProfileReq(PatientInfo info, Guid sessionId)
        {
            return await SendPostAsync<TxProfile[]>("Patient/SubmitTxProfileReq", JsonConvert.SerializeObject(info), null, sessionId);
        }

        public async Task<ApiResponse<RxProfile[]>> SubmitRxProfileReq(PatientInfo info, Guid sessionId)
        {
            return await SendPostAsync<RxProfile[]>("Patient/SubmitRxProfileReq", JsonConvert.SerializeObject(info), null, sessionId);
        }

        public async Task<ApiResponse<PatientStatement[]>> GetRxPatientStatement(PatientInfo info, Guid sessionId)
        {
            return await SendPostAsync<PatientStatement[]>("Patient/GetRxPatientStatement", JsonConvert.SerializeObject(info), null, sessionId);
        }

        public async Task<ApiResponse<PatientCCDetail>> GetRxPatientCCInfo(PatientInfo info, Guid sessionId)
        {
            return await SendPostAsync<PatientCCDetail>("Patient/GetRxPatientCCInfo", JsonConvert.SerializeObject(info), null, sessionId);
        }

        public async Task<ApiResponse<string>> UpdateRxPatientCCInfo(CCInfo info, Guid sessionId)
        {
            return await SendPostAsync<string>("Patient/UpdateRxPatientCCInfo", JsonConvert.SerializeObject(info), null, sessionId);
        }

        public async Task<ApiResponse<string>> RemoveCreditCard(CCInfo info, Guid sessionId)
        {
            return await SendPostAsync<string>("Patient/RemoveCreditCard", JsonConvert.SerializeObject(info), null, sessionId);
        }

        /// <summary>
        /// The account goes as the body, and its session as the header.
        /// </summary>
        public async Task<ApiResponse<List<AccountPatient>>> GetPatientsForUser(UserAccount account)
        {
            // A null account throws NullReferenceException when idSessionToken is read, before
            // anything is sent. The session header is taken from the account rather than passed in
            // separately.
            return await SendPostAsync<List<AccountPatient>>("Patient/GetPatientsForUser", JsonConvert.SerializeObject(account), null, account.idSessionToken);
        }

        public async Task<ApiResponse<PatientProfileResult>> GetPatientProfile(AccountPatientInfo patient)
        {
            // No header goes with this call, so the user and patient tokens in the body are the
            // only identification the request holds. RXCancelRequest below works the same way.
            return await SendPostAsync<PatientProfileResult>("Patient/GetPatientProfile", JsonConvert.SerializeObject(patient));
        }

        public async Task<ApiResponse<NDCInfoResults>> GetMediSpanDrugDetails(NDCInfo info)
        {
            // The drug is named only by its NDC in the body.
            return await SendPostAsync<NDCInfoResults>("Patient/GetMediSpanDrugDetails", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<string>> RXCancelRequest(RXCancelRequestInfo info)
        {
            return await SendPostAsync<string>("Patient/RXCancelRequest", JsonConvert.SerializeObject(info));
        }
    }
}
