/*
 * A page that adds no content or behavior beyond what BasePage provides.
 */
using Xamarin.Forms;

namespace TorvaNia.Base.Views
{
    public class ZxingScannerPage : BasePage
    {
        public ZxingScannerPage()
        {
        }
    }
}
