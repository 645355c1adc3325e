/*
 * Runs the store-selection step of the refill flow. It opens a store search that carries this
 * page's refill model, and once a store is chosen it asks RefillController for the next page. Back
 * and Continue run inside an activity indicator, and Cancel returns home. The shared RefillModel
 * in Data is the state passed between this page, the store locator and the controller.
 */
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
namespace TorvaNia.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RefillStore : BasePage
    {
        RefillPages PageID;

        /// <summary>
        /// SelectedStore on this model decides whether Continue may move forward.
        /// </summary>
        public RefillModel Data { get; set; }

        public RefillStore(RefillModel data)
        {
            Data = data;
            this.Content.BindingContext = this;
            InitializeComponent();
            TitleBar.TitleBarText = AppResources.Get("RefillStore_Title");
        }

        protected async override Task<bool> OnBackActionAsync()
        {
            // Back navigation is handed to RefillController with this page's ID and data, and the
            // method always reports true.
            await ShowActivityIndicator(async () =>
            {
                await RefillController.BackBtnClicked(PageID, Data);
            });

            return true;
        }

        public Command StoreClicked
        {
            get
            {
                // A new Command is built on each get, and it gives the locator this page's Data,
                // marked as the Refill process.
                return new Command(() =>
                {
                    var model = new StoreLocatorModel();
                    model.Process = MainProcesses.Refill;
                    model.ProcessModel = Data;

                    NavController.SwitchPage(StoreLocatorController.ShowStoreSearch(model), true, 1);
                });
            }
        }

        private async void Continue_Clicked(object sender, System.EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                // Without a selected store, only an alert is shown and the finished flag stays
                // unset.
                if (Data.SelectedStore == null)
                {
                    await this.ShowAlertAsync(AppResources.Get("RefillStore_AlertTitle"), AppResources.Get("RefillStore_NoStore"));
                }
                else
                {
                    // The flag is set before GetNextPage, so the controller sees this step as done
                    // when it picks the next page.
                    Data.IsFinishedSelectStore = true;
                    NavController.SwitchPage(await RefillController.GetNextPage(Data), true, 1);
                }
            }, AppResources.Get("RefillStore_AlertTitle"));
        }

        private void Cancel_Clicked(object sender, System.EventArgs e)
        {
            NavController.GoHome();
        }
    }
}
