/*
 * Platform hook that lets shared code open the message center.
 */
namespace TorvaNia.Base.Services
{
    public interface IMessageCenter
    {
        void OpenMessageCenter();
    }
}
