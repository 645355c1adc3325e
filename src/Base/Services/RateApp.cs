using Plugin.StoreReview;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.UIControls;
using TorvaNia.Configs;
using TorvaNia.Base.Services.Diagnostics;
using Xamarin.Forms;

namespace TorvaNia.Base.Services
{
    /// <summary>
    /// Rate App Helper.
    /// 
    /// How to Use -
    /// Call "ManageRating" in the StartupController OnStart method, if it needs tracked on open
    /// Call "ManageRating" in the customer portal so it can be tracked for each transaction
    /// Call "HandleDialogAnswer" from the "Rate Our App!" response handler
    /// 
    /// </summary>
    public static class RateApp
    {
        /// <summary>
        /// Persisted key counting down the events left before the rating prompt may appear.
        /// </summary>
        private const string EVENTS = "EventsUntilRatingPrompt";
        /// <summary>
        /// Persisted flag; once true after a YES answer, NeedToShowRatingPrompt always returns
        /// false.
        /// </summary>
        private const string SHOWN = "DidShowRatingPrompt";

        /// <summary>
        /// Counts one user event toward the rating prompt; does nothing while rating is disabled.
        /// </summary>
        public static void ManageRating()
        {
            if (!AppConfigs.IsRateAppEnabled)
            {
                return;
            }

            // check if events has been initialized
            if (Application.Current.Properties.ContainsKey(EVENTS))
            {
                // Stored value is read back through SafeConvert, so it may not be an int as saved.
                var currentBalance = MiscUtils.GetAppIntProperty(EVENTS);
                // Clamps at zero so the counter never goes negative and the prompt stays due.
                if (currentBalance > 0)
                {
                    currentBalance--;
                }

                Application.Current.Properties[EVENTS] = currentBalance;
            }
            else
            {
                // The first event itself counts, so the key starts at min minus one; with a min of
                // 5 it stores 4.
                int remainingEventCount = AppConfigs.EventsUntilPromptMin;
                remainingEventCount--;
                Application.Current.Properties.Add(EVENTS, remainingEventCount);
            }
        }

        /// <summary>
        /// True only when the countdown has reached zero or below and no YES answer is recorded.
        /// </summary>
        public static bool NeedToShowRatingPrompt()
        {
            if (AppConfigs.IsRateAppEnabled && Application.Current.Properties.ContainsKey(EVENTS))
            {
                var remainingEventCount = SafeConvert.ToInt(Application.Current.Properties[EVENTS]);
                if(remainingEventCount <= 0 && !HasPromptBeenShown())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Answer is an int cast to RateAppAnswer; values other than YES and NO are handled like
        /// CANCEL.
        /// </summary>
        public static void HandleDialogAnswer(int answer, out bool wasAbleToLeaveFeedback)
        {
            var eval = (RateAppAnswer)answer;

            var shown = true;
            // Stays true on every path except a NO whose e-mail and phone call both fail.
            wasAbleToLeaveFeedback = true; // Don't want to show any errors

            if (!AppConfigs.IsRateAppEnabled)
            {
                return;
            }

            if (eval == RateAppAnswer.YES) // YES
            {
                ShowRatingPrompt();
            }
            else // Either selected NO or CANCEL
            {
                // Will not show again until this limit is hit again
                shown = false;
                // Any decline restarts the countdown from the max, not the min, so the next prompt
                // comes later.
                MiscUtils.UpdateAppProperty(EVENTS, AppConfigs.EventsUntilPromptMax);

                if (eval == RateAppAnswer.NO)
                {
                    // E-mail goes to the rating address; the phone call is tried only if this
                    // returns false.
                    var emailSent = MiscUtils.LeaveRatingEmail();
                    if(!emailSent)
                    {
                        // Attempt to make a phone call to the feedback number
                        emailSent = MiscUtils.MakeFeedbackPhoneCall();

                        if(!emailSent)
                        {
                            wasAbleToLeaveFeedback = false;
                        }
                    }
                }
            }

            // Stored even for declines so HasPromptBeenShown reads false and the prompt can
            // return.
            MiscUtils.UpdateAppProperty(SHOWN, shown);
        }

        private static void ShowRatingPrompt()
        {
            var storeReview = new StoreReviewImplementation();
            string packageName = string.Empty;

            // Uses the Android package name, so this path is tied to the Android head.
            packageName = Android.App.Application.Context.PackageName;

            if (!string.IsNullOrEmpty(packageName))
            {
                storeReview.OpenStoreReviewPage(packageName);
            }
        }

        /// <summary>
        /// A missing key and a stored false both count as not shown.
        /// </summary>
        private static bool HasPromptBeenShown()
        {
            var hasKey = Application.Current.Properties.ContainsKey(SHOWN);
            if (!hasKey)
            {
                return false;
            }

            if (!SafeConvert.ToBool(Application.Current.Properties[SHOWN]))
            {
                return false;
            }

            return true;
        }
    }
}
