using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using TorvaNia.Base.Services;
using TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.Models;
using TorvaNia.Base.i18n;
using TorvaNia.Base.UIControls;
using TorvaNia.Configs;
using System.Windows.Input;
using TorvaNia.Base.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.Views.Home
{
    public partial class HomePageC : ContentPage, IHomePage
    {

        public static readonly BindableProperty BannerImagesProperty = BindableProperty.Create(nameof(BannerImages), typeof(HomeBannerItem[]), typeof(HomePageC), new HomeBannerItem[0], BindingMode.OneWay);
        public static readonly BindableProperty ImageHeightProperty = BindableProperty.Create(nameof(ImageHeight), typeof(double), typeof(HomePageC), 150.0, BindingMode.OneWay);
        public static readonly BindableProperty ImageTapCommandProperty = BindableProperty.Create(nameof(ImageTapCommand), typeof(ICommand), typeof(HomePageC), null, BindingMode.OneWay);

        private IMenu SideIMenu;
        private bool Initialized = false;

        private CancelableTimer<Task<bool>> IterateBannerTimer;
        private int bannerItemNum;
        private int bannerCarouselRate = 10;

        public HomeBannerItem[] BannerImages
        {
            get { return (HomeBannerItem[])(GetValue(BannerImagesProperty)); }
            set { SetValue(BannerImagesProperty, value); }
        }

        public double ImageHeight
        {
            get { return (double)(GetValue(ImageHeightProperty)); }
            set { SetValue(ImageHeightProperty, value); }
        }

        public ICommand ImageTapCommand
        {
            get { return (ICommand)(GetValue(ImageTapCommandProperty)); }
            set { SetValue(ImageTapCommandProperty, value); }
        }

        public HomePageC()
        {
            Console.WriteLine("##Home Page C Ctor##");
            InitializeComponent();

            GetBannerImagesView();

            //This command should be run at least once in HomePage  
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            AbsoluteLayout.SetLayoutFlags(titleBarC, AbsoluteLayoutFlags.None);
            AbsoluteLayout.SetLayoutBounds(titleBarC, new Rectangle(0, 0, Screen.Width, Screen.TopAreaHeight));

            AbsoluteLayout.SetLayoutFlags(MainContentWrapper, AbsoluteLayoutFlags.None);
            AbsoluteLayout.SetLayoutBounds(MainContentWrapper,
                new Rectangle(0, Screen.TopAreaHeight, Screen.Width, Screen.Height - Screen.TopAreaHeight));

            Console.WriteLine("##End Home Page C Ctor##");
        }

        public async Task GetBannerImagesView()
        { 
            var model = new BannerCarouselViewModel(false);  
            await model.GetHomeBannerItemList();
            if (model.Pages != null && model.Pages.Count > 0)
            {
                BannerImages = model.Pages.ToArray();
                ImageHeight = Screen.Width * HomeController.BannerRatio;
                ImageTapCommand = ImageClicked;
                BannerImageView.BindingContext = this;
                bannerItemNum = model.Pages.Count;
                IterateBannerTimer = new CancelableTimer<Task<bool>>(bannerCarouselRate, iterateBannerTask);
                IterateBannerTimer.StartTimer();
            }
        }

        async Task<bool> iterateBannerTask()
        {
            BannerImageView.Position = (BannerImageView.Position + 1) % bannerItemNum; ;
            IterateBannerTimer.StartTimer();
            return await Task.FromResult(true);
        }

        public Command ImageClicked
        {
            get 
            {
                return new Command<string>((arg) =>
                {
                    Analytics.LogInfo("Banner_image_clicked", "Banner image clicked");
                    // Empty links, and links that are not absolute URIs, are ignored.
                    if (System.Uri.TryCreate(arg, System.UriKind.Absolute, out var uri))
                    {
                        Browser.OpenAsync(uri, new BrowserLaunchOptions
                        {
                            LaunchMode = BrowserLaunchMode.External
                        });  
                    }
                });
            }
        }   

        protected override void OnAppearing()
        {
            base.OnAppearing();

            //This little trick will make sure this method is only called on first launch.
            //This saves a lot of problem with popped pages.
            if (Initialized)
                return;

            Initialized = true;

            SetupActivityIndicator();

            LoadPage();

            SetUpSideMenu();
        }

        public void LoadPage()
        {
            ActivitySpinner.IsVisible = true;

            StackLayout menu = GenerateMenu();

            MainContent.Children.Add(menu);

            ActivitySpinner.IsVisible = false;
        }

        public void CrashButton_Clicked(object sender, EventArgs e)
        {
            throw new Exception("Try to crash the app");
        }

        public StackLayout GenerateMenu()
        {
            List<AppProcess> items = HomeController.GetHomeMenuItems();

            //Main Layout
            var menu = new StackLayout
            {
                Spacing = 20,
            };

            if (HomeController.CompanyInfo.Pages == null || HomeController.CompanyInfo.Pages.Count == 0)
            {
                menu.Padding = new Thickness(15);
            }
            else
            {
                menu.Padding = new Thickness(15, 0, 15, 15);
            }
            string currentGroup = "";

            List<List<AppProcess>> groups = new List<List<AppProcess>>();

            foreach (AppProcess item in items)
            {
                if (currentGroup != item.HomeGroup)
                {
                    currentGroup = item.HomeGroup;
                    List<AppProcess> newGroup = new List<AppProcess>();
                    newGroup.Add(item);
                    groups.Add(newGroup);
                }
                else
                {
                    groups[groups.Count - 1].Add(item);
                }
            }

            foreach (List<AppProcess> group in groups)
            {
                Frame groupFrame = new Xamarin.Forms.Frame();

                groupFrame.BackgroundColor = Color.White;
                groupFrame.CornerRadius = 5;
                groupFrame.Padding = new Thickness(2, 2, 2, 2);
                groupFrame.Content = GenerateGroup(group);

                menu.Children.Add(groupFrame);
            }

            return menu;
        }

        public StackLayout GenerateGroup(List<AppProcess> items)
        {
            var menuGroup = new StackLayout
            {
                Padding = new Thickness(20, 0, 20, 0),
                BackgroundColor = Color.White
            };


            var menuGroupContainer = new StackLayout
            {
                Spacing = 1,
                BackgroundColor = (Color)Application.Current.Resources["HomeCItemSeparatorColor"]
            };


            if (AppConfigs.ShowHomeGroupLabels)
            {
                menuGroupContainer.Children.Add((GenerateGroupLabel(items[0].HomeGroup)));
            }

            foreach (AppProcess item in items)
            {
                menuGroupContainer.Children.Add(GenerateItem(item));
            }

            menuGroup.Children.Add(menuGroupContainer);

            return menuGroup;
        }

        public View GenerateItem(AppProcess item)
        {
            var homeMenuItem = new Grid();

            // Grid columns definition
            homeMenuItem.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(40, GridUnitType.Absolute)
            });
            homeMenuItem.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            homeMenuItem.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(15, GridUnitType.Absolute)
            });

            // Grid rows definition
            homeMenuItem.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(70, GridUnitType.Absolute)
            });
            homeMenuItem.BackgroundColor = (Color)Application.Current.Resources["HomeCGroupBackgroundColor"];

            string textTItle = "";
            if(!string.IsNullOrEmpty(item.CustomLabel))
            {
                textTItle = item.CustomLabel;
            }else{
                textTItle = AppResources.Get("HomeMenu_" + item.Title);
            }
            //First grid = [0,0]
            var itemIcon = new Label
            {
                Text = item.FontImageSource,
                Style = (Style)Application.Current.Resources["HomeCItemFontIconStyle"],
                Margin = new Thickness(0, 5, 0, 0) // Fine tuned to match design
            };

            homeMenuItem.Children.Add(itemIcon, 0, 0);

            //Second grid right
            var itemContent = new StackLayout()
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            //Content label inside second grid (1,0)
            var itemLabel = new Label
            {
                Text = textTItle,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = (Style)Application.Current.Resources["HomeCItemLabelStyle"]
            };


            itemContent.Children.Add(itemLabel);


            //Content label inside second grid (1,1)
            var itemDescriptionLabel = new Label
            {
                Text = AppResources.Get("HomeMenu_" + item.Title + "_Description"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = (Style)Application.Current.Resources["HomeCItemDescriptionStyle"]
            };


            itemContent.Children.Add(itemDescriptionLabel);

            //Inside the item grid at (1,0)
            homeMenuItem.Children.Add(itemContent, 1, 0);
            
            //Third grid [2,0]
            var itemNextIcon = new Label
            {
                Style = (Style)Application.Current.Resources["MainColorIconStyle"],
                Text = "5",
                FontSize = 30,
                Margin = new Thickness(0, 5, 0, 0) // Fine tuned to match design
            };
            homeMenuItem.Children.Add(itemNextIcon, 2, 0);

            var menuItemTapRecognizer = new TapGestureRecognizer();
            menuItemTapRecognizer.Tapped += async (s, e) =>
            {
                await ItemClicked(item);
            };
            homeMenuItem.GestureRecognizers.Add(menuItemTapRecognizer);

            homeMenuItem.SetValue(AutomationProperties.NameProperty, textTItle);
            homeMenuItem.SetValue(AutomationProperties.HelpTextProperty, itemDescriptionLabel.Text);
            homeMenuItem.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);


            return homeMenuItem;
        }

        public View GenerateGroupLabel(string groupText)
        {
            var GroupContainer = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = (Color)Application.Current.Resources["HomeCGroupBackgroundColor"],
                HeightRequest = 50,

            };
            var label = new Label()
            {
                
                Text = AppResources.Get("HomeMenu_Group_" + groupText),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = (Style)Application.Current.Resources["HomeCGroupLabelStyle"]
            };
            GroupContainer.SetValue(AutomationProperties.NameProperty, label.Text);
            GroupContainer.SetValue(AutomationProperties.HelpTextProperty, label.Text);
            GroupContainer.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            GroupContainer.Children.Add(label);

            return GroupContainer;
        }

        protected sealed override bool OnBackButtonPressed()
        {
            //Block back button in homepage
            return true;
        }

        public async void CleanUp()
        {
            ActivitySpinner.IsVisible = false;
            await SideIMenu.HideMenu(NavController.IsAtHome);
            SideIMenu.UpdateLoggedInStatus();
        }

        public async Task ItemClicked(AppProcess item)
        {
            Console.WriteLine("HomePage item clicked: " + item.Title);
            Analytics.LogInfo("HomePage_Clicked", $"Home Page menu {item.Title} clicked");

            if(NavController.IsShowActivityIndicatorProcess(item.ActionType))
            {
                await ShowActivityIndicator(async () => 
                {
                    await NavController.StartAProcess(item);
                });
            }else
            {
                await NavController.StartAProcess(item);
            }
        }

        public void SetUpSideMenu()
        {
            SideIMenu = HomeController.GetSideMenu();

            SideIMenu.FinishedHide += (object sender, AnimateMenuEventArgs e) =>
            {
                SideMenu.IsVisible = false;
            };

            SideIMenu.BeginShow += (object sender, AnimateMenuEventArgs e) =>
            {
                SideMenu.IsVisible = true;
            };

            SideIMenu.BeginShow += TransitionMenu;
            SideIMenu.BeginHide += TransitionMenu;

            SideMenu.Content = (View)SideIMenu;

            var sideMenuShowRecognizer = new TapGestureRecognizer();
            sideMenuShowRecognizer.Tapped += async (s, e) =>
            {
                if (SideIMenu.GetIsBusy())
                    return;

                if (SideMenu.IsVisible)
                    await SideIMenu.HideMenu(true);
                else
                    await SideIMenu.ShowMenu();
            };
            Xamarin.Forms.View parent = (Xamarin.Forms.View)titleBarC.TitleBarRightArea.Parent;
            parent.GestureRecognizers.Add(sideMenuShowRecognizer);

            parent.SetValue(AutomationProperties.NameProperty, "menu list button");
            parent.SetValue(AutomationProperties.HelpTextProperty, "menu list button");
            parent.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
        }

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

        private void SetupActivityIndicator()
        {
            AlertPopup.AlertShowed += (source, args) =>
            {
                hideActivityIndicator();
            };

            DialogPopup.DialogShowed += (source, args) =>
            {
                hideActivityIndicator();
            };
        }

        private void showActivityIndicator()
        {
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

        public async Task ShowActivityIndicator(Func<Task> a, string alertTitle = null)
        {
            if(ThreadsControl.IsOnMainThread)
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

        private async Task showActivityIndicator(Func<Task> a, string alertTitle = null)
        {
            try
            {
                showActivityIndicator();

                await a();

            }
            catch (UserException ex)
            {
                Analytics.LogException(ex);

                hideActivityIndicator();

                alertTitle = alertTitle ?? ex.Title;
                await ShowAlert(alertTitle, ex.Message, null);
            }
            catch (Exception ex)
            {
                Analytics.LogException(ex);

                hideActivityIndicator();
                UserException.TranslateException(ex, out string title, out string message);
                alertTitle = alertTitle ?? title;
                await ShowAlert(alertTitle, message, null);
            }
        }

        #region Dialog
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
            });
            bool answer = await DialogPopup.GetAnswer();

            return answer;
        }

        public async Task<bool> ShowDialog(string title, View messageView, string yesBtnTitle = null, string noBtnTitle = null)
        {
           
            ThreadsControl.EnsureUIThread(() =>
            {
                DialogPopup.Reset();
                DialogPopup.Set(title, messageView, yesBtnTitle, noBtnTitle);

            });
            bool answer = await DialogPopup.GetAnswer();

            return answer;
        }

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
            });
            bool answer = await DialogPopup.GetAnswer();

            return answer;
        }

        public async Task<int> ShowAppRateDialog()
        {

            ThreadsControl.EnsureUIThread(() =>
            {
                    RateAppPopup.Set();
            });
            int result = await RateAppPopup.GetAnswer();

            return result;
        }

        #endregion

        #region Alert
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

        public async Task ShowAlert(string title, View messageView, string okBtnTitle = null)
        {

            ThreadsControl.EnsureUIThread(() =>
            {
                AlertPopup.Reset();
                AlertPopup.Set(title, messageView, okBtnTitle);

            });

            await AlertPopup.WaitAnswer();
        }
        #endregion

    }
}
