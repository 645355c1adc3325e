/*
 * Builds a side menu that slides down from under the top bar, with an activity spinner and dialog
 * and alert popups. The constructor sizes Menu, Overlay and StaticTitleBar from the screen and the
 * TitleBarStyle height, builds one row per item from HomeController.GetSideMenuItems, and makes a
 * tap on any of the three hide the menu. ShowMenu and HideMenu share a one-slot semaphore and the
 * IsBusy flag, and tap handlers ignore input while IsBusy is set. An item tap goes to ItemClicked,
 * which starts the process through NavController, for some action types inside the spinner wrapper
 * that turns exceptions into alerts.
 */
using System;
using System.Collections.Generic;
using TorvaNia.Base.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading;
using System.Threading.Tasks;
using TorvaNia.Base.Services;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Services.Diagnostics;
using StaticRes = Xamarin.Forms.Application;

namespace TorvaNia.Base.UIControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuB : ContentView, IMenu
    {
        /// <summary>
        /// Set once in the constructor. MenuHeight is the screen height minus the top bar height
        /// and is also the slide distance; for example, a screen 800 tall with a 64 top bar gives
        /// 736.
        /// </summary>
        public double MenuHeight, MenuWidth;
        /// <summary>
        /// Milliseconds for both the icon rotation and the slide, and passed to listeners in the
        /// Begin event args.
        /// </summary>
        public uint AnimateDuration = 400;
        /// <summary>
        /// True only while ShowMenu or HideMenu runs; tap handlers and ItemClicked return early
        /// while it is set.
        /// </summary>
        private bool IsBusy = false;
        /// <summary>
        /// One slot, so ShowMenu and HideMenu never animate at the same time; a call that finds it
        /// taken returns instead of queuing.
        /// </summary>
        private SemaphoreSlim semaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Filled by GetMenuItemView, one entry per item row, so every row can be refreshed later.
        /// </summary>
        List<ProcessMenuItemViewModel> ItemViewModels = new List<ProcessMenuItemViewModel>();

        /// <summary>
        /// Begin events carry the start and end offsets, while Finished events are raised with null
        /// args.
        /// </summary>
        public event EventHandler<AnimateMenuEventArgs> BeginHide;
        public event EventHandler<AnimateMenuEventArgs> FinishedHide;
        public event EventHandler<AnimateMenuEventArgs> BeginShow;
        public event EventHandler<AnimateMenuEventArgs> FinishedShow;

        public MenuB()
        {
            InitializeComponent();


            AbsoluteLayout.SetLayoutFlags(Menu, AbsoluteLayoutFlags.None);
            // Menu and overlay both start at this offset so the title bar stays visible above
            // them.
            int topBarHeight = GetTopBarHeight();

            MenuHeight = Services.Screen.Height - topBarHeight;
            MenuWidth = 0.7 * Services.Screen.Width;

            // Setup Menu
            AbsoluteLayout.SetLayoutBounds(Menu, new Rectangle(0, topBarHeight, Screen.Width, MenuHeight));

            var stackLayout = new StackLayout();
            stackLayout.Children.Add(GenerateMenu());

            Menu.Content = stackLayout;

            // Setup MenuOverlay

            AbsoluteLayout.SetLayoutFlags(Overlay, AbsoluteLayoutFlags.None);
            Overlay.Style = (Style)StaticRes.Current.Resources["MenuBOverlayStyle"];
            AbsoluteLayout.SetLayoutBounds(Overlay, new Rectangle(0, topBarHeight, Screen.Width, MenuHeight));

            AbsoluteLayout.SetLayoutFlags(StaticTitleBar, AbsoluteLayoutFlags.None);
            AbsoluteLayout.SetLayoutBounds(StaticTitleBar, new Rectangle(0, 0, Screen.Width, topBarHeight));

            // One recognizer is shared by the overlay, the menu and the title bar, so a tap on any
            // of them hides the menu unless an animation is running.
            var gestureTouchPage = new TapGestureRecognizer();
            gestureTouchPage.Tapped += async (s, e) =>
            {
                if (IsBusy) { return; }
                await HideMenu();
            };
            Overlay.GestureRecognizers.Add(gestureTouchPage);
            Menu.GestureRecognizers.Add(gestureTouchPage);
            StaticTitleBar.GestureRecognizers.Add(gestureTouchPage);
        }

        public async Task ShowMenu()
        {
            // Checks the count first so a call made during an animation is dropped rather than
            // replayed after the current one ends.
            if (semaphore.CurrentCount == 0)
            {
                Console.WriteLine("SEMAPHORE EARLY EXIT SHOW SIDE MENU");
                return;
            }
            await semaphore.WaitAsync();

            IsBusy = true;

            // Refreshes each row's active-tab state before the menu becomes visible.
            UpdateActiveSideMenuTab();

            if (BeginShow != null)
            {
                // ToY is MenuHeight so listeners can move their own content by the distance the
                // menu slides.
                AnimateMenuEventArgs args = new AnimateMenuEventArgs()
                {
                    Animate = true,
                    Duration = AnimateDuration,
                    FromX = 0,
                    FromY = 0,
                    ToX = 0,
                    ToY = MenuHeight
                };

                BeginShow(this, args);
            }

            // Places the menu fully above its resting spot, so translating to 0 slides it down
            // into view.
            Menu.TranslationY = -MenuHeight;

            // The icon turns to 90 degrees while the menu slides; both use the same duration, so
            // they finish together.
            await Task.WhenAll(
                MenuIconArea.RotateTo(90, AnimateDuration),
                Menu.TranslateTo(0, 0, AnimateDuration, Easing.SinInOut)
            );

            IsBusy = false;

            if (FinishedShow != null)
                FinishedShow(this, null);

            semaphore.Release();
        }

        public async Task HideMenu(bool animate = true)
        {
            // Same guard as ShowMenu: a hide requested mid-animation is dropped.
            if (semaphore.CurrentCount == 0)
            {
                Console.WriteLine("SEMAPHORE EARLY EXIT HIDE SIDE MENU");
                return;
            }
            await semaphore.WaitAsync();

            IsBusy = true;

            if (BeginHide != null)
            {
                AnimateMenuEventArgs args = new AnimateMenuEventArgs()
                {
                    Animate = animate,
                    Duration = AnimateDuration,
                    FromX = 0,
                    FromY = MenuHeight,
                    ToX = 0,
                    ToY = 0
                };
                BeginHide(this, args);
            }

            // A spinner started by ItemClicked is hidden when the menu closes.
            hideActivityIndicator();

            // With animate false the end state is set at once, matching where the animated path
            // finishes: icon at 0 and menu one MenuHeight above its resting spot.
            if (animate)
            {
                await Task.WhenAll(
                    MenuIconArea.RotateTo(0, AnimateDuration),
                    Menu.TranslateTo(0, -MenuHeight, AnimateDuration, Easing.SinInOut)
                );
            }
            else
            {
                MenuIconArea.Rotation = 0;
                Menu.TranslationX = 0;
                Menu.TranslationY = -MenuHeight;
            }

            IsBusy = false;

            if (FinishedHide != null)
                FinishedHide(this, null);

            semaphore.Release();
        }

        public bool GetIsBusy()
        {
            return IsBusy;
        }

        /// <summary>
        /// Logging happens before the busy check, so taps made during an animation are still
        /// logged.
        /// </summary>
        public async Task ItemClicked(AppProcess item)
        {
            Console.WriteLine("SideMenu item clicked: " + item.Title);
            Analytics.LogInfo("SideMenu_Clicked", $"Side menu {item.Title} clicked");

            if (IsBusy)
            {
                return;
            }

            // For action types that NavController marks, the process runs inside the spinner
            // wrapper, and its exceptions become alerts. Otherwise exceptions reach the tap
            // handler that awaited this call.
            if (NavController.IsShowActivityIndicatorProcess(item.ActionType))
            {
                await ShowActivityIndicator(async () => await Controllers.NavController.StartAProcess(item));
            }
            else
            {
                await Controllers.NavController.StartAProcess(item);
            }
        }

        /// <summary>
        /// Does nothing unless the RxAccount feature is on; otherwise it re-initialises every row
        /// view model.
        /// </summary>
        public void UpdateLoggedInStatus()
        {
            if (!Features.IsEnableRxAccount)
            {
                return;
            }

            foreach (ProcessMenuItemViewModel vms in ItemViewModels)
            {
                vms.Init();
            }
        }

        public void UpdateActiveSideMenuTab()
        {
            foreach (ProcessMenuItemViewModel vms in ItemViewModels)
            {
                vms.UpdateActiveSideMenuTab();
            }
        }

        /// <summary>
        /// Inserts a group header each time DrawerGroup differs from the previous item's. The first
        /// group gets no header. For groups A, A, B, A, headers go before the third and fourth
        /// items. Items are not regrouped, so a group that appears twice apart gets two headers.
        /// </summary>
        public StackLayout GenerateMenu()
        {
            List<AppProcess> currentSideMenuItems = TorvaNia.Base.Controllers.HomeController.GetSideMenuItems();

            StackLayout stack = new StackLayout();
            stack.Spacing = 1.0;
            // Rows are spaced by 1, so this background shows through the gaps as separator lines.
            stack.BackgroundColor = (Color)StaticRes.Current.Resources["MenuBItemSeparatorColor"];

            var lastDrawerGroup = "";
            // With an empty list the loop does not run and an empty stack is returned.
            if (currentSideMenuItems.Count > 0) lastDrawerGroup = currentSideMenuItems[0].DrawerGroup;

            for (int i = 0; i < currentSideMenuItems.Count; i++)
            {
                if (lastDrawerGroup != currentSideMenuItems[i].DrawerGroup)
                {
                    stack.Children.Add(GetMenuGroupView(currentSideMenuItems[i]));
                    lastDrawerGroup = currentSideMenuItems[i].DrawerGroup;
                }
                stack.Children.Add(GetMenuItemView(currentSideMenuItems[i]));
            }

            return stack;
        }

        public View GetMenuItemView(AppProcess item)
        {
            var callout = new ProcessMenuItem(item);
            // Keeps the row's view model so UpdateLoggedInStatus and UpdateActiveSideMenuTab can
            // reach it.
            ItemViewModels.Add(callout.BindingContext as ProcessMenuItemViewModel);

            // Click
            var gestureClick = new TapGestureRecognizer();
            gestureClick.Tapped += async (s, e) =>
            {
                if (IsBusy) { return; }
                await ItemClicked(item);
            };

            callout.Content.GestureRecognizers.Add(gestureClick);

            // The accessibility name uses the custom label when set, otherwise the localized
            // SideMenu_{Title} text.
            var name = string.IsNullOrEmpty(item.CustomLabel) ? AppResources.Get($"SideMenu_{item.Title}") : item.CustomLabel;
            callout.SetValue(AutomationProperties.NameProperty, name);
            callout.SetValue(AutomationProperties.HelpTextProperty, AppResources.Get("Btn_HelpProperty"));
            callout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            return callout;
        }

        /// <summary>
        /// For an empty DrawerGroup this returns a blank 30-high band with no label.
        /// </summary>
        public View GetMenuGroupView(AppProcess item)
        {
            var menuGroupView = new StackLayout();
            menuGroupView.VerticalOptions = LayoutOptions.Fill;
            menuGroupView.HorizontalOptions = LayoutOptions.Fill;
            menuGroupView.BackgroundColor = (Color)StaticRes.Current.Resources["MenuBGroupBackgroundColor"];
            menuGroupView.Padding = new Thickness(20, 0);
            menuGroupView.HeightRequest = 30;

            if (string.IsNullOrEmpty(item.DrawerGroup))
            {
                return menuGroupView;
            }

            var label = new Label
            {
                Text = AppResources.Get($"SideMenu_Group_{item.DrawerGroup}"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = (Style)StaticRes.Current.Resources["MenuBGroupLabelStyle"]
            };

            menuGroupView.Children.Add(label);

            return menuGroupView;
        }

        /// <summary>
        /// On iOS the status bar height is added to every HeightRequest setter in TitleBarStyle;
        /// for example, 20 plus 44 gives 64. Elsewhere only the style height counts, and a style
        /// with no HeightRequest setter adds nothing.
        /// </summary>
        public int GetTopBarHeight()
        {
            // Get top bar height
            int topBarHeight = Device.RuntimePlatform == Device.iOS ? (int)Screen.iOSStatusBarHeight : 0;
            var topBarStyle = (Style)StaticRes.Current.Resources["TitleBarStyle"];
            foreach (var setter in topBarStyle.Setters)
            {
                if (setter.Property == VisualElement.HeightRequestProperty)
                {
                    topBarHeight = topBarHeight + setter.Value.ToInt();
                }
            }
            return topBarHeight;
        }


        private void showActivityIndicator()
        {
            // Visibility changes are run through the UI thread helper so they can be called from
            // any thread.
            ThreadsControl.EnsureUIThread(() => { ActivitySpinner.IsVisible = true; });
        }

        private void hideActivityIndicator()
        {
            ThreadsControl.EnsureUIThread(() => { ActivitySpinner.IsVisible = false; });
        }

        /// <summary>
        /// On the main thread it awaits the whole run. From another thread it only posts the work,
        /// so the returned task completes before the process finishes.
        /// </summary>
        public async Task ShowActivityIndicator(Func<Task> a, string alertTitle = null)
        {
            if (ThreadsControl.IsOnMainThread == true)
            {
                await showActivityIndicator(a, alertTitle);
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () => { await showActivityIndicator(a, alertTitle); });
            }
        }

        /// <summary>
        /// No path here hides the spinner on success; it stays visible until HideMenu clears it.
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
                // A title passed in by the caller takes precedence over the exception's own title.
                alertTitle = alertTitle ?? e.Title;
                await ShowAlert(alertTitle, e.Message);
            }
            catch (Exception e)
            {
                Analytics.LogException(e);
                hideActivityIndicator();
                // Any other exception is turned into a title and message for the alert.
                UserException.TranslateException(e, out string title, out string message);
                alertTitle = alertTitle ?? title;
                await ShowAlert(alertTitle, message);
            }
        }

        /// <summary>
        /// The popup is reset and filled on the UI thread before waiting, so text from an earlier
        /// dialog does not carry over; the result is whatever DialogPopup.GetAnswer returns.
        /// </summary>
        public async Task<bool> ShowDialog(string title, string message, string yesBtnTitle = null, string noBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                DialogPopup.Reset();
                Label messageView = new Label { Text = message };
                messageView.Style = (Style)StaticRes.Current.Resources["DialogMessageStyle"];
                messageView.HorizontalTextAlignment = TextAlignment.Center;

                DialogPopup.Set(title, messageView, yesBtnTitle, noBtnTitle);
            });
            return await DialogPopup.GetAnswer();
        }

        /// <summary>
        /// Same as the text version, but the caller supplies the message view and its style.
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
                Label messageView = new Label { Text = message };
                messageView.Style = (Style)StaticRes.Current.Resources["DialogMessageStyle"];
                messageView.HorizontalTextAlignment = TextAlignment.Center;

                DialogPopup.SetWithIcon(title, messageView, imageSource, yesBtnTitle, noBtnTitle);
            });
            return await DialogPopup.GetAnswer();
        }

        /// <summary>
        /// Completes only when AlertPopup.WaitAnswer completes, so callers such as the spinner
        /// wrapper wait on the alert.
        /// </summary>
        public async Task ShowAlert(string title, string message, string okBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                AlertPopup.Reset();
                Label messageView = new Label { Text = message };
                messageView.Style = (Style)StaticRes.Current.Resources["DialogMessageStyle"];
                messageView.HorizontalTextAlignment = TextAlignment.Center;

                AlertPopup.Set(title, messageView, okBtnTitle);
            });
            await AlertPopup.WaitAnswer();
        }

        /// <summary>
        /// Same flow as ShowAlert, with an image source passed to the popup.
        /// </summary>
        public async Task ShowAlertWithIcon(string title, string message, string imageSource, string okBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                AlertPopup.Reset();
                Label messageView = new Label { Text = message };
                messageView.Style = (Style)StaticRes.Current.Resources["DialogMessageStyle"];
                messageView.HorizontalTextAlignment = TextAlignment.Center;

                AlertPopup.SetWithIcon(title, messageView, imageSource, okBtnTitle);
            });
            await AlertPopup.WaitAnswer();
        }

        /// <summary>
        /// Same as the text alert, but the caller supplies the message view.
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
    }
}
