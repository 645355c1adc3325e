using TorvaNia.Base.Views.Home;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorvaNia.Base.Models
{
    /// <summary>
    /// Values are implicit: Home is 0, Refill 1, and so on to Logout 12. Adding or reordering
    /// members shifts every later value.
    /// </summary>
    public enum MainProcesses
    {
        // These process are to match 
        // common_MainProcess Enum
        // DO NOT change the values
        Home,
        Refill,
        Transfer,
        StoreLocator,
        Health,
        Settings,
        Patient,
        Grocery,
        WeeklyFlyer,
        TenFor10,
        EyeExam,
        OrderContacts,
        Logout
    }


}
