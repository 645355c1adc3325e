/*
 * Client for the server's Account endpoints. Each method serializes its argument with Json.NET and
 * posts it through BaseApi.SendPostAsync to a path under Account/. The ApiResponse is returned as
 * received, except in SubmitLogin. SubmitLogin reshapes a successful login: it calls ParseMetaData
 * to fill the returned account's Settings from its Metadata JSON text, or turns a reply with no
 * account into an error. Overloads that take a session Guid send it as the X-SessionId header, and
 * the others send no session.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TorvaNia.Base.Services.Diagnostics;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace TorvaNia.RxWebApi
{
    public class Account : BaseApi, IAccount
    {
        public Account(string baseUrl, HttpClient httpClient)
            : base(baseUrl, httpClient)
        {
        }

        public async Task<ApiResponse<string>> CreateLogin(CreateLoginInfo info)
        {
            return await SendPostAsync<string>("Account/CreateLogin", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<string>> AddPatient(AddPatientInfo info)
        {
            return await SendPostAsync<string>("Account/AddPatientAccount", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<string>> RemovePatient(RemovePatientInfo info)
        {
            return await SendPostAsync<string>("Account/RemovePatientAccount", JsonConvert.SerializeObject(info));
        }

        /// <summary>
        /// Builds acct.Settings from the JSON object in acct.Metadata and never throws. Any parse
        /// or copy failure is logged through Analytics, and Settings keeps whatever entries were
        /// added before the failure.
        /// </summary>
        public void ParseMetaData(UserAccount acct)
        {
            try
            {
                // Settings is replaced first, so an empty, whitespace or unparsable Metadata still
                // leaves an empty dictionary rather than the previous one.
                acct.Settings = new Dictionary<string, object>();
                if (string.IsNullOrEmpty(acct.Metadata) || string.IsNullOrWhiteSpace(acct.Metadata))
                {
                    return;
                }

                JObject json = JObject.Parse(acct.Metadata);
                string temporaryPasswordKey = "temporaryPassword";
                // Two shapes are accepted. The first is {"metadata": {...}}, whose inner object's
                // entries are copied. The second is a flat object holding "temporaryPassword",
                // whose top-level entries are all copied. Any other object yields no settings, and
                // a "metadata" value that is not an object makes the cast throw, which is caught
                // below.
                if (json.ContainsKey("metadata"))
                {
                    foreach (var pair in (JObject)json["metadata"])
                    {
                        // Keys are lowercased, so lookups must use lowercase names. Two keys
                        // differing only in case, such as "Theme" and "theme", make Dictionary.Add
                        // throw, which stops the copy there.
                        acct.Settings.Add(pair.Key.ToLower(), pair.Value.ToObject<object>());
                    }
                }
                else if (json.ContainsKey(temporaryPasswordKey))
                {
                    // Every top-level key is copied here, so the temporary password itself lands
                    // in Settings as "temporarypassword".
                    foreach (var pair in json)
                    {
                        acct.Settings.Add(pair.Key.ToLower(), pair.Value.ToObject<object>());
                    }
                }
            }
            catch (Exception ex)
            {
                Analytics.LogException(ex, null);
            }
        }

        public async Task<ApiResponse<UserAccount>> SubmitLogin(SubmitLoginInfo info)
        {
            ApiResponse<UserAccount> response = await SendPostAsync<UserAccount>("Account/SubmitLogin", JsonConvert.SerializeObject(info));
            // A reply that failed at the transport or HTTP level is returned unchanged and its
            // metadata is not parsed.
            if (response.success)
            {
                if (response.data != null)
                {
                    ParseMetaData(response.data);
                }
                else
                {
                    Analytics.LogInfo("SubmitLogin", "Account success with null patient data");
                    // success is left as sent while error is set, so callers must check error as
                    // well as success.
                    response.error = true;
                    response.errorMessage = "Unable to obtain patient records. Please try again later.";
                }
            }
            return response;
        }

        public async Task<ApiResponse<string>> UpdatePassword(PasswordInfo info, Guid sessionId)
        {
            // contactId is passed as null so that the Guid fills the sessionId parameter and is
            // sent as X-SessionId.
            return await SendPostAsync<string>("Account/UpdatePassword", JsonConvert.SerializeObject(info), null, sessionId);
        }

        public async Task<ApiResponse<string>> UpdatePassword(PasswordInfo info)
        {
            return await SendPostAsync<string>("Account/UpdatePassword", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<string>> UpdateEmail(EmailInfo info, Guid sessionId)
        {
            return await SendPostAsync<string>("Account/UpdateEmail", JsonConvert.SerializeObject(info), null, sessionId);
        }

        public async Task<ApiResponse<string>> RecoverPassword(RecoverInfo info)
        {
            return await SendPostAsync<string>("Account/RecoverPassword", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<string>> RecoverLogin(EmailInfo info)
        {
            return await SendPostAsync<string>("Account/RecoverLogin", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<string>> RecoverUserName(EmailInfo info)
        {
            return await SendPostAsync<string>("Account/RecoverUserName", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<string>> VerifySession(Guid sessionId)
        {
            // The body is empty, so the session header is the only data the server receives.
            return await SendPostAsync<string>("Account/VerifySession", "", null, sessionId);
        }

        public async Task<ApiResponse<string>> PRILALIOResetPassword(PRILALIOResetPasswordInfo info)
        {
            return await SendPostAsync<string>("Account/PRILALIOResetPassword", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<LanritorTensAccount>> LanritorTensFetch(string account)
        {
            // The bare account string is wrapped in an object so that it is posted as JSON under
            // the vcAccount property.
            var info = new LanritorTensInfo { vcAccount = account };
            return await SendPostAsync<LanritorTensAccount>("Account/LanritorTensFetch", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<int>> PDXSMSLinkSetupRequest(SMSLinkInfo info)
        {
            return await SendPostAsync<int>("Account/PDXSMSLinkSetupRequest", JsonConvert.SerializeObject(info));
        }
    }
}
