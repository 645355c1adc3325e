/*
 * Shows the review step of a refill request held in a RefillModel and sends the user either back
 * to an earlier step or onward. Each edit handler clears the IsFinished flag for one step along
 * with IsFinishedReview. It then awaits RefillController.GetNextPage with the updated model and
 * switches to the returned page, all inside an activity indicator. Continue_Clicked instead marks
 * the review as finished before asking for the next page. The page itself is the binding context,
 * and RxListView and EditButtonLayout build new views each time they are read.
 */
using TorvaNia.Base.Models;
using Xamarin.Forms;

namespace TorvaNia.Base.Views
{
    public partial class RefillReview : BasePage
    {
        public RefillModel Data { get; set; }
        /// <summary>
        /// Identifies this page to RefillController.BackBtnClicked when the back action runs.
        /// </summary>
        Controllers.RefillPages PageID = Controllers.RefillPages.Review;
        public bool DisplayRefillPickupTime { get; set; }
        public RxNumberInfo[] TempRxNumbers { get; set; }
        public string ContactLabel { get; set; }

        public RefillReview(RefillModel data)
        {
            Data = data;
            // The pickup time row is shown only when the feature is enabled and the refill is not
            // treated as a transfer.
            DisplayRefillPickupTime = Services.Features.IsEnableRefillPickupTime && !Data.bTreatAsTransfer;
            // The config setting picks which localized label is used. The same string is also
            // passed as the activity indicator text in ContactInfoReview_Clicked.
            ContactLabel = Configs.AppConfigs.EnableFirstNameForRefill ? i18n.AppResources.Get("RefillReview_ContactLabelFull") : i18n.AppResources.Get("RefillReview_ContactLabel");
            // The binding context is assigned before InitializeComponent, after Data,
            // DisplayRefillPickupTime and ContactLabel have already been set.
            Content.BindingContext = this;
            InitializeComponent();
            TitleBar.TitleBarText = i18n.AppResources.Get("RefillReview_Title");
        }

        /// <summary>
        /// This returns a ScrollView which is the RxNumber viewing pane
        /// when the user cliks on the edit button for the Rx Numbers
        /// </summary>
        public ScrollView RxListView
        {
            // Every read builds a new view tree from the current Data.RxNumbers. With three Rx
            // numbers, for example, rxView holds three grid rows plus one trailing BoxView.
            get
            {
                // Spacing of 1 over the separator-coloured background lets that colour show
                // through the one-unit gaps, which gives divider lines between the rows.
                var rxView = new StackLayout()
                {
                    Spacing = 1,
                    BackgroundColor = (Color)Application.Current.Resources["FormSeparatorColor"],
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill,
                };

                foreach (var item in Data.RxNumbers)
                {
                    // Each row is a one-row grid with a star-width column for the number and a
                    // 30-unit column. Only column 0 is filled here.
                    var grid = new Grid()
                    {
                        ColumnDefinitions = {
                            new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                            new ColumnDefinition{ Width = new GridLength(30, GridUnitType.Absolute)},
                        },
                        RowDefinitions =
                        {
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                        },
                        BackgroundColor = (Color)Application.Current.Resources["FormBackgroundColor"],
                        Padding = 10
                    };

                    var rxNum = new Label()
                    {
                        Text = item.RxNumber,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.Start,
                        Style = (Style)Application.Current.Resources["BaseLabel"]
                    };
                    grid.Children.Add(rxNum, 0, 0);

                    rxView.Children.Add(grid);
                }

                // The one-unit box in the form background colour is added after all the rows, so
                // it closes the list even when RxNumbers is empty.
                rxView.Children.Add(new BoxView()
                {
                    HeightRequest = 1,
                    BackgroundColor = (Color)Application.Current.Resources["FormBackgroundColor"],
                });

                var scrollView = new ScrollView()
                {
                    Content = rxView
                };
                return scrollView;
            }
        }

        public StackLayout EditButtonLayout
        {
            get
            {
                var returnStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    HeightRequest = 50,
                    WidthRequest = 44,
                };

                // The inner stack holds the icon label above the localized edit text, and the
                // outer stack fixes the touch area at 44 by 50.
                var editStackLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };

                var editIconLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["ReviewPage_EditIconStyle"],
                    Text = "L",
                };

                var editLabel = new Label
                {
                    Text = i18n.AppResources.Get("Btn_Edit"),
                    Margin = new Thickness(0, -10, 0, 0),
                    Style = (Style)Application.Current.Resources["EditInfo"],
                };

                returnStack.Children.Add(editStackLayout);
                editStackLayout.Children.Add(editIconLabel);
                editStackLayout.Children.Add(editLabel);
                
                // Name and help text are both set to the edit text, and the stack is placed in the
                // accessible tree, so assistive tools see the whole stack as one element.
                returnStack.SetValue(AutomationProperties.NameProperty, editLabel.Text);
                returnStack.SetValue(AutomationProperties.HelpTextProperty, editLabel.Text);
                returnStack.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

                return returnStack;
            }
        }

        /// <summary>
        /// When the user selects to change the pharmacy
        /// </summary>
        async void StoreReview_Clicked(object s, System.EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                Data.IsFinishedSelectStore = false;
                Data.IsFinishedReview = false;
                // Clearing both flags before GetNextPage means the controller receives a model
                // with store selection and review marked unfinished. The false argument differs
                // from the true used by Continue_Clicked.
                Controllers.NavController.SwitchPage(await Controllers.RefillController.GetNextPage(Data), false, 1);
            },
            i18n.AppResources.Get("RefillReview_StoreLabel"));
        }

        async void ContactInfoReview_Clicked(object s, System.EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                // Same pattern as the store handler, but it reopens the contact step.
                Data.IsFinishedContact = false;
                Data.IsFinishedReview = false;
                Controllers.NavController.SwitchPage(await Controllers.RefillController.GetNextPage(Data), false, 1);
            },
            ContactLabel);
        }

        /// <summary>
        /// When the user selects to change the Rx numbers
        /// </summary>
        async void RxReview_Clicked(object s, System.EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                // Called directly by the edit button and also from RxButton_Clicked after the list
                // dialog.
                Data.IsFinishedRxNumber = false;
                Data.IsFinishedReview = false;
                Controllers.NavController.SwitchPage(await Controllers.RefillController.GetNextPage(Data), false, 1);
            },
            i18n.AppResources.Get("RefillReview_RxLabel"));
        }

        /// <summary>
        /// When the user selected the view list to edit their
        /// existing RxNumbers
        /// </summary>
        async void RxButton_Clicked(object sender, System.EventArgs e)
        {
            // The dialog shows the list built by RxListView. A true result leads into the same Rx
            // edit path as RxReview_Clicked.
            var change = await ShowDialog(i18n.AppResources.Get("RefillReview_RxLabel"), RxListView, i18n.AppResources.Get("Btn_Edit"), i18n.AppResources.Get("Btn_Cancel"));
            if (change)
            {
                // The null sender and null args are harmless, because RxReview_Clicked reads
                // neither of them.
                RxReview_Clicked(null, null);
            }
        }

        /// <summary>
        /// When the user is shown the autofill explanation
        /// prompt within the review page
        /// </summary>
        async void AutofillClicked(object s, System.EventArgs e)
        {
            // The two instruction strings are joined with a blank line between them and shown
            // centred.
            await ShowAlert(i18n.AppResources.Get("PrescriptionItem_AutofillLabel"), $"{i18n.AppResources.Get("RefillAutofill_Instruction1")}\n\n{i18n.AppResources.Get("RefillAutofill_Instruction2")}", null, TextAlignment.Center);
        }

        async void PickupReview_Clicked(object s, System.EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                // The pickup step is reopened here, whether or not DisplayRefillPickupTime is set.
                Data.IsFinishedPickupTime = false;
                Data.IsFinishedReview = false;
                Controllers.NavController.SwitchPage(await Controllers.RefillController.GetNextPage(Data), false, 1);
            },
            i18n.AppResources.Get("RefillReview_PickupLabel"));
        }

        /// <summary>
        /// When the user selects to confirm and submit the
        /// review page
        /// </summary>
        async void Continue_Clicked(object sender, System.EventArgs e)
        {
            await ShowActivityIndicator(async () =>
            {
                // This is the only handler that sets IsFinishedReview to true, so GetNextPage sees
                // the review as done. SwitchPage is called with true here, while every edit
                // handler passes false.
                Data.IsFinishedReview = true;
                var page = await Controllers.RefillController.GetNextPage(Data);
                Controllers.NavController.SwitchPage(page, true, 1);
            },
            i18n.AppResources.Get("RefillReview_AlertTitle"));
        }

        void Cancel_Clicked(object sender, System.EventArgs e)
        {
            // Leaves the flow without changing any flag on Data.
            Controllers.NavController.GoHome();
        }

        protected override async System.Threading.Tasks.Task<bool> OnBackActionAsync()
        {
            await ShowActivityIndicator(async () =>
            {
                // PageID tells the controller which refill page the back action came from.
                await Controllers.RefillController.BackBtnClicked(PageID, Data);
            });
            // True is returned once BackBtnClicked has finished, whatever that call did.
            return true;
        }
    }
}
