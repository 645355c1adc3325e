// Stands in for what Xamarin.Forms.Platform.Android does around the shared Forms code: Forms.Init
// (platform services, system resources, properties store, device info, idiom Phone, dialogs) and
// the page lifecycle its renderers drive (application start, pages enabled for the platform,
// Appearing/Disappearing as pages are pushed, popped and shown modally, renderers created for
// the elements of the page shown).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DeviceStandIn
{
    public static class Headless
    {
        static readonly Lazy<MainLoop> loop = new Lazy<MainLoop>(() => new MainLoop());
        static readonly FieldInfo hasAppearedField = typeof(Page).GetField("_hasAppeared", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly HashSet<BindableObject> hooked = new HashSet<BindableObject>();
        static readonly Stack<List<Page>> transitions = new Stack<List<Page>>();
        static List<Page> shownChain = new List<Page>();
        static Application application;
        static bool loopHooked;

        /// <summary>The phone's main (UI) thread.</summary>
        public static MainLoop Loop => loop.Value;

        public static HeadlessPlatformServices Services { get; private set; }

        /// <summary>The application the Forms activity shows, or null before LoadApplication.</summary>
        public static Application App => application;

        /// <summary>
        /// Installs the headless Forms platform (Forms.Init calls it). Safe to call again: it then
        /// puts back what a reset cleared.
        /// </summary>
        public static void Init()
        {
            HttpTracker.Loop = Loop;
            HttpTracker.Install();
            if (Services == null)
                Services = new HeadlessPlatformServices(Loop);
            Device.PlatformServices = Services;
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
            DependencyService.Register<IDeserializer, MemoryDeserializer>();
            Dialogs.Attach();
            PackagesStandIn.DeviceActions.FingerprintPrompt = Dialogs.AskFingerprint;
            if (!loopHooked)
            {
                loopHooked = true;
                Loop.Drained += Sync;
                Loop.WaitingForUser = () => Dialogs.AnyOpen;
            }
        }

        /// <summary>
        /// Shows the application, as FormsAppCompatActivity.LoadApplication does: its main page is
        /// shown, OnStart runs once the activity has started, then the page appears.
        /// </summary>
        public static void Start(Application app)
        {
            application = app ?? throw new ArgumentNullException(nameof(app));
            Hook(app);
            EnablePages();
            Loop.Post(() =>
            {
                if (application == app)
                    app.SendStart();
            });
            Loop.Post(Sync);
        }

        /// <summary>Forgets the application (the process was killed).</summary>
        internal static void Forget()
        {
            foreach (var o in hooked)
                Unhook(o);
            hooked.Clear();
            transitions.Clear();
            shownChain = new List<Page>();
            application = null;
        }

        /// <summary>The page at the front: the top modal page, or the main page.</summary>
        public static Page RootPage
        {
            get
            {
                var app = application;
                if (app == null)
                    return null;
                var modal = app.MainPage?.Navigation.ModalStack.LastOrDefault();
                return modal ?? app.MainPage;
            }
        }

        /// <summary>The pages shown, outermost first: the front page and its current pages inside.</summary>
        public static List<Page> ShownChain()
        {
            var chain = new List<Page>();
            for (var page = RootPage; page != null && !chain.Contains(page); page = CurrentChild(page))
                chain.Add(page);
            return chain;
        }

        /// <summary>The innermost page shown (the one whose content is on screen).</summary>
        public static Page TopPage => ShownChain().LastOrDefault();

        static Page CurrentChild(Page page)
        {
            if (page is IPageContainer<Page> container)
                return container.CurrentPage;
            if (page is FlyoutPage flyout)
                return flyout.IsPresented ? flyout.Flyout : flyout.Detail;
            return null;
        }

        /// <summary>The back key, when the Forms activity is in front: the front page takes it, else the activity closes.</summary>
        public static bool SendBackButtonPressed() => RootPage?.SendBackButtonPressed() ?? false;

        internal static bool HasAppeared(Page page) => (bool)hasAppearedField.GetValue(page);

        static void Hook(BindableObject o)
        {
            if (!hooked.Add(o))
                return;
            o.PropertyChanging += OnPropertyChanging;
            o.PropertyChanged += OnPropertyChanged;
            if (o is Application app)
            {
                app.ModalPushing += OnModalChanging;
                app.ModalPushed += OnModalChanged;
                app.ModalPopping += OnModalChanging;
                app.ModalPopped += OnModalChanged;
                app.DescendantAdded += OnDescendantAdded;
            }
        }

        static void Unhook(BindableObject o)
        {
            o.PropertyChanging -= OnPropertyChanging;
            o.PropertyChanged -= OnPropertyChanged;
            if (o is Application app)
            {
                app.ModalPushing -= OnModalChanging;
                app.ModalPushed -= OnModalChanged;
                app.ModalPopping -= OnModalChanging;
                app.ModalPopped -= OnModalChanged;
                app.DescendantAdded -= OnDescendantAdded;
            }
        }

        static bool ChangesShownPage(object sender, string property) =>
            (sender is Application && property == nameof(Application.MainPage))
            || (sender is Page && (property == "CurrentPage" || property == nameof(FlyoutPage.Detail) || property == nameof(FlyoutPage.IsPresented)));

        static void OnPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            if (ChangesShownPage(sender, e.PropertyName))
                transitions.Push(ShownChain());
        }

        static void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (ChangesShownPage(sender, e.PropertyName) && transitions.Count > 0)
                Transition(transitions.Pop());
        }

        static void OnModalChanging(object sender, EventArgs e) => transitions.Push(ShownChain());

        static void OnModalChanged(object sender, EventArgs e)
        {
            if (transitions.Count > 0)
                Transition(transitions.Pop());
        }

        static void OnDescendantAdded(object sender, ElementEventArgs e)
        {
            if (e.Element is Page page)
                Enable(page);
        }

        /// <summary>Pages that left the screen disappear (innermost first), then the new ones appear.</summary>
        static void Transition(List<Page> before)
        {
            EnablePages();
            var after = ShownChain();
            foreach (var page in Enumerable.Reverse(before))
                if (!after.Contains(page))
                    page.SendDisappearing();
            foreach (var page in after)
                if (!before.Contains(page) || !HasAppeared(page))
                    page.SendAppearing();
            shownChain = after;
        }

        /// <summary>
        /// Run when the main loop has run empty: pages shown have appeared and the ones gone have
        /// disappeared, and the elements of the page shown have their renderers.
        /// </summary>
        internal static void Sync()
        {
            // Between work items no property change is under way: a transition left open was
            // broken off by an exception.
            transitions.Clear();
            if (application == null)
                return;
            if (Application.Current != application)
                return;
            EnablePages();
            var chain = ShownChain();
            foreach (var page in Enumerable.Reverse(shownChain))
                if (!chain.Contains(page) && HasAppeared(page))
                    page.SendDisappearing();
            foreach (var page in chain)
                if (!HasAppeared(page))
                    page.SendAppearing();
            shownChain = chain;
            var top = chain.LastOrDefault();
            if (top != null)
                AttachRenderers(top);
        }

        static void EnablePages()
        {
            var app = application;
            if (app == null)
                return;
            Hook(app);
            if (app.MainPage != null)
            {
                Enable(app.MainPage);
                foreach (var modal in app.MainPage.Navigation.ModalStack)
                    Enable(modal);
            }
        }

        /// <summary>Marks the page and the pages it holds as shown by the platform (dialogs then go out).</summary>
        static void Enable(Page page)
        {
            if (page == null)
                return;
            Hook(page);
            if (!page.IsPlatformEnabled)
                page.IsPlatformEnabled = true;
            if (page is NavigationPage navigation)
                foreach (var inner in navigation.Navigation.NavigationStack)
                    Enable(inner);
            else if (page is MultiPage<Page> multi)
                foreach (var inner in multi.Children)
                    Enable(inner);
            else if (page is FlyoutPage flyout)
            {
                Enable(flyout.Flyout);
                Enable(flyout.Detail);
            }
        }

        /// <summary>Gives each element of the page the renderer exported for its type, as the platform would when showing it.</summary>
        internal static void AttachRenderers(Element root)
        {
            if (root is VisualElement visual)
                RendererHost.RendererFor(visual);
            foreach (var child in ((IElementController)root).LogicalChildren.ToArray())
                AttachRenderers(child);
        }
    }
}
