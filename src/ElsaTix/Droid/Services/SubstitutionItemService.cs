/*
 * Android implementation registered with the DependencyService; InitCommonCaching does no work and
 * returns normally whatever the isLoadOltData flag is.
 */
using Android.Content;
using TorvaNia.Base.UIControls.Webview;
using System;
using Xamarin.Forms;

[assembly: Dependency(typeof(TorvaNia.ElsaTix.Droid.Services.SubstitutionItemService))]
namespace TorvaNia.ElsaTix.Droid.Services
{
    public class SubstitutionItemService : ISubstitutionItemService
    {
        public void InitCommonCaching(bool isLoadOltData)
        {
            try
            {
            }
            catch (Exception e1)
            {

            }
        }
    }
}
