/*
 * Enumerates the settings screens, including privacy policy, terms of use, SMS link and debug.
 */
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.ViewModels;
using Xamarin.Forms;

namespace TorvaNia.Base.Controllers
{
    public enum SettingsPages
    {
        SettingsMain,
        PrivacyPolicy,
        TermsOfUse,
        SMSLink,
        DebugScreen
    }
}
