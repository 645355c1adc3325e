/*
 * Android-specific hook that lets shared code close the app.
 */
namespace TorvaNia.Base.Services
{
    public interface IAndroidMethods
    {
        void CloseApp();
    }
}
