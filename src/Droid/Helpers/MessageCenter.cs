/*
 * Opens the Airship message center when Airship is enabled in the app configuration, and otherwise
 * does nothing.
 */
using TorvaNia.Base.Services;
using TorvaNia.Configs;
using UrbanAirship.MessageCenter;

namespace TorvaNia.Droid.Helpers
{
    public class MessageCenter : IMessageCenter
    {
        [System.Obsolete]
        public void OpenMessageCenter()
        {
            if(AppConfigs.EnableUrbanAirship)
                MessageCenterClass.Shared().ShowMessageCenter();//default/last message
        }
    }
}
