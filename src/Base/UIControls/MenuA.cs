/*
 * A slide-in side menu, built once from HomeController.GetSideMenuItems when the view is
 * constructed. ShowMenu and HideMenu animate the drawer and raise Begin and Finished events
 * carrying the offsets the host page should move its content by. A one-slot semaphore lets only
 * one animation run at a time, and IsBusy blocks taps while it runs. Tapping an item starts its
 * process through NavController, showing a spinner for slow actions and an alert when the start
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.ViewModels;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// Side menu style A: a drawer of the side-menu processes that slides in from the left over a
    /// dimmed page, pushing the page content aside. A tap outside the drawer closes it.
    /// </summary>
    public class MenuA : ContentView, IMenu
    {
        /// <summary>
        /// Set to 70% of the screen width in the constructor, which also fixes the drawer's layout
        /// rectangle, so changing this value later does not resize the drawer.
        /// </summary>
        public double MenuWidth;
        /// <summary>
        /// The length in milliseconds of each slide, passed to TranslateTo and reported in the
        /// event args.
        /// </summary>
        public uint AnimateDuration = 300;
        private readonly bool FromRight;
        /// <summary>
        /// True while a show or hide runs. During that time, taps on the overlay and on items, and
        /// ItemClicked itself, do nothing.
        /// </summary>
        private bool IsBusy = false;
        /// <summary>
        /// CurrentCount is checked before waiting, so a show or hide requested during another
        /// returns at once instead of queuing.
        /// </summary>
        private SemaphoreSlim semaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Filled by GenerateMenu with one view model per menu item, so the update methods can
        /// refresh every row.
        /// </summary>
        private List<ProcessMenuItemViewModel> ItemViewModels = new List<ProcessMenuItemViewModel>();

        private readonly ScrollView Menu;
        private readonly ActivityIndicatorView ActivitySpinner;
        private readonly AlertView AlertPopup;

        public event EventHandler<AnimateMenuEventArgs> BeginHide;
        public event EventHandler<AnimateMenuEventArgs> FinishedHide;
        public event EventHandler<AnimateMenuEventArgs> BeginShow;
        public event EventHandler<AnimateMenuEventArgs> FinishedShow;

        public MenuA() : this(false)
        {
        }

        /// <summary>
        /// The public constructor always slides from the left; a subclass can pass true to slide
        /// from the right.
        /// </summary>
        protected MenuA(bool fromRight)
        {
            FromRight = fromRight;
            MenuWidth = 0.7 * Screen.Width;

            var overlay = new BoxView { Style = (Style)Application.Current.Resources["MenuBOverlayStyle"] };
            Menu = new ScrollView { BackgroundColor = Color.White, Content = GenerateMenu() };
            ActivitySpinner = new ActivityIndicatorView { IsVisible = false };
            AlertPopup = new AlertView { IsVisible = false };

            var layout = new AbsoluteLayout();
            layout.Children.Add(overlay, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            // Example: on a 400-wide screen the drawer is 280 wide and sits at x 0, or at x 120
            // when it comes from the right.
            layout.Children.Add(Menu, new Rectangle(FromRight ? Screen.Width - MenuWidth : 0, 0, MenuWidth, Screen.Height), AbsoluteLayoutFlags.None);
            // Added after the drawer, so the spinner and the alert cover both the drawer and the
            // overlay when visible.
            layout.Children.Add(ActivitySpinner, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            layout.Children.Add(AlertPopup, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            Content = layout;

            var closeTap = new TapGestureRecognizer();
            closeTap.Tapped += async (s, e) =>
            {
                if (IsBusy) { return; }
                await HideMenu();
            };
            overlay.GestureRecognizers.Add(closeTap);
        }

        /// <summary>
        /// The distance the page content moves while the drawer is open.
        /// </summary>
        private double Offset
        {
            // Example: 280 from the left and -280 from the right. The drawer parks at minus this
            // value, just off its edge.
            get { return FromRight ? -MenuWidth : MenuWidth; }
        }

        public async Task ShowMenu()
        {
            if (semaphore.CurrentCount == 0)
                return;
            await semaphore.WaitAsync();
            IsBusy = true;

            // Highlights the current process before the drawer becomes visible.
            UpdateActiveSideMenuTab();
            // Tells the host to move its content from 0 to Offset alongside the drawer.
            BeginShow?.Invoke(this, new AnimateMenuEventArgs { Animate = true, Duration = AnimateDuration, FromX = 0, FromY = 0, ToX = Offset, ToY = 0 });

            // Starts the drawer off-screen so it slides in from its edge to 0.
            Menu.TranslationX = -Offset;
            await Menu.TranslateTo(0, 0, AnimateDuration, Easing.SinInOut);

            IsBusy = false;
            FinishedShow?.Invoke(this, null);
            // Released only after FinishedShow, so a HideMenu called from a FinishedShow handler
            // returns without hiding.
            semaphore.Release();
        }

        public async Task HideMenu(bool isAnimate = true)
        {
            if (semaphore.CurrentCount == 0)
                return;
            await semaphore.WaitAsync();
            IsBusy = true;

            BeginHide?.Invoke(this, new AnimateMenuEventArgs { Animate = isAnimate, Duration = AnimateDuration, FromX = Offset, FromY = 0, ToX = 0, ToY = 0 });
            // Also clears any spinner left by ItemClicked, which keeps the spinner visible after a
            // successful start.
            ThreadsControl.EnsureUIThread(() => { ActivitySpinner.IsVisible = false; });

            // Without animation the drawer jumps off-screen, and the event args carry Animate
            // false for the host.
            if (isAnimate)
                await Menu.TranslateTo(-Offset, 0, AnimateDuration, Easing.SinInOut);
            else
                Menu.TranslationX = -Offset;

            IsBusy = false;
            FinishedHide?.Invoke(this, null);
            semaphore.Release();
        }

        public bool GetIsBusy()
        {
            return IsBusy;
        }

        public async Task ItemClicked(AppProcess item)
        {
            // Logged before the busy check, so taps ignored during an animation are still
            // recorded.
            Analytics.LogInfo("SideMenu_Clicked", $"Side menu {item.Title} clicked");
            if (IsBusy)
                return;

            // Actions that need no spinner start directly, and their exceptions are not caught
            // here.
            if (!NavController.IsShowActivityIndicatorProcess(item.ActionType))
            {
                await NavController.StartAProcess(item);
                return;
            }

            try
            {
                ActivitySpinner.IsVisible = true;
                await NavController.StartAProcess(item);
            }
            catch (Exception e)
            {
                Analytics.LogException(e);
                ActivitySpinner.IsVisible = false;
                // Turns the exception into a title and message for the alert, which waits for the
                // user's answer before ItemClicked completes.
                UserException.TranslateException(e, out string title, out string message);
                AlertPopup.Set(title, new Label { Text = message, Style = (Style)Application.Current.Resources["DialogMessageStyle"], HorizontalTextAlignment = TextAlignment.Center });
                await AlertPopup.WaitAnswer();
            }
        }

        public void UpdateLoggedInStatus()
        {
            // Re-runs Init on each row's view model, so the rows reflect a login or logout.
            foreach (var vm in ItemViewModels)
                vm.Init();
        }

        public void UpdateActiveSideMenuTab()
        {
            foreach (var vm in ItemViewModels)
                vm.UpdateActiveSideMenuTab();
        }

        /// <summary>
        /// The side-menu processes (ordered by group), with a header where the group changes.
        /// </summary>
        private StackLayout GenerateMenu()
        {
            // The 1-unit spacing lets the separator-coloured background show between rows as
            // divider lines.
            var stack = new StackLayout
            {
                Spacing = 1.0,
                BackgroundColor = (Color)Application.Current.Resources["MenuBItemSeparatorColor"],
            };

            string lastGroup = null;
            foreach (var item in HomeController.GetSideMenuItems())
            {
                // A header is added whenever the group differs from the previous item's, so items
                // of one group must arrive together or the group gets a second header.
                if (item.DrawerGroup != lastGroup)
                {
                    lastGroup = item.DrawerGroup;
                    stack.Children.Add(new StackLayout
                    {
                        BackgroundColor = (Color)Application.Current.Resources["MenuBGroupBackgroundColor"],
                        Padding = new Thickness(20, 0),
                        HeightRequest = 30,
                        Children =
                        {
                            new Label
                            {
                                // The header text comes from the resource key SideMenu_Group_ plus
                                // the group name, for example SideMenu_Group_Main.
                                Text = AppResources.Get("SideMenu_Group_" + item.DrawerGroup),
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                Style = (Style)Application.Current.Resources["MenuBGroupLabelStyle"],
                            },
                        },
                    });
                }

                var menuItem = new ProcessMenuItem(item);
                // Kept so UpdateLoggedInStatus and UpdateActiveSideMenuTab can reach each row.
                ItemViewModels.Add(menuItem.BindingContext as ProcessMenuItemViewModel);
                var tap = new TapGestureRecognizer();
                tap.Tapped += async (s, e) =>
                {
                    if (IsBusy) { return; }
                    await ItemClicked(item);
                };
                menuItem.Content.GestureRecognizers.Add(tap);
                stack.Children.Add(menuItem);
            }
            return stack;
        }
    }
}
