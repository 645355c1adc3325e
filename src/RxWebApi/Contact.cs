/*
 * Client for the server's Contact endpoints. Each method posts a serialized argument, or an empty
 * body, through BaseApi.SendPostAsync. Passing contactId as the third argument sends it as the
 * X-ContactId header, identifying the refill contact the call acts on.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace TorvaNia.RxWebApi
{
    public class Contact : BaseApi, IContact
    {
        public Contact(string baseUrl, HttpClient httpClient)
            : base(baseUrl, httpClient)
        {
        }

        public async Task<ApiResponse<ContactInfo>> GetRefillContactInfo(Guid contactId)
        {
            return await SendPostAsync<ContactInfo>("Contact/GetRefillContactInfo", "", contactId);
        }

        public async Task<ApiResponse<string>> UpdateRefillContactSettings(SettingsInfo info, Guid contactId)
        {
            return await SendPostAsync<string>("Contact/UpdateRefillContactSettings", JsonConvert.SerializeObject(info), contactId);
        }

        public async Task<ApiResponse<string>> UpdateRefillContactInfo(ContactInfo info, Guid contactId)
        {
            return await SendPostAsync<string>("Contact/UpdateRefillContactInfo", JsonConvert.SerializeObject(info), contactId);
        }

        public async Task<ApiResponse<string>> SubmitRefillContactInfo(ContactInfo info)
        {
            // This call passes no contactId, so no X-ContactId header is sent with the new contact
            // details.
            return await SendPostAsync<string>("Contact/SubmitRefillContactInfo", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<string>> SetAppVersion(VersionInfo info, Guid contactId)
        {
            return await SendPostAsync<string>("Contact/SetAppVersion", JsonConvert.SerializeObject(info), contactId);
        }
    }
}
