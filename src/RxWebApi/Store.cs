/*
 * Sends each store request to the web service. The request object is serialized with Json.NET and
 * posted through BaseApi.SendPostAsync to a path made of Store/ and the method's name, and the
 * awaited ApiResponse is returned unchanged. No header is passed, so the body alone describes the
 * lookup. The class keeps no state: store data, distances and pickup times all come from the
 * service.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;

namespace TorvaNia.RxWebApi
{
    /// <summary>
    /// Store endpoints. None of them send a session or contact header.
    /// </summary>
    public class Store : BaseApi, IStore
    {
        public Store(string baseUrl, HttpClient httpClient)
            : base(baseUrl, httpClient)
        {
        }

        /// <summary>
        /// GetStore and GetStoreByID post the same StoreInfo to two different endpoints, whereas
        /// the demo folds them into one.
        /// </summary>
        public async Task<ApiResponse<CompanyStore>> GetStore(StoreInfo info)
        {
            return await SendPostAsync<CompanyStore>("Store/GetStore", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<CompanyStore>> GetStoreByID(StoreInfo info)
        {
            return await SendPostAsync<CompanyStore>("Store/GetStoreByID", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<CompanyStore[]>> GetStores(StoreLookupInfo info)
        {
            return await SendPostAsync<CompanyStore[]>("Store/GetStores", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<CompanyStore[]>> GetStoresByZip(StoreLookupInfo info)
        {
            return await SendPostAsync<CompanyStore[]>("Store/GetStoresByZip", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<CompanyStorePickupInfo>> GetStorePickupTimes(StorePickupInfo info)
        {
            return await SendPostAsync<CompanyStorePickupInfo>("Store/GetStorePickupTimes", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<GPS>> GetForwardGeocode(AddressInfo info)
        {
            return await SendPostAsync<GPS>("Store/GetForwardGeocode", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<string>> GetReverseGeocode(GPSInfo info)
        {
            return await SendPostAsync<string>("Store/GetReverseGeocode", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<CompanyStoreMessageResult>> GetStoreMessages(StoreMessageInfo info)
        {
            return await SendPostAsync<CompanyStoreMessageResult>("Store/GetStoreMessages", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<CompanyStoreMessageResult>> GetStoreMessagesByID(StoreMessageInfo info)
        {
            return await SendPostAsync<CompanyStoreMessageResult>("Store/GetStoreMessagesByID", JsonConvert.SerializeObject(info));
        }
    }
}
