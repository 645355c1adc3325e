/*
 * Drives page navigation over a single static INavigation stack, keeping the home page just above
 * the root page. Initialize sets up the stack and pushes the home process page. StartAProcess,
 * GoHome, SwitchPage, PushPage and PopPage then change the stack, each running its work through
 * ThreadsControl.EnsureUIThreadAsync and mostly finishing with TrackNavigationEvent to report the
 * top page to Analytics. The current process is kept in a private field, updated when a process
 * page is resolved or home is reached. URL, external app and message center actions leave the
 * stack untouched.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorvaNia.Base.Models;
using Xamarin.Forms;
using TorvaNia.Configs;
using TorvaNia.Base.Services;
using TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.Views;
using TorvaNia.Base.Views.Home;
using Xamarin.Essentials;

namespace TorvaNia.Base.Controllers
{
    public class NavController
    {
        /// <summary>
        /// Set only inside Initialize. CurrentPage and IsAtHome return null and false until then,
        /// while the other members use it directly.
        /// </summary>
        public static INavigation Navigation;

        /// <summary>
        /// Updated by Initialize, GoHome and a successful GetProcessFirstPage, and read through
        /// CurrentProcess.
        /// </summary>
        private static AppProcess _CurrentProcess;

        public static Page CurrentPage
        {
            get
            {
                if (Navigation == null)
                    return null;

                // The last entry of the stack is the page on top.
                return Navigation.NavigationStack[Navigation.NavigationStack.Count - 1];
            }
        }

        public static bool IsAtHome
        {
            get
            {
                if (Navigation == null)
                    return false;

                // A count of 2 means the root page plus the home page that Initialize pushes onto
                // it, with nothing opened above.
                return Navigation.NavigationStack.Count == 2;
            }
        }

        public static AppProcess CurrentProcess
        {
            get
            {
                return _CurrentProcess;
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it or observe its exceptions, and Navigation
        /// stays null until the UI-thread part runs. The factory is initialized first, then
        /// configuration and features are loaded in turn, so the home page is built after those
        /// settings are in place.
        /// </summary>
        public static async void Initialize(INavigation navigation)
        {
            Console.WriteLine("##Begin Init##");
            ProcessControllerFactory.Init();
            await AppConfigs.Initialize();
            await Features.Initialize();
            Console.WriteLine("##Post Init##");
            await ThreadsControl.EnsureUIThreadAsync(async delegate
            {
                NavController.Navigation = navigation;
                var homeProcess = ProcessControllerFactory.GetProcess("Home");
                IAppProcessController controller = ProcessControllerFactory.GetProcessController(homeProcess.Controller);
                Page page = await controller.GetNextPage(homeProcess);
                // Popping to the root without animation clears earlier pages, leaving root plus
                // home, the shape IsAtHome checks for.
                await Navigation.PopToRootAsync(false);
                await Navigation.PushAsync(page, false);
                _CurrentProcess = homeProcess;
                Console.WriteLine("##End Init##");
            });
        }

        /// <summary>
        /// Clears the stored store selection, asks the page at stack index 1 to clean up, then pops
        /// every page above the first IHomePage with animation. A failure in the clean-up step is
        /// logged and does not stop the unwinding. For example, [root, home, A, B] gives a home
        /// index of 1, and two pops leave [root, home].
        /// </summary>
        public static async void GoHome()
        {
            Application.Current.Properties.Remove("currentSelectedStore");
            await ThreadsControl.EnsureUIThreadAsync(async delegate
            {
                // GoHome is the only member here that passes true to UpdateStatusBar; every other
                // transition passes false.
                App.UpdateStatusBar(true);
                _CurrentProcess = ProcessControllerFactory.GetProcess("Home");

                // Signal to the home page that is should clean
                // up anything it would like before unwinding
                try
                {
                    var homePage = Navigation.NavigationStack[1] as IHomePage;
                    homePage.CleanUp();
                }
                catch (Exception exp)
                {
                    Analytics.LogException(exp);
                }

                int homeIndex = -1;

                var index = 0;
                foreach (var page in Navigation.NavigationStack)
                {
                    if(page is IHomePage)
                    {
                        homeIndex = index;
                        break;
                    }
                    index++;
                }

                // Each PopAsync is awaited before the count is read again, so every check sees the
                // updated stack.
                while(Navigation.NavigationStack.Count > homeIndex + 1)
                {
                await    Navigation.PopAsync(true);
                }

                TrackNavigationEvent();
            });
        }


        /// <summary>
        /// Dispatches on the process action type, and only the Page branch changes the stack
        /// directly. The GoHome and Logout branches start GoHome without awaiting it, and GoHome
        /// records its own navigation event when done. Unknown action types are logged as
        /// exceptions rather than thrown.
        /// </summary>
        public static async Task StartAProcess(AppProcess process)
        {
            await ThreadsControl.EnsureUIThreadAsync(async delegate
            {
                switch (process.ActionType)
                {
                    case ProcessActionType.GoHome:
                        NavController.GoHome();
                        TrackNavigationEvent();
                        break;
                    case ProcessActionType.Page:
                        var page = await GetProcessFirstPage(process);
                        if (page == null)
                        {
                            // A missing controller or page has already been logged by
                            // GetProcessFirstPage, so the action is simply dropped.
                            return;
                        }
                        App.UpdateStatusBar(false);

                        if (page is BasePage)
                        {
                            (page as BasePage).RefreshPageIfNeeded();
                        }

                        await Navigation.PushAsync(page);
                        // Keeps at most one process page above home by removing the page just
                        // below the new one. For example, [root, home, A] plus B makes four pages,
                        // A is removed, and [root, home, B] remains.
                        while (Navigation.NavigationStack.Count > 3)
                        {
                            var removePage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];
                            Navigation.RemovePage(removePage);
                        }

                        TrackNavigationEvent();
                        break;
                    case ProcessActionType.URL:
                        NavController.OpenURL(process.URL);
                        break;
                    case ProcessActionType.OpenApp:
                        var processData = process.Data;
                        // Only an OpenAppURL payload is acted on; any other data makes this action
                        // do nothing.
                        if (processData is OpenAppURL)
                        {
                            var appURLData = (OpenAppURL)processData;
                            // The key and store URL of the platform the app is running on.
                            bool appResult = Device.RuntimePlatform == Device.iOS
                                ? await OpenApp(appURLData.IOSAppKey, appURLData.IOSStoreURL)
                                : await OpenApp(appURLData.AndroidAppKey, appURLData.AndroidStoreURL);
                        }
                        break;
                    case ProcessActionType.Logout:
                        // Clears the user through AccountController, then returns home.
                        AccountController.ClearUser(false);
                        NavController.GoHome();
                        break;
                    case ProcessActionType.MessageCenter:
                        OpenMessageCenter();               
                        break;
                    default:
                        string actionTypeName = Enum.GetName(typeof(ProcessActionType), process.ActionType);
                        Analytics.LogException(new Exception("unhandled home menu item action type: " + actionTypeName));
                        break;
                }
            });
        }

        /// <summary>
        /// Resolves the controller named by process.Controller and asks it for the first page. A
        /// missing controller and a controller that returns null are both logged with the same
        /// not-found message and give null. Only on success is the process recorded as current.
        /// </summary>
        public static async Task<Page> GetProcessFirstPage(AppProcess process)
        {
            Page page = null;
            IAppProcessController controller = ProcessControllerFactory.GetProcessController(process.Controller);
            if (controller != null)
            {
                page = await controller.GetNextPage(process);
            }
            
            if (page == null)
            {
                var exc = new Exception("Controller for type " + process.Controller + " not found!");
                Analytics.LogException(exc);
                return null;
            }
            _CurrentProcess = process;
            return page;
        }

        /// <summary>
        /// Opens the URL in the external browser. Returns true once the launch has been started and
        /// logged, without awaiting Browser.OpenAsync, so a failure inside the launch itself is not
        /// reported here. A null or empty URL, or one the Uri constructor rejects, is logged and
        /// gives false.
        /// </summary>
        public static bool OpenURL(string url)
        {
            try
            {
                if(string.IsNullOrEmpty(url)) {
                    throw new Exception("URL for Browser.OpenAsync is empty");
                }

                var uri = new Uri(url);
                Browser.OpenAsync(uri, new BrowserLaunchOptions
                {
                    LaunchMode = BrowserLaunchMode.External
                });
                Analytics.TrackEvent("OpenURL", new Dictionary<string, object>
                {
                    { "Url", url }
                });
                return true;
            }
            catch (Exception e)
            {
                Analytics.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// Looks up the platform message center through DependencyService. A
        /// NullReferenceException, such as when no implementation is registered and the lookup
        /// returns null, is logged; other exceptions propagate.
        /// </summary>
        public static void OpenMessageCenter() {
            try
            {
                var messageCenter = DependencyService.Get<IMessageCenter>();
                messageCenter.OpenMessageCenter();
            }
            catch (NullReferenceException e)
            {
                Console.WriteLine("Could not find IMessageCenter dependency service.");
                Analytics.LogException(e);
            }
        }

        /// <summary>
        /// Passes the app and store URLs to the platform IUtils service and returns its result.
        /// Only a true result is tracked, and any exception is logged and gives false.
        /// </summary>
        public static async Task<bool> OpenApp(string appURL, string storeURL)
        {
            try
            {
                var utils = DependencyService.Get<IUtils>();
                var result = await utils.LaunchAppOrStore(appURL, storeURL);
                if (result)
                {
                    Analytics.TrackEvent("OpenApp", new Dictionary<string, object> {
                    {"AppURL", appURL },
                    {"StoreURL", storeURL }
                });
                }
                return result;
            }
            catch (Exception e)
            {
                Analytics.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// Replaces the top popCount pages with newPage. With animation on, the pages are
        /// collected, newPage is pushed, and the collected pages are removed, so the user sees a
        /// push. Otherwise newPage is inserted below the lowest page to go, and popCount animated
        /// pops reveal it. popCount has to be between 1 and the stack size, and callers cannot
        /// await this async void method.
        /// </summary>
        public static async void SwitchPage(Page newPage, bool isOpenAnimation = true, int popCount = 1)
        {
            await ThreadsControl.EnsureUIThreadAsync(async delegate
            {
                App.UpdateStatusBar(false);

                if (newPage is BasePage)
                {
                    (newPage as BasePage).RefreshPageIfNeeded();
                }

                // Custom Pop animations
                if (isOpenAnimation)
                {
                    IList<Page> removedPages = new List<Page>();
                    while (popCount > 0)
                    {
                        // Collects from the lowest page up. With [root, home, A, B] and popCount
                        // 2, A at index 2 and then B at index 3 are taken, and after the push and
                        // removals [root, home, C] remains.
                        var page = Navigation.NavigationStack[Navigation.NavigationStack.Count - popCount];
                        removedPages.Add(page);
                        popCount--;
                    }
                    await Navigation.PushAsync(newPage, true);
                    foreach (var page in removedPages)
                    {
                        Navigation.RemovePage(page);
                    }
                }
                else
                {
                    // Default pop animation
                    var popPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - popCount];
                    // With [root, home, A] and popCount 1, inserting C before A gives [root, home,
                    // C, A], and one pop leaves [root, home, C].
                    Navigation.InsertPageBefore(newPage, popPage);
                    for (int i=0; i<popCount; i++)
                    {
                        await Navigation.PopAsync(true);
                    }
                }

                TrackNavigationEvent();
            });
        }

        /// <summary>
        /// Prints the type names of the pages on the stack to the console and reports the top
        /// page's type name and full name to Analytics as the current screen. An empty stack is
        /// only noted on the console.
        /// </summary>
        public static void TrackNavigationEvent()
        {
            var last = Navigation.NavigationStack.Count - 1;
            if (last < 0)
            {
                Console.WriteLine("Cannot track Navigation event because NavigationStack count is 0");
                return;
            }
            var currentPage = Navigation.NavigationStack[last];
            Console.WriteLine("Navigation Stack");
            foreach (var page in Navigation.NavigationStack)
            {
                Console.WriteLine("\t" + page.GetType().Name);
            }

            var pageType = currentPage.GetType();
            Analytics.SetCurrentScreen(pageType.Name, pageType.FullName);
        }

        /// <summary>
        /// Pushes with animation and, unlike StartAProcess, does no trimming, so the stack can grow
        /// beyond three pages.
        /// </summary>
        public static async void PushPage(Page newPage)
        {
            await ThreadsControl.EnsureUIThreadAsync(async delegate
            {
                App.UpdateStatusBar(false);
                if (newPage is BasePage)
                {
                    (newPage as BasePage).RefreshPageIfNeeded();
                }
                await Navigation.PushAsync(newPage, true);
                TrackNavigationEvent();
            });
        }

        /// <summary>
        /// Pops the top page with animation, then reports the page now exposed.
        /// </summary>
        public static async void PopPage()
        {
            await ThreadsControl.EnsureUIThreadAsync(async delegate
            {
                App.UpdateStatusBar(false);
                await Navigation.PopAsync(true);
                TrackNavigationEvent();
            });
        }

        /**
         * This method determines if that activity indicator needs to be displayed when a specific process type will be opened. 
         * Should not strictly rely on the ProcessActionType because a lot of processes are not added to this list. Example of such 
         * a case, the Drug Catalog which is a part of medication group. Instead rely on the names of the properties of the 
         * ProcessActionType variables. 
         * 
         * @param ProcessActionType the specific type that will be opened via the NavController.
         * @return bool True if the process takes a significant amount of time to load. False otherwise. 
         */
        public static bool IsShowActivityIndicatorProcess(ProcessActionType actionType)
        {
            // Will be false if we are dealing with processes with URLs (URL), Native Apps (OpenApp), and Messages Centers (MessageCenter). 
            if (actionType == ProcessActionType.URL || actionType == ProcessActionType.OpenApp || actionType == ProcessActionType.MessageCenter)
            {
                return false;
            }

            return true;
        }
    }
}
