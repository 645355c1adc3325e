/*
 * Sends each refill and transfer request to the web service. Each method serializes its argument
 * with Json.NET, passes it to BaseApi.SendPostAsync under a path made of Refill/ and the method's
 * name, and returns the awaited ApiResponse unchanged. The contact id is SendPostAsync's third
 * argument, the slot that Patient leaves null. No state is kept between calls, so batch ids and
 * refill results come only from the service.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// Refill and transfer endpoints. The contact id is sent as the X-ContactId header and never
    /// in the body; ParseBarcode and MedSyncPostLead go without it.
    /// </summary>
    public class Refill : BaseApi, IRefill
    {
        public Refill(string baseUrl, HttpClient httpClient)
            : base(baseUrl, httpClient)
        {
        }

        public async Task<ApiResponse<string>> SubmitRefillContactName(RefillNameInfo info, Guid contactId)
        {
            return await SendPostAsync<string>("Refill/SubmitRefillContactName", JsonConvert.SerializeObject(info), contactId);
        }

        public async Task<ApiResponse<CompanyStore>> PrevalidateRefill(PrevalidateInfo info, Guid contactId)
        {
            return await SendPostAsync<CompanyStore>("Refill/PrevalidateRefill", JsonConvert.SerializeObject(info), contactId);
        }

        public async Task<ApiResponse<ValidateRefillResultInfo>> ValidateRefill(ValidateRefillSubmit info, Guid contactId)
        {
            return await SendPostAsync<ValidateRefillResultInfo>("Refill/ValidateRefill", JsonConvert.SerializeObject(info), contactId);
        }

        public async Task<ApiResponse<int>> InsertPushTokens(PushTokenInfo info, Guid contactId)
        {
            return await SendPostAsync<int>("Refill/InsertPushTokens", JsonConvert.SerializeObject(info), contactId);
        }

        /// <summary>
        /// Unlike the demo, where ValidateRefill simply calls this method, the two validations go
        /// to separate endpoints with the same body type, so they can answer differently.
        /// </summary>
        public async Task<ApiResponse<ValidateRefillResultInfo>> ValidateRefillNew(ValidateRefillSubmit info, Guid contactId)
        {
            return await SendPostAsync<ValidateRefillResultInfo>("Refill/ValidateRefillNew", JsonConvert.SerializeObject(info), contactId);
        }

        public async Task<ApiResponse<RefillResultInfo>> SubmitRefill(SubmitRefillInfo info, Guid contactId)
        {
            return await SendPostAsync<RefillResultInfo>("Refill/SubmitRefill", JsonConvert.SerializeObject(info), contactId);
        }

        public async Task<ApiResponse<string>> SubmitTransfer(TransferInfo info, Guid contactId)
        {
            return await SendPostAsync<string>("Refill/SubmitTransfer", JsonConvert.SerializeObject(info), contactId);
        }

        public async Task<ApiResponse<string>> PrevalidateTransfer(TransferInfo info, Guid contactId)
        {
            return await SendPostAsync<string>("Refill/PrevalidateTransfer", JsonConvert.SerializeObject(info), contactId);
        }

        public async Task<ApiResponse<string>> SubmitTransferWithImage(TransferInfoWithImage info, Guid contactId)
        {
            return await SendPostAsync<string>("Refill/SubmitTransferWithImage", JsonConvert.SerializeObject(info), contactId);
        }

        public async Task<ApiResponse<string>> ParseBarcode(BarcodeInfo info)
        {
            return await SendPostAsync<string>("Refill/ParseBarcode", JsonConvert.SerializeObject(info));
        }

        /// <summary>
        /// The batch id goes as the body {"iRequestBatchID": n}.
        /// </summary>
        public async Task<ApiResponse<int>> MedSyncPostLead(int iRequestBatchID)
        {
            // The anonymous object takes its JSON property name from the parameter, so renaming
            // iRequestBatchID renames the field the service receives.
            return await SendPostAsync<int>("Refill/MedSyncPostLead", JsonConvert.SerializeObject(new { iRequestBatchID }));
        }
    }
}
