/*
 * Declares one async operation that takes an app URL and a store URL and returns a bool.
 */
using System.Threading.Tasks;

namespace TorvaNia.Base.Services
{
    public interface IUtils
    {
        Task<bool> LaunchAppOrStore(string appURL, string storeURL);
    }
}
