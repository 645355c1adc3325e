/*
 * Client for the server's Company endpoints. Most methods post a serialized BrandInfo or ImageInfo
 * and return the parsed ApiResponse. GetImage and GetCompanyDocument instead save the returned
 * file through BaseApi's download helpers. None of these calls sends a session or contact header.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace TorvaNia.RxWebApi
{
    public class Company : BaseApi, ICompany
    {
        public Company(string baseUrl, HttpClient httpClient)
            : base(baseUrl, httpClient)
        {
        }

        public async Task<ApiResponse<CompanyInfo>> GetBrand(BrandInfo info)
        {
            return await SendPostAsync<CompanyInfo>("Company/GetBrand", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<HelpInfo>> GetHelpInfo(BrandInfo info)
        {
            return await SendPostAsync<HelpInfo>("Company/GetHelpInfo", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<List<CompanyPage>>> GetCompanyPages(BrandInfo info)
        {
            return await SendPostAsync<List<CompanyPage>>("Company/GetCompanyPages", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<List<CompanyDocument>>> GetAllCompanyDocuments()
        {
            // An empty body is posted, so the server receives no filter and the call relies on its
            // defaults.
            return await SendPostAsync<List<CompanyDocument>>("Company/GetAllCompanyDocuments", "");
        }

        public async Task<DownloadResult> GetImage(ImageInfo info, string fileName)
        {
            return await DownloadFilePostAsync("Company/GetImage", JsonConvert.SerializeObject(info), fileName);
        }

        public async Task<DownloadResult> GetCompanyDocument(int dID, string fileName)
        {
            // This is the only GET call here. The document id travels in the query string, for
            // example "dID=12", and a JSON reply is detected by BaseApi's byte check rather than
            // by content type.
            return await DownloadFileGetAsync("Company/GetCompanyDocument", "dID=" + dID.ToString(), fileName);
        }

        public async Task<ApiResponse<CompanyInfo>> GetBrandByCompanyID(BrandInfo info)
        {
            return await SendPostAsync<CompanyInfo>("Company/GetBrandByCompanyID", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<string>> GetFeatures()
        {
            return await SendPostAsync<string>("Company/GetFeatures", "");
        }
    }
}
