/*
 * Ends the app by killing its own Android process from inside it.
 */
using Android.OS;
using TorvaNia.Base.Services;

namespace TorvaNia.Droid
{
    public class AndroidMethods : TorvaNia.Base.Services.IAndroidMethods
    {
        public void CloseApp()
        {
            Process.KillProcess(Process.MyPid());
        }

    }

}
