/*
 * Answers yes, no or remind later, numbered 1 to 3, so 0 is unnamed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls
{
    public enum RateAppAnswer
    {
        YES = 1,
        NO = 2,
        REMINDER = 3,
    }

}
