/*
 * Page for the pickup-time step of a refill: the constructor binds a view model wrapping the
 * refill and wires its continue and cancel commands. On appearing it loads the selected store's
 * pickup info, and continue or back let the refill controller decide navigation, each behind an
 * activity indicator.
 */
using System;
using System.Threading.Tasks;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.ViewModels;
using TorvaNia.RxWebApi;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RefillPickupTime : BasePage
    {
        PickupTimeViewModel ViewModel;
        /// <summary>
        /// Identifies this step to the refill controller when the back action runs.
        /// </summary>
        RefillPages PageID = RefillPages.PickupTime;


        public RefillPickupTime(TorvaNia.Base.Models.RefillModel refill)
        {
            InitializeComponent();
            TitleBar.TitleBarText = i18n.AppResources.Get("RefillPickupTime_Title");
            ViewModel = new PickupTimeViewModel(refill);
            ViewModel.ContinueClicked = new Command(OnContinue);
            ViewModel.CancelClicked = new Command(OnCancel);
            BindingContext = ViewModel;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            CompanyStore store = ViewModel.Refill.SelectedStore;
            // No pickup info is requested while no store is selected.
            if (store != null)
            {
                await ShowActivityIndicator(async () =>
                {
                    CompanyStorePickupInfo info = await RefillController.GetStorePickupInfo(store);
                    ViewModel.SetPickupInfo(info);
                }, null, true);
            }

        }


        async void OnContinue()
        {
            await ShowActivityIndicator(async () =>
            {
                // The flag is set first so that GetNextPage, which gets this same refill object,
                // sees this step as done.
                ViewModel.Refill.IsFinishedPickupTime = true;
                var page = await RefillController.GetNextPage(ViewModel.Refill);
                NavController.SwitchPage(page);
            });
        }

        protected async override Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () => {
                await RefillController.BackBtnClicked(PageID, ViewModel.Refill);
            });
            return true;
        }

        void OnCancel()
        {
            // Cancel goes home without setting any refill flag or calling the refill controller.
            NavController.GoHome();
        }
    }
}
