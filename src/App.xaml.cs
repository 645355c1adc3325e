/*
 * Starts the Forms application. The constructor records the creating thread, loads the XAML, sets
 * up the screen and experimental view flags, then builds a navigation page around a root page and
 * hands the navigation to the controller. On start it subscribes to a messaging topic. Whenever
 * the shown page changes, the bar text color switches between a home color and a default color
 * based on stack depth.
 */
using System;

using Xamarin.Forms;
using TorvaNia.Base.Services;
using TorvaNia.Base.Views;
using TorvaNia.Base.Controllers;
using TorvaNia.Droid;
using Firebase.Messaging;

namespace TorvaNia
{
    public partial class App : Application
    {
        private RootPage RootPage;

        public App()
        {
            Console.WriteLine("##App Ctor##");
            // Records the id of the thread running the constructor before any component or page is
            // created.
            ThreadsControl.Initialize(System.Environment.CurrentManagedThreadId);
            InitializeComponent();
            Screen.Initialize();
            Console.WriteLine("##App End Ctor##");

            Device.SetFlags(new[] {
                "CarouselView_Experimental", "IndicatorView_Experimental", "SwipeView_Experimental"
            });

            Init();
        }

        protected override void OnStart()
        {
            SubscribeToFCM();
        }

        protected void SubscribeToFCM()
        {
            // The subscription completes asynchronously, and the attached listeners do nothing
            // with success, failure or completion.
            var subscribeTask = FirebaseMessaging.Instance.SubscribeToTopic("maint");
            subscribeTask.AddOnSuccessListener(new FCMOnSuccessListener<Java.Lang.Void>(data => { }));
            subscribeTask.AddOnFailureListener(new FCMOnFailureListener(ex => { }));
            subscribeTask.AddOnCompleteListener(new FCMOnCompleteListener<Java.Lang.Void>(t => { }));
        }

        public void Init()
        {            
            Console.WriteLine("##App Init##");
            RootPage = new RootPage();
            NavigationPage navigationpage = new NavigationPage(RootPage)
            {
                BarTextColor = (Color)(Current.Resources["StatusBarHomeTextColor"])
            };
            // Any change of the shown page, by push or pop, re-applies the bar color.
            navigationpage.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(NavigationPage.CurrentPage))
                    UpdateStatusBar();
            };

            MainPage = navigationpage;
            Base.FontSize.FontSize.Set(0d);

            Console.WriteLine("##App Nav Init##");
            // UpdateStatusBar reads its stack count from the navigation passed here.
            NavController.Initialize(RootPage.Navigation);
        }

        public static void UpdateStatusBar(bool goingHome = false)
        {
            var count = NavController.Navigation.NavigationStack.Count;
            var mainPage = Current.MainPage as NavigationPage;
            // A stack of exactly 2 gets the home color, while 1 or 3 gets the default. Passing
            // goingHome forces the home color whatever the count.
            if (count == 2 || goingHome)
            { // Home page is navigation stack 2
                mainPage.BarTextColor = (Color)(Current.Resources["StatusBarHomeTextColor"]);
            }
            else
                mainPage.BarTextColor = (Color)(Current.Resources["StatusBarTextColor"]);
        }
    }
}
