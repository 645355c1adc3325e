using System;
using System.Threading.Tasks;
using TorvaNia.Base.Models;
using TorvaNia.Base.Views;
using TorvaNia.RxWebApi;
using Xamarin.Forms;

namespace TorvaNia.Base.Controllers
{
    /// <summary>
    /// Drives the settings process: the settings page, the SMS link set-up and opt-out, and the
    /// way back from the pages opened from settings.
    /// </summary>
    public class SettingsController : IAppProcessController
    {
        static IWebApi WebApi = DependencyService.Get<IWebApi>() ?? new RxWebApi.Mockup.WebApiMockup();

        public async Task<Page> GetNextPage(AppProcess process)
        {
            return await Task.FromResult<Page>(new Views.Settings());
        }

        /// <summary>
        /// Opens the SMS link set-up in place of the settings page.
        /// </summary>
        public static void InitSMSLink()
        {
            NavController.SwitchPage(new SettingsSMSLink(), true);
        }

        /// <summary>
        /// Asks the pharmacy to link the phone for text messages; the link is pending until the
        /// user confirms it from the phone.
        /// </summary>
        public static async Task<ApiResponse<int>> SetupSMSLink(Guid idUserToken, string phone)
        {
            return await WebApi.Account.PDXSMSLinkSetupRequest(new SMSLinkInfo
            {
                idUserToken = idUserToken,
                vcPhone = phone,
                bEnable = true
            });
        }

        /// <summary>
        /// Opts the account out of text messages.
        /// </summary>
        public static async Task<ApiResponse<int>> DisableSMSLink(Guid idUserToken, string phone)
        {
            return await WebApi.Account.PDXSMSLinkSetupRequest(new SMSLinkInfo
            {
                idUserToken = idUserToken,
                vcPhone = phone,
                bEnable = false
            });
        }

        public static async Task BackBtnClicked(SettingsPages currentPage)
        {
            switch (currentPage)
            {
                case SettingsPages.PrivacyPolicy:
                case SettingsPages.TermsOfUse:
                case SettingsPages.SMSLink:
                case SettingsPages.DebugScreen:
                    NavController.SwitchPage(new Views.Settings(), false, 1);
                    break;
                case SettingsPages.SettingsMain:
                default:
                    NavController.GoHome();
                    break;
            }
            await Task.FromResult(true);
        }
    }
}
