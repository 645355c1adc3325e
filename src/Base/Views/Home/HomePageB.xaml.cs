/*
 * Builds and runs the home screen: a timed banner carousel, a vertical list of menu rows, a side
 * menu that slides over the content, and the spinner, dialog and alert popups other code awaits.
 * The constructor starts the banner fetch without waiting for it; the carousel's bindable
 * properties and timer are set only once that fetch returns at least one page. The menu grid and
 * side menu are built on the first OnAppearing only. Menu taps go through ItemClicked to
 * NavController, optionally wrapped by ShowActivityIndicator, which turns exceptions into alerts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.UIControls;
using TorvaNia.Base.i18n;
using TorvaNia.Base.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePageB : ContentPage, IHomePage
    {
        /// <summary>
        /// Defaults to an empty array; GetBannerImagesView replaces it with the fetched pages and
        /// makes this page the carousel's binding context.
        /// </summary>
        public static readonly BindableProperty BannerImagesProperty =
            BindableProperty.Create("BannerImages", typeof(HomeBannerItem[]), typeof(HomePageB),
                                    new HomeBannerItem[0], BindingMode.OneWay);

        /// <summary>
        /// Defaults to 30 until GetBannerImagesView computes a height from the screen width.
        /// </summary>
        public static readonly BindableProperty ImageHeightProperty =
            BindableProperty.Create("ImageHeight", typeof(double), typeof(HomePageB), 30d, BindingMode.OneWay);

        public static readonly BindableProperty ImageTapCommandProperty =
            BindableProperty.Create("ImageTapCommand", typeof(ICommand), typeof(HomePageB), null, BindingMode.OneWay);

        /// <summary>
        /// Assigned by SetUpSideMenu on first appearance; CleanUp and the title-bar tap handler use
        /// it after that.
        /// </summary>
        IMenu SideIMenu;
        /// <summary>
        /// Guards OnAppearing so the menu grid and side-menu handlers are built once; without it
        /// each reappearance would add another grid to MainContent and attach the handlers again.
        /// </summary>
        bool Initialized = false;
        /// <summary>
        /// Created only when banners exist; stays null when there are none.
        /// </summary>
        CancelableTimer<Task<bool>> IterateBannerTimer = null;
        /// <summary>
        /// Page count used as the modulus when advancing the carousel; set together with the timer,
        /// so it is nonzero whenever the timer runs.
        /// </summary>
        int bannerItemNum = 0;

        public HomeBannerItem[] BannerImages
        {
            get { return (HomeBannerItem[])GetValue(BannerImagesProperty); }
            set { SetValue(BannerImagesProperty, value); }
        }

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        public ICommand ImageTapCommand
        {
            get { return (ICommand)GetValue(ImageTapCommandProperty); }
            set { SetValue(ImageTapCommandProperty, value); }
        }

        /// <summary>
        /// Passed to CancelableTimer as its interval.
        /// </summary>
        private int bannerCarouselRate = 10;  // the rate banner change.
        public HomePageB()
        {
            Console.WriteLine("##Home Page B Ctor##");
            // Required for XAML based page instaniation
            InitializeComponent();

            // Carousel image
            GetBannerImagesView();

            // Required for Android
            NavigationPage.SetHasNavigationBar(this, false);

            // Set up titlebar
            AbsoluteLayout.SetLayoutFlags(titleBarB, AbsoluteLayoutFlags.None);
            // Layout flags are None, so these bounds are absolute: the title bar spans the full
            // width at the top, and the content fills the height left below it.
            AbsoluteLayout.SetLayoutBounds(titleBarB, new Rectangle(0, 0,  Screen.Width, Screen.TopAreaHeight));

            AbsoluteLayout.SetLayoutFlags(MainContentWrapper, AbsoluteLayoutFlags.None);
            AbsoluteLayout.SetLayoutBounds(MainContentWrapper, new Rectangle(0, Screen.TopAreaHeight, Screen.Width, Screen.Height - Screen.TopAreaHeight));

            Console.WriteLine("##End Home Page B Ctor##");
        }

        /// <summary>
        /// Only a non-empty page list changes anything; with a null or empty list the properties
        /// keep their defaults and no timer is started. The tap command and binding context are set
        /// before the timer starts, so the carousel is bound when the first tick moves it.
        /// </summary>
        public async Task GetBannerImagesView()
        {
            BannerCarouselViewModel model = new BannerCarouselViewModel(false);
            await model.GetHomeBannerItemList();
            if(model.Pages!=null && model.Pages.Count>0)
            {
                BannerImages = model.Pages.ToArray();
                // Height keeps the banner's aspect ratio at full width; for a 360-wide screen and
                // a ratio of 0.5 it would be 180.
                ImageHeight = Screen.Width * HomeController.BannerRatio;
                ImageTapCommand = ImageClicked;
                BannerImageView.BindingContext = this;
                bannerItemNum = model.Pages.Count;
                IterateBannerTimer = new CancelableTimer<Task<bool>>(bannerCarouselRate, () => iterateBannerTask());
                IterateBannerTimer.StartTimer();
            }
        }

        /// <summary>
        /// Advances one page and wraps: with 3 pages, position 2 becomes (2 + 1) % 3 = 0. The timer
        /// is restarted from inside its own callback so another tick is scheduled.
        /// </summary>
        private async Task<bool> iterateBannerTask()
        {
            BannerImageView.Position = (BannerImageView.Position + 1) % bannerItemNum;
            IterateBannerTimer.StartTimer();
            return await Task.FromResult<bool>(true);
        }

        /// <summary>
        /// Each read builds a new Command; GetBannerImagesView reads it once and stores it in
        /// ImageTapCommand.
        /// </summary>
        public Command ImageClicked
        {
            get
            {
                // The argument is the tapped banner's link text; a valid absolute URI opens in an
                // external browser, and OpenAsync is not awaited, so the command returns at once.
                return new Command<string>((arg) =>
                {
                    Analytics.LogInfo("Banner_image_clicked", "Banner image clicked");
                    // Empty links, and links that are not absolute URIs, are ignored.
                    if (Uri.TryCreate(arg, UriKind.Absolute, out var uri)) { Browser.OpenAsync(uri, BrowserLaunchMode.External); }
                });
            }
        }
        /// <summary>
        /// SetupActivityIndicator runs before LoadPage so the popup handlers are attached before
        /// any menu item can be tapped.
        /// </summary>
        protected override void OnAppearing()
        {            
            base.OnAppearing();

            if (Initialized) return;
            Initialized = true;

            SetupActivityIndicator();

            // Main
            LoadPage();

            // Right menu
            SetUpSideMenu();

        }

        /// <summary>
        /// The grid is built synchronously, so the spinner is hidden again within the same call.
        /// </summary>
        public void LoadPage()
        {
            ActivitySpinner.IsVisible = true;

            Grid menuGrid = GenerateMenuGrid();
            MainContent.Children.Add(menuGrid);
            ActivitySpinner.IsVisible = false;
        }

        /// <summary>
        /// One star-width column, with one row per item added implicitly by Children.Add(view,
        /// column, row). The grid's separator-color background shows through the 1-unit row gaps,
        /// drawing a line between items.
        /// </summary>
        public Grid GenerateMenuGrid()
        {
            List<AppProcess> menuItems = HomeController.GetHomeMenuItems();


            Grid gridLayout = new Grid()
            {
                BackgroundColor = (Color)Application.Current.Resources["HomeBSeparatorColor"],
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 1,
            };

            gridLayout.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            int rowNum = 0;
            // Only the first row gets the top margin that GetMenuItemView applies, so a separator
            // line also appears above it.
            bool isFirstItem = true;

            foreach (AppProcess item in menuItems)
            {
                gridLayout.Children.Add(GetMenuItemView(item, isFirstItem), 0, rowNum);
                isFirstItem = false;
                rowNum++;
            }

            return gridLayout;
        }

        /// <summary>
        /// Each row is a 70-wide icon column plus a star-width label column, 75 high. The label
        /// uses CustomLabel when it is non-empty; otherwise it looks up "HomeMenu_" plus the title,
        /// so a title of Refill reads the resource key HomeMenu_Refill.
        /// </summary>
        public View GetMenuItemView(AppProcess item, bool firstItem = false)
        {
            Grid gridLayout = new Grid()
            {
                BackgroundColor = (Color)Application.Current.Resources["HomeBItemBackgroundColor"],
            };
            if (firstItem)
            {
                gridLayout.Margin = new Thickness(0, 1, 0, 0);
            }
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(70, GridUnitType.Absolute) });
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            gridLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(75, GridUnitType.Absolute) });

            string text = !string.IsNullOrEmpty(item.CustomLabel) ? item.CustomLabel :
                AppResources.Get("HomeMenu_" + item.Title);

            // The icon is a Label whose text is a font glyph, styled by the shared icon style.
            var img = new Label
            {
                Text = item.FontImageSource,
                Style = (Style)Application.Current.Resources["HomeBItemFontIconStyle"],
                Margin = new Thickness(0, 5, 0, 0)
            };
            gridLayout.Children.Add(img, 0, 0);

            // The green style is chosen by comparing the final displayed text, so it depends on
            // the resolved label, not on the item's title.
            var label = new Label
            {
                Text = text,
                VerticalOptions = LayoutOptions.Center,
                Style = text == "Quick Refill" ? (Style)Application.Current.Resources["HomeBItemLabelStyleGreen"] : (Style)Application.Current.Resources["HomeBItemLabelStyle"]
            };
            gridLayout.Children.Add(label, 1, 0);

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                await ItemClicked(item);
            };

            // The whole row is one accessible element whose name and help text are the displayed
            // label.
            gridLayout.SetValue(AutomationProperties.NameProperty, text);
            gridLayout.SetValue(AutomationProperties.HelpTextProperty, text);
            gridLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            gridLayout.GestureRecognizers.Add(tapGestureRecognizer);

            return gridLayout;
        }

        /// <summary>
        /// Returning true consumes the hardware back button, so back does nothing on this page.
        /// </summary>
        protected sealed override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// async void, so callers cannot await it. It hides the spinner, then hides the side menu,
        /// animating only when NavController reports being at home, and then refreshes the menu's
        /// login state.
        /// </summary>
        public async void CleanUp()
        {
            ActivitySpinner.IsVisible = false;

            await SideIMenu.HideMenu(NavController.IsAtHome);
            SideIMenu.UpdateLoggedInStatus();
        }

        /// <summary>
        /// Only action types that NavController flags get the spinner wrapper, which also turns any
        /// exception into an alert; other processes are awaited directly and their exceptions reach
        /// the row's tap handler.
        /// </summary>
        public async Task ItemClicked(AppProcess item)
        {
            Console.WriteLine("HomePage item clicked: " + item.Title);
            Analytics.LogInfo("HomePage_Clicked", $"Home Page menu {item.Title} clicked");

            // From TorvaNia.Base.Controllers.NavController
            if (NavController.IsShowActivityIndicatorProcess(item.ActionType))
            {
                await ShowActivityIndicator(() => NavController.StartAProcess(item));
            }
            else
            {
                await NavController.StartAProcess(item);
            }
        }

        public void SetUpSideMenu()
        {
            // Handlers are attached once per page instance because OnAppearing calls this only on
            // the first appearance.
            SideIMenu = HomeController.GetSideMenu();

            // Animations
            SideIMenu.FinishedHide += (sender, e) => {
                SideMenu.IsVisible = false;
            };

            // BeginShow has two handlers: this one makes the container visible and TransitionMenu
            // moves the content.
            SideIMenu.BeginShow += (sender, e) => {
                SideMenu.IsVisible = true;
            };
            SideIMenu.BeginShow += TransitionMenu;
            SideIMenu.BeginHide += TransitionMenu;

            SideMenu.Content = SideIMenu as ContentView;

            var tapGestureRecognizer = new TapGestureRecognizer();
            // Taps are ignored while the menu reports itself busy, so a double tap cannot start a
            // second animation mid-transition. Visibility of the container decides whether the tap
            // hides or shows.
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                if (SideIMenu.GetIsBusy()) { return; }
                if (SideMenu.IsVisible)
                {
                    await SideIMenu.HideMenu(true);
                }
                else
                {
                    await SideIMenu.ShowMenu();
                }
            };

            titleBarB.TitleBarRightArea.GestureRecognizers.Add(tapGestureRecognizer);

            // The same recognizer is added to the right area and its parent, so a tap on either
            // toggles the menu; the parent must be a View for the cast to succeed.
            View tappableControl = (View)titleBarB.TitleBarRightArea.Parent;
            tappableControl.GestureRecognizers.Add(tapGestureRecognizer);
            tappableControl.SetValue(AutomationProperties.NameProperty, "menu list button");
            tappableControl.SetValue(AutomationProperties.HelpTextProperty, "menu list button");
            tappableControl.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
        }

        /// <summary>
        /// With animation, content first jumps to the start offset and then slides to the end
        /// offset; without it, the content is placed at the end offset directly.
        /// </summary>
        private async void TransitionMenu(object sender, AnimateMenuEventArgs args)
        {
            if (args.Animate)
            {
                MainContent.TranslationX = args.FromX;
                MainContent.TranslationY = args.FromY;
                await MainContent.TranslateTo(args.ToX, args.ToY, args.Duration, Easing.SinInOut);
            }
            else
            {
                MainContent.TranslationX = args.ToX;
                MainContent.TranslationY = args.ToY;
            }
        }

        #region ActivityIndicator

        /// <summary>
        /// A popup appearing hides the spinner so it does not sit over the alert or dialog.
        /// </summary>
        private void SetupActivityIndicator()
        {
            AlertPopup.AlertShowed += (source, args) => { hideActivityIndicator(); };
            DialogPopup.DialogShowed += (source, args) => { hideActivityIndicator(); };
        }

        private void showActivityIndicator()
        {
            ThreadsControl.EnsureUIThread(() => { ActivitySpinner.IsVisible = true; });
        }

        private void hideActivityIndicator()
        {
            ThreadsControl.EnsureUIThread(() => { ActivitySpinner.IsVisible = false; });
        }

        /// <summary>
        /// On the main thread the returned Task completes after the action and any alert. Off it
        /// the work is only posted, so the Task completes at once without waiting for the action.
        /// </summary>
        public async Task ShowActivityIndicator(Func<Task> a, string alertTitle = null)
        {
            if (ThreadsControl.IsOnMainThread)
            {
                await showActivityIndicator(a, alertTitle);
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () => { await showActivityIndicator(a, alertTitle); });
            }
        }

        /// <summary>
        /// The spinner is hidden here only on failure. A caller-supplied title overrides the one
        /// from the exception; when alertTitle is null, a UserException's own Title is used, and
        /// other exceptions are first translated into a title and message.
        /// </summary>
        private async Task showActivityIndicator(Func<Task> a, string alertTitle = null)
        {
            try
            {
                showActivityIndicator();
                await a();
            }
            catch (UserException e)
            {
                Analytics.LogException(e);
                hideActivityIndicator();
                alertTitle = alertTitle ?? e.Title;
                await ShowAlert(alertTitle, e.Message);
            }
            catch (Exception e)
            {
                Analytics.LogException(e);
                hideActivityIndicator();
                UserException.TranslateException(e, out string title, out string message);
                alertTitle = alertTitle ?? title;
                await ShowAlert(alertTitle, message);
            }
        }

        #endregion ActivityIndicator

        #region DialogViews

        /// <summary>
        /// Reset clears the popup's previous contents before Set fills it; the result is the
        /// popup's yes/no answer.
        /// </summary>
        public async Task<bool> ShowDialog(string title, string message, string yesBtnTitle = null, string noBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                DialogPopup.Reset();
                var messageView = new Label();
                messageView.Text = message;
                messageView.Style = (Style)Application.Current.Resources["DialogMessageStyle"];
                messageView.HorizontalTextAlignment = TextAlignment.Center;
                DialogPopup.Set(title, messageView, yesBtnTitle, noBtnTitle);
            }
            );

            return await DialogPopup.GetAnswer();
        }

        /// <summary>
        /// Same as the text overload, but the caller supplies the message view as it is.
        /// </summary>
        public async Task<bool> ShowDialog(string title, View messageView, string yesBtnTitle = null, string noBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                DialogPopup.Reset();
                DialogPopup.Set(title, messageView, yesBtnTitle, noBtnTitle);
            }
            );

            return await DialogPopup.GetAnswer();
        }

        /// <summary>
        /// Same as the text dialog, with an icon passed through SetWithIcon.
        /// </summary>
        public async Task<bool> ShowDialogWithIcon(string title, string message, string imageSource, string yesBtnTitle = null, string noBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                DialogPopup.Reset();
                var messageView = new Label();
                messageView.Text = message;
                messageView.Style = (Style)Application.Current.Resources["DialogMessageStyle"];
                messageView.HorizontalTextAlignment = TextAlignment.Center;
                DialogPopup.SetWithIcon(title, messageView, imageSource, yesBtnTitle, noBtnTitle);
            }
            );

            return await DialogPopup.GetAnswer();
        }

        /// <summary>
        /// Returns the rate popup's integer answer rather than a yes/no result.
        /// </summary>
        public async Task<int> ShowAppRateDialog()
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                RateAppPopup.Set();
            }
            );

            return await RateAppPopup.GetAnswer();
        }

        #endregion DialogViews

        #region Alerts

        /// <summary>
        /// Resets and fills the single shared alert popup, then waits on its WaitAnswer before
        /// returning.
        /// </summary>
        public async Task ShowAlert(string title, string message, string okBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                AlertPopup.Reset();
                var messageView = new Label();
                messageView.Text = message;
                messageView.Style = (Style)Application.Current.Resources["DialogMessageStyle"];
                messageView.HorizontalTextAlignment = TextAlignment.Center;
                AlertPopup.Set(title, messageView, okBtnTitle);
            });
            await AlertPopup.WaitAnswer();
        }

        /// <summary>
        /// Same as ShowAlert with text, with an icon passed through SetWithIcon.
        /// </summary>
        public async Task ShowAlertWithIcon(string title, string message, string imageSource, string okBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                AlertPopup.Reset();
                var messageView = new Label();
                messageView.Text = message;
                messageView.Style = (Style)Application.Current.Resources["DialogMessageStyle"];
                messageView.HorizontalTextAlignment = TextAlignment.Center;
                AlertPopup.SetWithIcon(title, messageView, imageSource, okBtnTitle);
            });
            await AlertPopup.WaitAnswer();
        }

        /// <summary>
        /// Uses the caller's view as the alert body without restyling it.
        /// </summary>
        public async Task ShowAlert(string title, View messageView, string okBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                AlertPopup.Reset();
                AlertPopup.Set(title, messageView, okBtnTitle);
            });
            await AlertPopup.WaitAnswer();
        }

        #endregion Alerts
    }
}
