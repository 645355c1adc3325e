using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.Utilities;
using TorvaNia.Base.ViewModels;
using TorvaNia.Base.ViewModels.Refill;
using TorvaNia.Base.ViewModels.Settings;
using TorvaNia.Base.ViewModels.StoreLocator;
using TorvaNia.Base.Views.Refill;
using TorvaNia.Base.Views.Settings;
using TorvaNia.Base.Views.StoreLocator;
using Xamarin.Forms;

namespace TorvaNia.Base.Controllers
{
    /// <summary>
    /// Values are implicit from 0, SettingsMain to DebugScreen. Reordering or inserting members
    /// shifts the later numbers.
    /// </summary>
    public enum SettingsPages
    {
        SettingsMain,
        PrivacyPolicy,
        TermsOfUse,
        SMSLink,
        DebugScreen
    }
}
