/*
 * Returns the device's Android ID, read from the secure settings through the application context's
 * content resolver; the Dependency attribute registers it so shared code can resolve it.
 */
using Android.Content;
using System.Text;
using Xamarin.Forms;
using static Android.Provider.Settings;

[assembly: Dependency(typeof(TorvaNia.ElsaTix.Droid.Services.RegistrationInitializingService))]
namespace TorvaNia.ElsaTix.Droid.Services
{
    public class RegistrationInitializingService : IRegistrationInitializingService
    {
        public string GetDeviceId()
        {
            return Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
        }
    }
}
