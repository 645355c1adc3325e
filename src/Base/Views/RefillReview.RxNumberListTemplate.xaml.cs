/*
 * Gives the RxNumberList on the refill review page its row template.
 */
using Xamarin.Forms;
using TorvaNia.Base.UIControls;

namespace TorvaNia.Base.Views
{
    public partial class RefillReview : BasePage
    {
        void SetRxNumberListTemplate()
        {
            RxNumberList.ItemTemplate = new DataTemplate(() =>
            {
                // Each call returns a fresh cell, so created rows don't share one instance.
                return new AutofillRxCell();
            });
        }
    }
}
