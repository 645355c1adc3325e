/*
 * Tells how an Rx number was entered; values start at 1, so 0 matches no member.
 */
namespace TorvaNia.Base.Models
{
    public enum RxEntryMethod
    {
        Typed = 1,
        Scanned = 2,
        SelectedFromProfile = 3,
    }
}
