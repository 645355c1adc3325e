/*
 * Platform hook that reports the current CultureInfo to shared code.
 */
using System.Globalization;
using System.Resources;

namespace TorvaNia.Base.i18n
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

    }
}
