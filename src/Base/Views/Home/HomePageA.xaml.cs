/*
 * Shows a home screen with a rotating banner carousel above a two-column grid of menu tiles, a
 * side menu toggled from the title bar, and the alert, dialog and spinner overlays other code
 * calls through the page. The constructor places the title bar and content area with absolute
 * bounds from Screen and starts loading banners without awaiting them. The first OnAppearing
 * builds the tile grid and side menu, and later appearances skip that work. Tile taps go through
 * ItemClicked to NavController, sometimes wrapped by ShowActivityIndicator, which turns thrown
 * exceptions into alerts. Each dialog method resets and fills its popup on the UI thread, then
 * awaits the user's answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.UIControls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaNia.Base.Services;
using TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.ViewModels;

namespace TorvaNia.Base.Views.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePageA : ContentPage, IHomePage
    {
        /// <summary>
        /// Before any banners load, these defaults apply: an empty array, a height of 30.0 and no
        /// command. BannerImageView only sees these three properties once GetBannerImagesView sets
        /// its BindingContext to this page.
        /// </summary>
        public static readonly BindableProperty BannerImagesProperty = BindableProperty.Create(nameof(BannerImages), typeof(HomeBannerItem[]), typeof(HomePageA), new HomeBannerItem[0], BindingMode.OneWay);
        public static readonly BindableProperty ImageHeightProperty = BindableProperty.Create(nameof(ImageHeight), typeof(double), typeof(HomePageA), 30.0, BindingMode.OneWay);
        public static readonly BindableProperty ImageTapCommandProperty = BindableProperty.Create(nameof(ImageTapCommand), typeof(System.Windows.Input.ICommand), typeof(HomePageA), null, BindingMode.OneWay);

        public HomeBannerItem[] BannerImages
        {
            get => (HomeBannerItem[])GetValue(BannerImagesProperty);
            set => SetValue(BannerImagesProperty, value);
        }

        public double ImageHeight
        {
            get => (double)GetValue(ImageHeightProperty);
            set => SetValue(ImageHeightProperty, value);
        }

        public System.Windows.Input.ICommand ImageTapCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(ImageTapCommandProperty);
            set => SetValue(ImageTapCommandProperty, value);
        }

        /// <summary>
        /// Null until SetUpSideMenu runs on first appearance, so CleanUp and the title-bar tap
        /// handler need that to have happened.
        /// </summary>
        private IMenu SideIMenu;

        /// <summary>
        /// Makes sure the tile grid, side menu and popup handlers are built only once, so handlers
        /// are not added twice and tiles are not duplicated.
        /// </summary>
        private bool Initialized;

        /// <summary>
        /// Each tick's callback calls StartTimer again, so the carousel keeps advancing one page
        /// per interval.
        /// </summary>
        private CancelableTimer<Task<bool>> IterateBannerTimer;
        /// <summary>
        /// Used as the modulus when advancing the carousel. It is only set, and the timer only
        /// created, when at least one banner exists, so it is never zero while the timer runs.
        /// </summary>
        private int bannerItemNum;
        /// <summary>
        /// Passed to CancelableTimer as its interval, in whatever unit that class uses.
        /// </summary>
        private int bannerCarouselRate = 10;

        public HomePageA()
        {
            System.Console.WriteLine("##Home Page A Ctor##");

            InitializeComponent();

            // Not awaited, so the constructor finishes and the page shows before the banner list
            // arrives.
            GetBannerImagesView();

            NavigationPage.SetHasNavigationBar(this, false);

            AbsoluteLayout.SetLayoutFlags(titleBarA, AbsoluteLayoutFlags.None);
            // Flags of None make the bounds absolute units rather than proportions. The title bar
            // spans the full width and the top TopAreaHeight.
            AbsoluteLayout.SetLayoutBounds(titleBarA, new Rectangle(0, 0, Screen.Width, Screen.TopAreaHeight));

            AbsoluteLayout.SetLayoutFlags(MainContentWrapper, AbsoluteLayoutFlags.None);
            // Content starts where the title bar ends and fills the rest. For example, Height 800
            // and TopAreaHeight 90 give y = 90 and height 710.
            AbsoluteLayout.SetLayoutBounds(MainContentWrapper, new Rectangle(0, Screen.TopAreaHeight, Screen.Width, Screen.Height - Screen.TopAreaHeight));

            System.Console.WriteLine("##End Home Page A Ctor##");
        }

        public async Task GetBannerImagesView()
        {
            BannerCarouselViewModel model = new BannerCarouselViewModel(false);
            await model.GetHomeBannerItemList();
            // With no banners, the properties keep their defaults, BannerImageView gets no
            // BindingContext, and no timer is started.
            if (model.Pages != null && model.Pages.Count > 0)
            {
                BannerImages = model.Pages.ToArray();
                // Keeps the banner's aspect ratio fixed to the screen width. For example, width
                // 400 with a ratio of 0.5 gives 200.
                ImageHeight = Screen.Width * HomeController.BannerRatio;
                ImageTapCommand = ImageClicked;
                BannerImageView.BindingContext = this;

                bannerItemNum = model.Pages.Count;
                IterateBannerTimer = new CancelableTimer<Task<bool>>(bannerCarouselRate, iterateBannerTask);
                IterateBannerTimer.StartTimer();
            }
        }

        private async Task<bool> iterateBannerTask()
        {
            // Wraps back to the first banner. With 3 banners, position 2 becomes (2 + 1) % 3 = 0.
            BannerImageView.Position = (BannerImageView.Position + 1) % bannerItemNum;
            // Restarting here schedules the next advance.
            IterateBannerTimer.StartTimer();

            return await Task.FromResult(true);
        }

        /// <summary>
        /// Each read builds a new Command. ImageTapCommand holds the one read when banners loaded.
        /// The tap argument is taken as a string.
        /// </summary>
        public Command ImageClicked
        {
            get
            {
                return new Command<string>((string arg) =>
                {
                    // Logged for every tap, including taps on banners that open nothing.
                    Analytics.LogInfo("Banner_image_clicked", "Banner image clicked");
                    // Banners without a link, or with one that is not an absolute URI, do nothing
                    // when tapped.
                    if (System.Uri.TryCreate(arg, System.UriKind.Absolute, out var uri))
                    {
                        // Opens outside the app, and the returned task is discarded rather than
                        // awaited.
                        _ = Browser.OpenAsync(uri, new BrowserLaunchOptions { LaunchMode = BrowserLaunchMode.External });
                    }
                });
            }
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Initialized)
                return;

            Initialized = true;

            // Order: the popup handlers that hide the spinner are attached first, then the tiles
            // are built, then the side menu is wired.
            SetupActivityIndicator();
            LoadPage();
            SetUpSideMenu();
        }

        public void LoadPage()
        {
            ActivitySpinner.IsVisible = true;

            // The grid is built synchronously between showing and hiding the spinner.
            Grid menuGrid = GenerateMenuGrid();
            this.MainContent.Children.Add(menuGrid);

            ActivitySpinner.IsVisible = false;
        }

        public Grid GenerateMenuGrid()
        {
            List<AppProcess> menuItems = HomeController.GetHomeMenuItems();

            Grid menuGrid = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 10,
                ColumnSpacing = 10,
            };

            // With no company pages, the grid gets padding on all sides. Otherwise its top padding
            // is zero.
            if (HomeController.CompanyInfo.Pages == null || HomeController.CompanyInfo.Pages.Count == 0)
            {
                menuGrid.Padding = new Thickness(15);
            }
            else
            {
                menuGrid.Padding = new Thickness(15, 0, 15, 15);
            }

            // Two equal star columns split the width evenly between the left and right tiles.
            menuGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            menuGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // i counts tiles actually placed, not names visited, so skipped names leave no gap.
            // rowIndex advances after each right-column tile.
            int rowIndex = 0;
            int i = 0;


            // Icons order
            if (ProcessControllerFactory.CustomMenuAOrder != null && ProcessControllerFactory.CustomMenuAOrder.Count > 0)
            {
                // Names with no matching menu item are skipped. A name repeated in the order list
                // places the same process again.
                foreach (string menuItem in ProcessControllerFactory.CustomMenuAOrder)
                {
                    int index = menuItems.FindIndex(a => a.Title == menuItem);

                    // If found the process in the main menu, add it to the grid, else show nothing.
                    // If process found on menu it means the user can access to it
                    if (index >= 0)
                    {
                        AppProcess item = menuItems[index];
                        // An even count starts a new auto-height row in the left column.
                        if (i % 2 == 0)
                        {
                            menuGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                            // Counts the order names that match a menu item. If this left tile is
                            // the last one, it spans both columns. For example, with 5 matches, i
                            // = 4 gives 4 + 1 = 5 and the tile spans. With 4 matches, the last
                            // tile (i = 3) goes to the right column.
                            if (i + 1 == ProcessControllerFactory.CustomMenuAOrder.Count(t => menuItems.Exists(a => a.Title == t)))
                            {
                                View singleItem = GetMenuItemView(item);
                                menuGrid.Children.Add(singleItem, 0, rowIndex);
                                Grid.SetColumnSpan(singleItem, 2);
                            }
                            else
                            {
                                menuGrid.Children.Add(GetMenuItemView(item), 0, rowIndex);
                            }
                        }
                        else
                        {
                            // An odd count fills the right column and closes the row.
                            menuGrid.Children.Add(GetMenuItemView(item), 1, rowIndex);
                            rowIndex++;
                        }
                        i++;
                    }
                }
            }
            else
            {
                // Without a custom order, tiles follow the controller's list order.
                foreach (AppProcess item in menuItems)
                {
                    if (i % 2 == 0)
                    {
                        menuGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                        // Same rule as above: with 3 items, the third tile sits alone in its row,
                        // spanning both columns.
                        if (i + 1 == menuItems.Count)
                        {
                            View singleItem = GetMenuItemView(item);
                            menuGrid.Children.Add(singleItem, 0, rowIndex);
                            Grid.SetColumnSpan(singleItem, 2);
                        }
                        else
                        {
                            menuGrid.Children.Add(GetMenuItemView(item), 0, rowIndex);
                        }
                    }
                    else
                    {
                        menuGrid.Children.Add(GetMenuItemView(item), 1, rowIndex);
                        rowIndex++;
                    }
                    i++;
                }
            }
            // An empty menu list yields a grid with no rows.
            return menuGrid;
        }

        /// <summary>
        /// Builds one tile: a rounded frame holding a font-icon label and a title label, with a tap
        /// that calls ItemClicked. The style and colour keys must exist in the application
        /// resources.
        /// </summary>
        public View GetMenuItemView(AppProcess item)
        {
            Frame itemFrame = new Frame
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Padding = 10,
                HasShadow = false,
                BackgroundColor = (Color)Application.Current.Resources["HomeAItemBackgroundColor"],
                CornerRadius = 10,
            };

            StackLayout frameLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };

            // A non-empty CustomLabel wins. Otherwise the title is looked up as "HomeMenu_" +
            // Title, so Title "Profile" uses key "HomeMenu_Profile".
            string itemTitle = !string.IsNullOrEmpty(item.CustomLabel) ? item.CustomLabel : AppResources.Get("HomeMenu_" + item.Title);

            Image imgItem = new Image
            {
                Source = item.ImageSource,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 35,
            };

            Label icon = new Label
            {
                Text = item.FontImageSource,
                Style = (Style)Application.Current.Resources["HomeAItemFontIconStyle"],
                Margin = new Thickness(0, 0, 0, 0),
            };

            frameLayout.Children.Add(icon);

            Label lblmenuItem = new Label
            {
                Text = itemTitle,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = (Style)Application.Current.Resources["HomeAItemLabelStyle"],
            };

            frameLayout.Children.Add(lblmenuItem);

            itemFrame.Content = frameLayout;

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            // Each handler captures its own item, so every tile starts its own process.
            tapGestureRecognizer.Tapped += async (object s, EventArgs e) => await ItemClicked(item);
            // Screen readers get the visible title as both the name and the help text.
            itemFrame.SetValue(AutomationProperties.NameProperty, itemTitle);
            itemFrame.SetValue(AutomationProperties.HelpTextProperty, itemTitle);
            itemFrame.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            itemFrame.GestureRecognizers.Add(tapGestureRecognizer);

            return itemFrame;
        }

        protected sealed override bool OnBackButtonPressed()
        {
            // Returning true consumes the back button, so it never pops or leaves the home page.
            return true;
        }

        /// <summary>
        /// async void, so callers cannot await the menu hiding. SideIMenu must already be set by
        /// SetUpSideMenu.
        /// </summary>
        public async void CleanUp()
        {
            ActivitySpinner.IsVisible = false;
            await SideIMenu.HideMenu(NavController.IsAtHome); //temporary fix for weird transition to main page
            SideIMenu.UpdateLoggedInStatus();
        }

        public async Task ItemClicked(AppProcess item)
        {
            System.Console.WriteLine("HomePage item clicked: " + item.Title);

            Analytics.LogInfo("HomePage_Clicked", $"Home Page menu {item.Title} clicked");

            // Only processes that NavController flags get the spinner and the error-to-alert
            // handling. In the other branch, exceptions go back to the tile's tap handler.
            if (NavController.IsShowActivityIndicatorProcess(item.ActionType))
            {
                await ShowActivityIndicator(async () =>
                {
                    await NavController.StartAProcess(item);
                });
            }
            else
            {
                await NavController.StartAProcess(item);
            }
        }

        public void SetUpSideMenu()
        {
            SideIMenu = HomeController.GetSideMenu();

            // The host view appears as soon as showing starts and disappears only after hiding
            // finishes, so the closing animation stays visible.
            SideIMenu.FinishedHide += (sender, e) => SideMenu.IsVisible = false;

            SideIMenu.BeginShow += (sender, e) => SideMenu.IsVisible = true;

            // The same handler slides MainContent for both opening and closing.
            SideIMenu.BeginShow += TransitionMenu;
            SideIMenu.BeginHide += TransitionMenu;

            // The cast requires the IMenu returned by HomeController to be a ContentView.
            SideMenu.Content = (ContentView)SideIMenu;

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                // Taps are ignored while the menu reports it is busy, which keeps a second
                // transition from starting mid-animation.
                if (SideIMenu.GetIsBusy()) return;

                // Toggles on SideMenu.IsVisible, which the handlers above keep in step with the
                // menu's state.
                if (SideMenu.IsVisible) await SideIMenu.HideMenu(true);
                else await SideIMenu.ShowMenu();
            };

            // The tap goes on the right area's parent, which must be a View, so the whole
            // container responds.
            View area = (View)titleBarA.TitleBarRightArea.Parent;
            area.GestureRecognizers.Add(tapGestureRecognizer);
            area.SetValue(AutomationProperties.NameProperty, "menu list button");
            area.SetValue(AutomationProperties.HelpTextProperty, "menu list button");
            area.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
        }

        private async void TransitionMenu(object sender, AnimateMenuEventArgs args)
        {
            // Animated transitions jump to the From position and then ease to To over Duration.
            // Otherwise the content snaps straight to To.
            if (args.Animate)
            {
                this.MainContent.TranslationX = args.FromX;
                this.MainContent.TranslationY = args.FromY;
                await this.MainContent.TranslateTo(args.ToX, args.ToY, args.Duration, Easing.SinInOut);
            }
            else
            {
                this.MainContent.TranslationX = args.ToX;
                this.MainContent.TranslationY = args.ToY;
            }
        }

        #region Activity Indicator

        private void SetupActivityIndicator()
        {
            // Any alert or dialog appearing hides the spinner so it never covers the popup.
            AlertPopup.AlertShowed
                += delegate (object source, System.EventArgs args)
                {
                    hideActivityIndicator();
                };

            DialogPopup.DialogShowed
                += delegate (object source, System.EventArgs args)
                {
                    hideActivityIndicator();
                };
        }

        private void showActivityIndicator()
        {
            // The spinner may be toggled from a background thread, so the change is marshalled to
            // the UI thread.
            ThreadsControl.EnsureUIThread(() =>
            {
                ActivitySpinner.IsVisible = true;
            });
        }

        private void hideActivityIndicator()
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                ActivitySpinner.IsVisible = false;
            });
        }

        /// <summary>
        /// On the main thread, this awaits the whole run. Off it, the work is posted to the main
        /// thread and this returns at once, so a caller's await can finish before `a` runs.
        /// </summary>
        public async Task ShowActivityIndicator(System.Func<Task> a, string alertTitle = null) // task must be created before calling this function
        {
            if (ThreadsControl.IsOnMainThread)
            {
                await showActivityIndicator(a, alertTitle);
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await showActivityIndicator(a, alertTitle);
                });
            }
        }

        /// <summary>
        /// Both catch blocks log the exception, hide the spinner and show an alert, so a failing
        /// task ends in a message rather than an unhandled exception.
        /// </summary>
        private async Task showActivityIndicator(System.Func<Task> a, string alertTitle = null)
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

                // A title given by the caller overrides the exception's own title.
                alertTitle = alertTitle ?? e.Title;
                await ShowAlert(alertTitle, e.Message, null);
            }
            catch (System.Exception e)
            {
                Analytics.LogException(e);

                hideActivityIndicator();

                // A general exception is translated into a title and message fit for the alert.
                UserException.TranslateException(e, out string title, out string message);

                alertTitle = alertTitle ?? title;


                await ShowAlert(alertTitle, message, null);
            }
        }

        #endregion

        #region Alerts and Dialogs

        /// <summary>
        /// Reset clears the popup's earlier content before Set fills it, all on the UI thread. The
        /// result is the button the user chose.
        /// </summary>
        public async Task<bool> ShowDialog(string title, string message, string yesBtnTitle = null, string noBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                DialogPopup.Reset();

                Label lbl = new Label
                {
                    Text = message,
                    Style = (Style)Application.Current.Resources["DialogMessageStyle"],
                    HorizontalTextAlignment = TextAlignment.Center
                };

                DialogPopup.Set(title, lbl, yesBtnTitle, noBtnTitle);
            });

            return await DialogPopup.GetAnswer();
        }

        /// <summary>
        /// Same as the text version, but the caller's view is shown as the message without being
        /// wrapped in a label.
        /// </summary>
        public async Task<bool> ShowDialog(string title, View messageView, string yesBtnTitle = null, string noBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                DialogPopup.Reset();
                DialogPopup.Set(title, messageView, yesBtnTitle, noBtnTitle);
            });

            return await DialogPopup.GetAnswer();
        }

        /// <summary>
        /// Same as the text dialog, with an image source passed to the popup.
        /// </summary>
        public async Task<bool> ShowDialogWithIcon(string title, string message, string imageSource, string yesBtnTitle = null, string noBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                DialogPopup.Reset();
                Label lbl = new Label
                {
                    Text = message,
                    Style = (Style)Application.Current.Resources["DialogMessageStyle"],
                    HorizontalTextAlignment = TextAlignment.Center
                };

                DialogPopup.SetWithIcon(title, lbl, imageSource, yesBtnTitle, noBtnTitle);
            });

            return await DialogPopup.GetAnswer();
        }

        /// <summary>
        /// Returns RateAppPopup's integer answer once the user responds.
        /// </summary>
        public async Task<int> ShowAppRateDialog()
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                RateAppPopup.Set();
            });

            return await RateAppPopup.GetAnswer();
        }

        /// <summary>
        /// wait for "title" message to appear and handling user confimation 
        /// </summary>
        public async Task ShowAlert(string title, string message, string okBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                AlertPopup.Reset();
                Label lbl = new Label
                {
                    Text = message,
                    Style = (Style)Application.Current.Resources["DialogMessageStyle"],
                    HorizontalTextAlignment = TextAlignment.Center
                };

                AlertPopup.Set(title, lbl, okBtnTitle);
            });
            // Does not return until the popup reports the user's answer.
            await AlertPopup.WaitAnswer();
        }

        /// <summary>
        /// Same as ShowAlert, with an image source passed to the popup.
        /// </summary>
        public async Task ShowAlertWithIcon(string title, string message, string imageSource, string okBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                AlertPopup.Reset();
                Label lbl = new Label
                {
                    Text = message,
                    Style = (Style)Application.Current.Resources["DialogMessageStyle"],
                    HorizontalTextAlignment = TextAlignment.Center
                };

                AlertPopup.SetWithIcon(title, lbl, imageSource, okBtnTitle);
            });
            await AlertPopup.WaitAnswer();
        }

        /// <summary>
        /// The caller's view is used as the alert body directly.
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

        #endregion Alerts and Dialogs
    }
}
