/*
 * Launches another installed app by its package name, or opens a store link when that app is
 * missing. Success or failure is reported as an already completed task.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Runtime;
using Android.Widget;

namespace TorvaNia.Droid.Helpers
{
    public class Utils : TorvaNia.Base.Services.IUtils
    {
        /// <summary>
        /// This function tries to open app and switch to it, if it doesn't exists it takes you to store
        /// </summary>
        /// <param name="app">app package name</param>
        /// <param name="store">store link</param>
        /// <returns>true if open is successful</returns>
        public Task<bool> LaunchAppOrStore(string app, string store)
        {
            try
            {
                Intent i;
                // The app is preferred, and the store link is used only when the package name is
                // empty or not installed. When both are empty, the exception below is caught and
                // the result is false.
                if (!string.IsNullOrEmpty(app) && IsAppInstalled(app))
                {
                    var context = Android.App.Application.Context;
                    var pm = context.PackageManager;
                    i = pm.GetLaunchIntentForPackage(app);
                }
                else if (!string.IsNullOrEmpty(store))
                {
                    i = new Intent(Intent.ActionView, Android.Net.Uri.Parse(store));
                }
                else
                {
                    throw new Exception($"URLs are null or empty, or cannot be opened:\n{app}\n{store}");
                }
                // NewTask is needed because the activity is started from the application context
                // rather than from an activity.
                i.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(i);
                return Task.FromResult(true);
            }
            catch (Exception e)
            {
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// A package counts as installed when the package manager can return its info, and any
        /// lookup failure is read as not installed.
        /// </summary>
        private bool IsAppInstalled(string package)
        {
            var context = Android.App.Application.Context;
            var pm = context.PackageManager;
            try
            {
                pm.GetPackageInfo(package, PackageInfoFlags.Activities);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
