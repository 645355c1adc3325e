/*
 * Extension-method forms of SafeConvert, so any object, even a null reference, converts without
 * throwing.
 */
namespace TorvaNia.Base.Services
{
    public static class ObjectExtensions
    {
        public static int ToInt(this object value)
        {
            return SafeConvert.ToInt(value);
        }

        public static double ToDouble(this object value)
        {
            return SafeConvert.ToDouble(value);
        }
    }
}
