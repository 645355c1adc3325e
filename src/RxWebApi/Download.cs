/*
 * Posts serialized patient statement info to Download/Get and saves the returned file under
 * fileName through DownloadFilePostAsync.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;

namespace TorvaNia.RxWebApi
{
    public class Download : BaseApi, IDownload
    {
        public Download(string baseUrl, HttpClient httpClient)
            : base(baseUrl, httpClient)
        {
        }

        public async Task<DownloadResult> Get(PatientStatementInfo info, string fileName)
        {
            return await DownloadFilePostAsync("Download/Get", JsonConvert.SerializeObject(info), fileName);
        }
    }
}
