/*
 * Builds a bottom bar of two side-by-side buttons under a thin divider line, and turns their
 * clicks into this view's own LeftButtonClicked and RightButtonClicked events. Nothing is built
 * until LoadButtonsView runs, either from the model constructor or through a later call after the
 * parameterless one. Each call rebuilds the grid, buttons and click handlers and replaces Content,
 * reading colors and a style from application resources.
 */
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;

using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BottomButtonsView : ContentView
    {
        #region - View Properties -
        /// <summary>
        /// Null until LoadButtonsView runs, then a new Button on each call.
        /// </summary>
        public Button LeftButton { get; set; }
        public Button RightButton { get; set; }
        /// <summary>
        /// Kept from the last LoadButtonsView call, which reads the button texts from it.
        /// </summary>
        TabbedButtonsModel ButtonsInfo;
        /// <summary>
        /// Zero until LoadButtonsView sets it to the grid's total row height.
        /// </summary>
        public double ViewHeight { get; set; }
        #endregion
        /// <summary>
        /// Leaves Content as InitializeComponent sets it, so LoadButtonsView must be called before
        /// the buttons exist.
        /// </summary>
        public BottomButtonsView()
        {
            InitializeComponent();
        }

        public BottomButtonsView(TabbedButtonsModel buttonsInfo)
        {
            InitializeComponent();
            LoadButtonsView(buttonsInfo);
        }


        #region - Events -

        /// <summary>
        /// Each column is half of Screen.Width, rounded with Math.Round: for a width of 375, 187.5
        /// rounds to the even 188, so the two columns total 376.
        /// </summary>
        public void LoadButtonsView(TabbedButtonsModel buttonsInfo)
        {
            ButtonsInfo = buttonsInfo;

            //  Set the Width of each button in equal widths
            double ButtonWidth = Math.Round(Screen.Width / 2);

            //  Create the Grid to hold the two buttons and dividing lines
            Grid grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(ButtonWidth, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(ButtonWidth, GridUnitType.Absolute) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) },
                },
                BackgroundColor = Color.White
            };

            // This is the sum of the two rows, 1 for the divider plus 60 for the buttons. It only
            // matches the drawn height because row spacing is zeroed next.
            ViewHeight = 61;

            grid.RowSpacing = 0;
            grid.ColumnSpacing = 0;
            //  Add a line that spans the width at the top of the two buttons
            var topLine = new BoxView
            {
                BackgroundColor = (Color)Application.Current.Resources["TabButtonOnColor"],
                HeightRequest = 1
            };
            grid.Children.Add(topLine, 0, 0);
            // The line is placed in column 0 and then spans both columns, so it runs the full grid
            // width.
            Grid.SetColumnSpan(topLine, 2);


            // The left button uses the off colors and the right one the on colors. These locally
            // set values take precedence over any matching setters in BaseButton.
            LeftButton = new Button()
            {
                Text = ButtonsInfo.Button1Text,
                FontAttributes = FontAttributes.Bold,
                CornerRadius = 25,
                TextColor = (Color)Application.Current.Resources["TabButtonLabelOffColor"],
                BackgroundColor = (Color)Application.Current.Resources["TabButtonOffColor"],
                BorderColor = (Color)Application.Current.Resources["TabButtonOnColor"],
                WidthRequest = ButtonWidth,
                Margin = new Thickness(5, 5, 5, 5),
                Style = (Style)Application.Current.Resources["BaseButton"]
            };
            grid.Children.Add(LeftButton, 0, 1);

            RightButton = new Button()
            {
                Text = ButtonsInfo.Button2Text,
                FontAttributes = FontAttributes.Bold,
                CornerRadius = 25,
                TextColor = (Color)Application.Current.Resources["TabButtonLabelOnColor"],
                BackgroundColor = (Color)Application.Current.Resources["TabButtonOnColor"],
                BorderColor = (Color)Application.Current.Resources["TabButtonOnColor"],
                WidthRequest = ButtonWidth,
                Margin = new Thickness(5, 5, 5, 5),
                Style = (Style)Application.Current.Resources["BaseButton"]
            };
            grid.Children.Add(RightButton, 1, 1);

            // Subscribers to the view's events receive this view as source, not the Button that
            // was clicked.
            LeftButton.Clicked += (s, e) => { OnLeftButtonClicked(); };
            RightButton.Clicked += (s, e) => { OnRightButtonClicked(); };



            Content = grid;
        }

        public delegate void RightButtonClickedEventHandler(object source, EventArgs args);
        public event RightButtonClickedEventHandler RightButtonClicked;
        protected virtual void OnRightButtonClicked()
        {
            // With no subscribers, the null-conditional call does nothing.
            RightButtonClicked?.Invoke(this, EventArgs.Empty);
        }

        public delegate void LeftButtonClickedEventHandler(object source, EventArgs args);
        public event LeftButtonClickedEventHandler LeftButtonClicked;
        protected virtual void OnLeftButtonClicked()
        {
            LeftButtonClicked?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
