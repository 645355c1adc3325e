/*
 * Wraps the app's persisted property dictionary with typed readers that return defaults for
 * missing keys, and starts external actions through the system browser or the mail composer. The
 * feedback and rating helpers build a message to a CompanyInfo address with device details
 * appended. They return false when the address is empty or composing throws. The phone helper
 * opens supportNumber as a URI, so callers can try mail first and fall back on these booleans.
 */
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using TorvaNia.Base.Controllers;
using TorvaNia.Configs;
using TorvaNia.Base.Services.Diagnostics;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorvaNia.Base.Services
{
    public static class MiscUtils
    {
        /// <summary>
        /// Replaces the value of an existing key and adds the key otherwise; RateApp uses it to
        /// reset the event counter and to record whether the prompt was shown.
        /// </summary>
        public static void UpdateAppProperty(string key, object newValue)
        {
            if (Application.Current != null && Application.Current.Properties.ContainsKey(key))
            {
                Application.Current.Properties[key] = newValue;
            }
            else
            {
                Application.Current.Properties.Add(key, newValue);
            }
        }

        /// <summary>
        /// A missing key yields string.Empty; a present one goes through SafeConvert.ToString.
        /// </summary>
        public static string GetAppStringProperty(string key)
        {
            if (Application.Current.Properties.ContainsKey(key))
            {
                return SafeConvert.ToString(Application.Current.Properties[key]);
            }

            return string.Empty;
        }

        /// <summary>
        /// A missing key reads as false.
        /// </summary>
        public static bool GetAppBoolProperty(string key)
        {
            bool result = false;

            if (Application.Current.Properties.ContainsKey(key))
            {
                result = SafeConvert.ToBool(Application.Current.Properties[key]);
            }

            return result;
        }

        public static int GetAppIntProperty(string key)
        {
            if (Application.Current.Properties.ContainsKey(key))
            {
                return SafeConvert.ToInt(Application.Current.Properties[key]);
            }

            // A missing key returns -1; RateApp checks ContainsKey before reading, so it only sees
            // stored counts.
            return -1;
        }

        
        public static void OpenBrowserWithURL(Uri url)
        {
            // External launch mode hands the URI to the system browser instead of an in-app one;
            // the task is not awaited, so only synchronous throws reach callers.
            Browser.OpenAsync(url, new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.External
            });
        }

        /// <summary>
        /// Throws when the phone cannot compose mail, so the caller can try another way.
        /// </summary>
        public static void SendEmail(List<string> toEmail, string subject, string body)
        {
            var emailMessage = new EmailMessage
            {
                To = toEmail,
                Subject = subject,
                Body = body,
            };

            // ComposeAsync is not awaited; the caller only sees exceptions thrown before the
            // task is returned, such as a phone without a mail app.
            Email.ComposeAsync(emailMessage);
        }

        public static bool LeaveFeedbackEmail()
        {
            // With no feedback address, nothing is composed and false lets the caller try another
            // route.
            if (string.IsNullOrEmpty(HomeController.CompanyInfo.feedbackEmail))
            {
                return false;
            }

            var emails = new List<string>();
            emails.Add(HomeController.CompanyInfo.feedbackEmail);

            var subject = string.Format("{0} {1}", HomeController.CompanyInfo.nvcName, "App Feedback");
            // The leading blank lines leave room for the user's text above the device ID,
            // platform, app version, API URL and production level.
            var body = string.Format("\n\n\n\n\n\n\n\n\n\n\n\n\n\n\nUDID: {0}\nVersion: {1} {2}\nApi: {3}\nProdLevel: {4}",
                AppConfigs.BrandInfo.uidDeviceID,
                Device.RuntimePlatform,
                AppConfigs.BrandInfo.vcAppVersion,
                AppConfigs.ProductionUrl,
                AppConfigs.ProductionLevel);

            try
            {
                // True means the compose was started, not that mail was sent.
                SendEmail(emails, subject, body);
                return true;
            }
            catch (Exception ex)
            {
                Analytics.LogException(ex);
            }

            return false;
        }

        public static bool LeaveRatingEmail()
        {
            // Follows the same steps as LeaveFeedbackEmail but mails the rating address; RateApp's
            // NO answer calls this first and tries the phone route on false.
            if(string.IsNullOrEmpty(HomeController.CompanyInfo.ratingEmail))
            {
                return false;
            }

            var emails = new List<string>();
            emails.Add(HomeController.CompanyInfo.ratingEmail);

            var subject = string.Format("{0} {1}", HomeController.CompanyInfo.nvcName, "App Feedback");
            var body = string.Format("\n\n\n\n\n\n\n\n\n\n\n\n\n\n\nUDID: {0}\nVersion: {1} {2}\nApi: {3}\nProdLevel: {4}",
                AppConfigs.BrandInfo.uidDeviceID,
                Device.RuntimePlatform,
                AppConfigs.BrandInfo.vcAppVersion,
                AppConfigs.ProductionUrl,
                AppConfigs.ProductionLevel);

            try
            {
                SendEmail(emails, subject, body);
                return true;
            }
            catch (Exception ex)
            {
                Analytics.LogException(ex);
            }

            return false;
        }

        public static bool MakeFeedbackPhoneCall()
        {
            if (string.IsNullOrEmpty(HomeController.CompanyInfo.supportNumber))
            {
                return false;
            }

            try
            {
                // If supportNumber is not a parseable absolute URI, the Uri constructor throws,
                // the exception is logged and false is returned.
                OpenBrowserWithURL(new Uri(HomeController.CompanyInfo.supportNumber));
                return true;
            }
            catch(Exception ex)
            {
                Analytics.LogException(ex);
            }

            return false;
        }
    }
}
