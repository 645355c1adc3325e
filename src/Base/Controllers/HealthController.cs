using System.Threading.Tasks;
using TorvaNia.Base.Models;
using TorvaNia.Base.Views;
using Xamarin.Forms;

namespace TorvaNia.Base.Controllers
{
    /// <summary>
    /// Drives the health process: the health library web view.
    /// </summary>
    public class HealthController : IAppProcessController
    {
        public async Task<Page> GetNextPage(AppProcess process)
        {
            return await Task.FromResult<Page>(new HealthLibraryWebview());
        }
    }
}
