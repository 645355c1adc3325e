/*
 * Home page contract: clean-up, handling a tapped AppProcess, an alert with an optional OK button
 * title, and an app-rating dialog returning an int.
 */
using TorvaNia.Base.Controllers;
using Xamarin.Forms;
using System.Threading.Tasks;
using TorvaNia.Base.Services;
using TorvaNia.Base.Models;
using TorvaNia.Base.UIControls;


namespace TorvaNia.Base.Views.Home
{
    public interface IHomePage
    {
        void CleanUp();
        Task ItemClicked(AppProcess item);
        Task ShowAlert(string title, string message, string okBtnTitle = null);
        Task<int> ShowAppRateDialog();
    }
}
