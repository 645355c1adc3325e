/*
 * A base page that places a title bar above a scrolling content area, attaches a side menu and a
 * back button, and routes every alert, dialog, PIN prompt and busy spinner through shared popups.
 * OnAppearing and RefreshPageIfNeeded both run a one-time setup guarded by PageFlags, then a
 * refresh pass that clears PageNeedsRefresh and reapplies the layout. The hardware back button and
 * the title-bar back button both end in the overridable OnBackActionAsync, and any exception it
 * throws is turned into an alert. The popup helpers pass their setup to ThreadsControl, then await
 * the popup's answer, so callers resume only once the user responds.
 */
using System;
using System.Threading.Tasks;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.UIControls;
using TorvaNia.RxWebApi;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasePage : ContentPage
    {
        /// <summary>
        /// Resolved from DependencyService as each page instance initializes its fields, before the
        /// constructor body runs.
        /// </summary>
        protected IAnalytics Analytics = DependencyService.Get<IAnalytics>();
        protected IPushHandler PushHandler = DependencyService.Get<IPushHandler>();
        /// <summary>
        /// Values are distinct powers of two, so several states can be held in one field and tested
        /// with HasFlag.
        /// </summary>
        [Flags]
        private enum PageAttribute
        {
            None = 0,
            InitialSetupComplete = 1,
            HadFirstAppearance = 2, 
            PageNeedsRefresh = 4
        }

        /// <summary>
        /// Starts with only PageNeedsRefresh set, so the first OnAppearing runs both the initial
        /// setup and a refresh.
        /// </summary>
        private PageAttribute PageFlags = PageAttribute.PageNeedsRefresh;

        public BasePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on initial setup and again on every refresh, so each step here must be safe to
        /// repeat. Example: with Screen.Height 800 and TopAreaHeight 64, the title bar gets 0..64
        /// and the content gets y=64 with height 736.
        /// </summary>
        private void SetupPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);           
            // Flags None makes the bounds below absolute device units rather than proportions of
            // the layout.
            AbsoluteLayout.SetLayoutFlags(TitleBarArea, AbsoluteLayoutFlags.None);
            AbsoluteLayout.SetLayoutBounds(TitleBarArea, new Rectangle(0, 0, Screen.Width, Screen.TopAreaHeight));

			AbsoluteLayout.SetLayoutFlags(MainContentContainer, AbsoluteLayoutFlags.None);
			AbsoluteLayout.SetLayoutBounds(MainContentContainer, new Rectangle(0, Screen.TopAreaHeight, Screen.Width, Screen.Height - Screen.TopAreaHeight));

            SetUpBackButton();
            SetUpSideMenu();
            // Removing the handler before adding it keeps exactly one subscription however many
            // times SetupPage runs.
            MainContentContainer.Scrolled -= OnMainContentScroll;
            MainContentContainer.Scrolled += OnMainContentScroll;

            if (!MainContentWrapper.InputTransparent)
            {
                MainContentContainer.InputTransparent = false;
            }
        }

		/// <summary>
		/// Forwards to MainContentArea, so subclasses put their content inside the scroll area
		/// under the title bar, not into the page's own Content.
		/// </summary>
		public View MainContent
		{
			get
			{
				return MainContentArea.Content;
			}
			set
			{
				MainContentArea.Content = value;
			}
		}

		/// <summary>
		/// The setter only replaces the field reference; the layout calls in SetupPage then act on
		/// whatever object it holds.
		/// </summary>
		public ScrollView MainContentWrapper
		{
			get
			{
				return this.MainContentContainer;
			}
			set
			{
				this.MainContentContainer = value;
			}
		}

        public TitleBarDetailView TitleBar
		{ 
			get
			{
				return this.TitleBarArea;
			}
			set
			{
                this.TitleBarArea = value;	
			}
		}

        protected AbsoluteLayout Wrapper { 
            get
            {
                return AbsoluteWrapper;
            }
            set
            {
                AbsoluteWrapper = value;
			}
        }

        /// <summary>
        /// Created lazily in SetUpSideMenu; the two recognizers are cached so later calls can find
        /// them by identity instead of adding copies.
        /// </summary>
        private TorvaNia.Base.UIControls.IMenu SideIMenu;
        private TapGestureRecognizer BackButtonTapGesture;
        private TapGestureRecognizer SideMenuTapGesture;

        /// <summary>
        /// Called from both PerformInitialSetup and SetupPage, so it is written to be repeatable:
        /// the menu is built only while SideMenu.Content is null, the recognizer is created once,
        /// and it is attached only when IndexOf reports -1.
        /// </summary>
        public void SetUpSideMenu()
        {
            if (SideMenu.Content == null)
            {
                SideIMenu = Controllers.HomeController.GetSideMenu();
                // The menu host is shown as a show begins but hidden only after a hide finishes,
                // so it stays visible for the whole closing animation.
                SideIMenu.FinishedHide += (sender, e) =>
                {
                    SideMenu.IsVisible = false;
                };
                SideIMenu.BeginShow += (sender, e) =>
                {
                    SideMenu.IsVisible = true;
                };
                // TransitionMenu is subscribed to both events, so the content area slides with the
                // menu in each direction.
                SideIMenu.BeginShow += TransitionMenu;
                SideIMenu.BeginHide += TransitionMenu;
                SideMenu.Content = SideIMenu as ContentView;
            }
            int index = -1;

            if (SideMenuTapGesture == null)
            {
                SideMenuTapGesture = new TapGestureRecognizer();
                SideMenuTapGesture.Tapped += async delegate (object s, EventArgs e)
                {
                    // Taps that arrive while the menu reports itself busy are dropped, so a second
                    // tap cannot start a new transition mid-animation.
                    if (SideIMenu.GetIsBusy())
                    {
                        return;
                    }
                    
                    // Current visibility decides the direction: a visible menu is hidden, a hidden
                    // one shown.
                    if (SideMenu.IsVisible)
                    {
                        await SideIMenu.HideMenu();
                    }
                    else
                    {
                        await SideIMenu.ShowMenu();
                    }
                };
            }
            index = TitleBarArea.MenuIcon.GestureRecognizers.IndexOf(SideMenuTapGesture);
            if (index == -1)
            {
                TitleBarArea.MenuIcon.GestureRecognizers.Add(SideMenuTapGesture);
            }
        }

        /// <summary>
        /// With Animate set, the content first jumps to the From position and then eases to the To
        /// position over Duration; without it, the content snaps straight to To.
        /// </summary>
        private async void TransitionMenu(object sender, AnimateMenuEventArgs args)
        {
            if (args.Animate)
            {
                MainContentArea.TranslationX = args.FromX;
                MainContentArea.TranslationY = args.FromY;
                await MainContentArea.TranslateTo(args.ToX, args.ToY, args.Duration, Easing.SinInOut);
            }
            else
            {
                MainContentArea.TranslationX = args.ToX;
                MainContentArea.TranslationY = args.ToY;
            }
        }

		/// <summary>
		/// Affects the title-bar menu and back icons together; the hardware back button goes
		/// through OnBackButtonPressed instead.
		/// </summary>
		public void CanNavigateAway(bool enabled)
		{
			TitleBar.MenuIcon.IsVisible = enabled;
			TitleBar.MenuIcon.IsEnabled = enabled;
			TitleBar.BackBtn.IsVisible = enabled;
			TitleBar.BackBtn.IsEnabled = enabled;
		}

        /// <summary>
        /// Same repeatable pattern as SetUpSideMenu: one cached recognizer, attached only if not
        /// already in BackBtn's list.
        /// </summary>
        public void SetUpBackButton()
        {
            int index = -1;

            if (BackButtonTapGesture == null)
            {
                BackButtonTapGesture = new TapGestureRecognizer();
                BackButtonTapGesture.Tapped += async delegate (object s, EventArgs e)
                {
                    try
                    {
                        await OnBackActionAsync();
                    }
                    catch (Exception ex)
                    {
                        string title;
                        string message;
                        // UserException.TranslateException fills a user-facing title and message
                        // from any exception, which are then shown as an alert.
                        UserException.TranslateException(ex, out title, out message);

                        await ShowAlertAsync(title, message);
                    }
                };
            }

            index = TitleBarArea.BackBtn.GestureRecognizers.IndexOf(BackButtonTapGesture);
            if (index == -1)
            {
                TitleBarArea.BackBtn.GestureRecognizers.Add(BackButtonTapGesture);
            }
        }

        /// <summary>
        /// Sealed so subclasses change back behaviour only through OnBackActionAsync. Returning
        /// true stops the platform's own back handling in every case; while the spinner is visible
        /// the press is swallowed and nothing runs.
        /// </summary>
        protected sealed override bool OnBackButtonPressed()
        {
            if (!IsActivityIndicatorActive())
            {               
                ThreadsControl.EnsureUIThread(async () =>
                {
                    try
                    {
                        await OnBackActionAsync();
                    }
                    catch (Exception ex)
                    {
                        string title;
                        string message;
                        UserException.TranslateException(ex, out title, out message);

                        await ShowAlertAsync(title, message);
                    }
                });
            }

            return true;
        }

        /// <summary>
        /// The default sends the user home under the busy spinner; the awaited Task.FromResult only
        /// gives the lambda something to await. The returned bool is ignored by both callers shown
        /// here.
        /// </summary>
        protected virtual async System.Threading.Tasks.Task<bool> OnBackActionAsync()
        {
            await this.ShowActivityIndicator(async () =>
            {
                Controllers.NavController.GoHome();
                await Task.FromResult(true);
            });

            return true;
        }

        /// <summary>
        /// Empty hook for subclasses; SetupPage subscribes it to the scroll container's Scrolled
        /// event.
        /// </summary>
        protected virtual void OnMainContentScroll(object sender, ScrolledEventArgs e)
        {
        } 

        /// <summary>
        /// Setup must come before refresh, because setup also calls SetupPage. On the first
        /// appearance the layout is therefore applied twice; after that, neither step runs unless
        /// PageNeedsRefresh is set again, and within this class only the field's initial value sets
        /// it.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!PageFlags.HasFlag(PageAttribute.InitialSetupComplete))
            {
                this.PerformInitialSetup();
            }

            if (PageFlags.HasFlag(PageAttribute.PageNeedsRefresh))
            {
                OnPageRefreshed();
            }
        }

        /// <summary>
        /// The flag is set first so re-entry through OnFirstAppearing cannot repeat setup.
        /// Repeating matters here, since SetupActivityIndicator adds new lambdas each time it runs.
        /// Overrides must call base or the guard never closes.
        /// </summary>
        protected virtual void PerformInitialSetup()
        {
            PageFlags |= PageAttribute.InitialSetupComplete;           
            SetupActivityIndicator();
			SetUpSideMenu();
            SetupPage();
        }

        /// <summary>
        /// Runs initial setup only when it has not happened yet; RefreshPageIfNeeded relies on this
        /// so it can be called before the page appears.
        /// </summary>
        protected virtual void OnFirstAppearing()
        {
            if (!PageFlags.HasFlag(PageAttribute.InitialSetupComplete))
            {
                this.PerformInitialSetup();
            }
        }

        public void RefreshPageIfNeeded()
        { 
            // Initial setup first, so that it does not undo the refreshed layout later.
            OnFirstAppearing();
            if (PageFlags.HasFlag(PageAttribute.PageNeedsRefresh))
			{
				OnPageRefreshed();
			}
        }

        /// <summary>
        /// Clears the refresh flag before re-laying out the page; an override that skips base
        /// leaves the flag set, so every later appearance refreshes again.
        /// </summary>
        protected virtual void OnPageRefreshed()
        {
            PageFlags = PageFlags & ~PageAttribute.PageNeedsRefresh;
            SetupPage();
        }

        /// <summary>
        /// Whenever the shared alert or dialog is shown the spinner is hidden, so it neither covers
        /// the popup nor stays up after an error alert.
        /// </summary>
        private void SetupActivityIndicator()
        {
            AlertPopup.AlertShowed += (source, args) =>
            {
                ActivitySpinner.IsVisible = false;
            };
            DialogPopup.DialogShowed += (source, args) =>
            {
                ActivitySpinner.IsVisible = false;
            };
        }

        /// <summary>
        /// Spinner visibility doubles as the page's busy state; OnBackButtonPressed ignores presses
        /// while it is true.
        /// </summary>
        protected bool IsActivityIndicatorActive()
        {
            return ActivitySpinner.IsVisible;
        }


		/// <summary>
		/// On the main thread the work is awaited. Otherwise it is posted with
		/// BeginInvokeOnMainThread, and this method returns before the work runs, so awaiting it
		/// does not wait for the work. After success the spinner stays visible unless autoHide is
		/// true; only the error paths below hide it on their own.
		/// </summary>
		public async Task ShowActivityIndicator(Func<Task> a, string alertTitle = null, bool autoHide = false)
		{
			if (ThreadsControl.IsOnMainThread)
			{
                await showActivityIndicator(a, alertTitle);
                if (autoHide)
                {
                    ActivitySpinner.IsVisible = false;
                }
			}
			else
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
                    await showActivityIndicator(a, alertTitle);
					if (autoHide)
					{
						ActivitySpinner.IsVisible = false;
					}
				});
			}
		}

        /// <summary>
        /// The UserException clause comes first so its own title and alignment are used; any other
        /// exception goes through TranslateException. In both cases a non-null alertTitle takes
        /// precedence over the exception's title.
        /// </summary>
        private async Task showActivityIndicator(Func<Task> a, string alertTitle = null)
        {
			try
			{
				ActivitySpinner.IsVisible = true;
				await a();
			}
			catch (UserException ex)
			{
				TorvaNia.Base.Services.Diagnostics.Analytics.LogException(ex);
				ActivitySpinner.IsVisible = false;

				alertTitle = alertTitle ?? ex.Title;
				TextAlignment textAlignment = TextAlignment.Center;

				// Maps -1 to Start, 0 to Center and 1 to End; any other value keeps the Center
				// default. Example: TextAlignment 1 gives a right-aligned message under an OK
				// button.
				switch (ex.TextAlignment)
				{
					case -1:
						textAlignment = TextAlignment.Start;
						break;
					case 0:
						textAlignment = TextAlignment.Center;
						break;
					case 1:
						textAlignment = TextAlignment.End;
						break;
				}
				await ShowAlertAsync(alertTitle, ex.Message, "OK", textAlignment);
			}
			catch (Exception ex)
			{
				TorvaNia.Base.Services.Diagnostics.Analytics.LogException(ex);
                ActivitySpinner.IsVisible = false;
                
                string title = string.Empty;
				string message = string.Empty;
				UserException.TranslateException(ex, out title, out message);

				alertTitle = alertTitle ?? title;

				await ShowAlertAsync(alertTitle, message);
			}
        }

        /// <summary>
        /// Each dialog helper reuses the single DialogPopup, calling Reset before Set, and then
        /// awaits its yes/no answer outside the UI-thread block.
        /// </summary>
        public async Task<bool> ShowDialog(string title, string message, string yesBtnTitle = null, string noBtnTitle = null, TextAlignment textAlign = TextAlignment.Center)
        {
            Label messageLbl = null;
			ThreadsControl.EnsureUIThread(() =>
			{
                DialogPopup.Reset();
                messageLbl = new Label
                {
                    Text = message,
                    Style = Application.Current.Resources["DialogMessageStyle"] as Style,
                    HorizontalTextAlignment = textAlign
                };
                DialogPopup.Set(title, messageLbl, yesBtnTitle, noBtnTitle);
			});

            var answer = await DialogPopup.GetAnswer();
            return answer;
        }

		public async Task<bool> ShowDialog(string title, View messageView, string yesBtnTitle = null, string noBtnTitle = null)
		{
			ThreadsControl.EnsureUIThread(() =>
			{
				DialogPopup.Reset();
                DialogPopup.Set(title, messageView, yesBtnTitle, noBtnTitle);
			});

			var answer = await DialogPopup.GetAnswer();
			return answer;
		}
        public async Task<bool> ShowDialogWithIcon(string title, string message, string imageSource, string yesBtnTitle = null, string noBtnTitle = null)
        {
            Label messageLbl = null;
            ThreadsControl.EnsureUIThread(() =>
            {
                DialogPopup.Reset();
                messageLbl = new Label
                {
                    Text = message,
                    Style = Application.Current.Resources["DialogMessageStyle"] as Style,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                DialogPopup.SetWithIcon(title, messageLbl, imageSource, yesBtnTitle, noBtnTitle);
            });

            var answer = await DialogPopup.GetAnswer();
            return answer;
        }

        public async Task<bool> ShowDialogWithFontIcon(string title, string message, string imageSource, string imageStyle, string yesBtnTitle = null, string noBtnTitle = null)
        {
            Label messageLbl = null;
            ThreadsControl.EnsureUIThread(() =>
            {
                DialogPopup.Reset();
                messageLbl = new Label
                {
                    Text = message,
                    Style = Application.Current.Resources["DialogMessageStyle"] as Style,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                DialogPopup.SetWithFontIcon(title, messageLbl, imageSource, imageStyle, yesBtnTitle, noBtnTitle);
            });

            var answer = await DialogPopup.GetAnswer();
            return answer;
        }

        /// <summary>
        /// Returns 1 for yes, 3 when the answer is no and ThirdButtonWasClicked is true, otherwise
        /// 2. Example: tapping the third button yields false from GetAnswer plus the flag, giving
        /// 3.
        /// </summary>
        public async Task<int> ShowDialogWithThirdButton(string title, View messageView, string thirdButtonTitle, string yesBtnTitle = null, string noBtnTitle = null)
        {
            ThreadsControl.EnsureUIThread(() =>
            {
                DialogPopup.Reset();
                DialogPopup.SetWithThirdButton(title, messageView, thirdButtonTitle, yesBtnTitle, noBtnTitle);   
			});

            if (await DialogPopup.GetAnswer())
            {
                return 1;
            }
            else
            {
                if (DialogPopup.ThirdButtonWasClicked)
                {
                    return 3;
                }
                return 2;
            }
        }

		/// <summary>
		/// Uses the separate PINDialogPopup and returns its integer answer unchanged.
		/// </summary>
		public async Task<int> ShowPINDialog(string title, AccountPatient patient, ValidateInfo pin, TextAlignment textAlign = TextAlignment.Center)
		{
			ThreadsControl.EnsureUIThread(() =>
			{
                PINDialogPopup.Reset();
                PINDialogPopup.Set(title, pin, patient);
			});

            var answer = await PINDialogPopup.GetAnswer();
            return answer;
		}

		/// <summary>
		/// Hands out the shared PIN popup so callers can work with it beyond ShowPINDialog.
		/// </summary>
		public PINDialogView GetPINDialogView()
		{
            return PINDialogPopup;
		}

        /// <summary>
        /// Builds a styled label for the message on the shared AlertPopup; the returned task
        /// completes only after AlertPopup.WaitAnswer does.
        /// </summary>
        public async Task ShowAlert(string title, string message, string okBtnTitle = null, TextAlignment textAlign = TextAlignment.Center)
        {
            await ThreadsControl.EnsureUIThreadAsync(async () =>
            {
                AlertPopup.Reset();
				var messageLbl = new Label
				{
					Text = message,
					Style = Application.Current.Resources["DialogMessageStyle"] as Style,
					HorizontalTextAlignment = textAlign
				};
				AlertPopup.Set(title, messageLbl, okBtnTitle);
                await AlertPopup.WaitAnswer();
            });
        }

		// Async api
		public async Task ShowAlertAsync(string title, string message, string okBtnTitle = null, TextAlignment textAlign = TextAlignment.Center)
		{
			// The message becomes a Label using the DialogMessageStyle resource; the task
			// completes once AlertPopup.WaitAnswer finishes, which lets callers such as the back
			// handlers continue after the alert.
			await ThreadsControl.EnsureUIThreadAsync(async () =>
			{
                AlertPopup.Reset();
				var messageLbl = new Label
				{
					Text = message,
					Style = Application.Current.Resources["DialogMessageStyle"] as Style,
					HorizontalTextAlignment = textAlign
				};
				AlertPopup.Set(title, messageLbl, okBtnTitle);
                await AlertPopup.WaitAnswer();
            });
		}

		/// <summary>
		/// The icon variants always center the message text; there is no alignment parameter here.
		/// </summary>
		public async Task ShowAlertWithIcon(string title, string message, string imageSource, string okBtnTitle = null)
		{
			await ThreadsControl.EnsureUIThreadAsync(async () =>
			{
                AlertPopup.Reset();
				var messageLbl = new Label
				{
					Text = message,
					Style = Application.Current.Resources["DialogMessageStyle"] as Style,
					HorizontalTextAlignment = TextAlignment.Center
				};
                AlertPopup.SetWithIcon(title, messageLbl, imageSource, okBtnTitle);
                await AlertPopup.WaitAnswer();
			});
		}

		public async Task ShowAlertWithFontIcon(string title, string message, string imageSource, string imageStyle, string okBtnTitle = null)
		{
			await ThreadsControl.EnsureUIThreadAsync(async () =>
			{          
                AlertPopup.Reset();
				var messageLbl = new Label
				{
					Text = message,
					Style = Application.Current.Resources["DialogMessageStyle"] as Style,
					HorizontalTextAlignment = TextAlignment.Center
				};
                AlertPopup.SetWithFontIcon(title, messageLbl, imageSource, imageStyle, okBtnTitle);
                await AlertPopup.WaitAnswer();
			});
		}

		/// <summary>
		/// Takes a ready-made view instead of text, so the caller controls the message's styling
		/// and alignment.
		/// </summary>
		public async Task ShowAlertAsync(string title, View messageView, string okBtnTitle = null)
		{
			await ThreadsControl.EnsureUIThreadAsync(async () =>
			{
                AlertPopup.Reset();
                AlertPopup.Set(title, messageView, okBtnTitle);
                await AlertPopup.WaitAnswer();
			});
		}
    }
}
