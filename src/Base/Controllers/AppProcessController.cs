/*
 * Declares three home page style choices and a controller that asynchronously resolves the Page to
 * show for an AppProcess.
 */
using TorvaNia.Base.Models;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorvaNia.Base.Controllers
{
    using Base.Views.Home;

    public enum HomePageStyle
    {
        StyleA,
        StyleB,
        StyleC
    }

    public interface IAppProcessController
    {
        Task<Page> GetNextPage(AppProcess process);
    }
}
