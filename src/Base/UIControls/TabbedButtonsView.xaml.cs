/*
 * Builds a two-button tab bar in code. LoadButtonsView replaces the placeholder content with a
 * grid of two equal fixed-width columns, a 1-unit row and a 60-unit row. BuildTabButton fills each
 * Frame with a tappable StackLayout holding an icon label and a text label. The left button starts
 * in the "On" colors and the right in "Off". Each tap handler recolors both buttons so the tapped
 * one shows On, then raises Button1Clicked or Button2Clicked. LoadButtonsView must run before any
 * tap can occur, because the controls and handlers are created there.
 */
using TorvaNia.Base.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaNia.Base.UIControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabbedButtonsView : ContentView
    {
        /// <summary>
        /// Created in LoadButtonsView and captured by both tap handlers, which recolor them on
        /// every tap.
        /// </summary>
        StackLayout ButtonLeft, ButtonRight;
        Label ButtonLeftFontImage, ButtonRightFontImage;
        Label ButtonLeftText, ButtonRightText;
        Frame ButtonLeftFrame, ButtonRightFrame;

        /// <summary>
        /// Read only within LoadButtonsView for the icon glyphs and button texts.
        /// </summary>
        TabbedButtonsModel ButtonsInfo;

        /// <summary>
        /// Resource keys for colors; BuildTabButton builds the same key strings by interpolation,
        /// so renaming a key here also needs a change there.
        /// </summary>
        const string ON_COLOR_LABEL = "TabButtonLabelOnColor";
        const string OFF_COLOR_LABEL = "TabButtonLabelOffColor";

        const string ON_COLOR = "TabButtonOnColor";
        const string OFF_COLOR = "TabButtonOffColor";


        /// <summary>
        /// Set to 61 by LoadButtonsView, the sum of the 1-unit and 60-unit rows; this class never
        /// reads it.
        /// </summary>
        public double ViewHeight { get; set; }

        public TabbedButtonsView()
        {
            // Placeholder shown until LoadButtonsView sets the real grid.
            Content = new BoxView();
        }

        public void LoadButtonsView(TabbedButtonsModel buttonsInfo)
        {
            ButtonsInfo = buttonsInfo;
            // Math.Round uses banker's rounding by default: a width of 361 gives 180.5, which
            // rounds to 180, so each column is 180 units.
            var halfSize = Math.Round((Services.Screen.Width) / 2);

            Grid Contenedor = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(halfSize, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(halfSize, GridUnitType.Absolute) }
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Absolute)},
                    new RowDefinition{ Height = new GridLength(60, GridUnitType.Absolute)}
                },
                BackgroundColor = Color.White
            };
            this.ViewHeight = 61;
            // Zero spacing keeps the two columns at exactly twice halfSize and lets the rows meet
            // with no gap.
            Contenedor.RowSpacing = Contenedor.ColumnSpacing = 0;

            BoxView linea = new BoxView
            {
                BackgroundColor = (Color)Application.Current.Resources[ON_COLOR_LABEL],
            };

            // Arguments are left 0, right 2, top 1, bottom 2, so it spans both columns of the
            // 60-unit row. The frames added later to that row are drawn over it.
            Contenedor.Children.Add(linea, 0, 2, 1, 2);

            // Starts with the On label color to match the left button being built with isOn true.
            ButtonLeftFontImage = new Label
            {
                Style = (Style)Application.Current.Resources["TabBarIconStyle"],
                Text = buttonsInfo.Button1FontLogo,
                TextColor = (Color)Application.Current.Resources[ON_COLOR_LABEL],
                Margin = new Thickness(0, 5, 0, 0),
            };

            ButtonRightFontImage = new Label
            {
                Style = (Style)Application.Current.Resources["TabBarIconStyle"],
                Text = buttonsInfo.Button2FontLogo,
                TextColor = (Color)Application.Current.Resources[OFF_COLOR_LABEL],
                Margin = new Thickness(0, 5, 0, 0),
            };

            ButtonLeft = new StackLayout();
            ButtonRight = new StackLayout();

            ButtonLeftText = new Label();
            ButtonRightText = new Label();

            ButtonLeftFrame = new Frame();
            ButtonRightFrame = new Frame();

            // The left button starts selected and the right one starts unselected; the tap
            // handlers keep this state afterwards.
            BuildTabButton(halfSize, ButtonLeft, ButtonLeftFontImage, ButtonLeftText, ButtonLeftFrame, ButtonsInfo.Button1Text, true);
            BuildTabButton(halfSize, ButtonRight, ButtonRightFontImage, ButtonRightText, ButtonRightFrame, ButtonsInfo.Button2Text, false);

            Contenedor.Children.Add(ButtonLeftFrame, 0, 1);
            Contenedor.Children.Add(ButtonRightFrame, 1, 1);


            // Attached to the inner StackLayout rather than the Frame, so only taps inside the
            // 2-unit frame padding register.
            TapGestureRecognizer TAPButtonLeft = new TapGestureRecognizer();
            TAPButtonLeft.Tapped += (s, e) =>
            {
                ButtonLeftFontImage.TextColor = (Color)Application.Current.Resources[ON_COLOR_LABEL];
                ButtonLeftText.TextColor = (Color)Application.Current.Resources[ON_COLOR_LABEL];
                ButtonLeft.BackgroundColor = (Color)Application.Current.Resources[ON_COLOR];
                ButtonLeftFrame.BackgroundColor = (Color)Application.Current.Resources[ON_COLOR];
                ButtonLeftFrame.BorderColor = (Color)Application.Current.Resources[ON_COLOR];

                ButtonRightFontImage.TextColor = (Color)Application.Current.Resources[OFF_COLOR_LABEL];
                ButtonRightText.TextColor = (Color)Application.Current.Resources[OFF_COLOR_LABEL];
                ButtonRight.BackgroundColor = (Color)Application.Current.Resources[OFF_COLOR];
                ButtonRightFrame.BackgroundColor = (Color)Application.Current.Resources[OFF_COLOR];
                // Border stays the On color in both states, matching BuildTabButton, so only the
                // fill and text colors show the selection.
                ButtonRightFrame.BorderColor = (Color)Application.Current.Resources[ON_COLOR];

                // Raised after recoloring, and raised again even if the left button was already
                // selected.
                OnButton1Clicked();
            };
            ButtonLeft.GestureRecognizers.Add(TAPButtonLeft);

            TapGestureRecognizer TAPButtonRight = new TapGestureRecognizer();
            TAPButtonRight.Tapped += (s, e) =>
            {
                ButtonRightFontImage.TextColor = (Color)Application.Current.Resources[ON_COLOR_LABEL];
                ButtonRightText.TextColor = (Color)Application.Current.Resources[ON_COLOR_LABEL];
                ButtonRight.BackgroundColor = (Color)Application.Current.Resources[ON_COLOR];
                ButtonRightFrame.BackgroundColor = (Color)Application.Current.Resources[ON_COLOR];
                ButtonRightFrame.BorderColor = (Color)Application.Current.Resources[ON_COLOR];

                ButtonLeftFontImage.TextColor = (Color)Application.Current.Resources[OFF_COLOR_LABEL];
                ButtonLeftText.TextColor = (Color)Application.Current.Resources[OFF_COLOR_LABEL];
                ButtonLeft.BackgroundColor = (Color)Application.Current.Resources[OFF_COLOR];
                ButtonLeftFrame.BackgroundColor = (Color)Application.Current.Resources[OFF_COLOR];
                ButtonLeftFrame.BorderColor = (Color)Application.Current.Resources[ON_COLOR];

                OnButton2Clicked();
            };
            ButtonRight.GestureRecognizers.Add(TAPButtonRight);

            // Content is swapped only after the whole grid and its handlers are built.
            Content = Contenedor;
        }

        void BuildTabButton(double buttonWidth, StackLayout ButtonLayout, Label ButtonImage, Label ButtonLabel, Frame ButtonFrame, string buttonText, bool isOn)
        {

            // With isOn true the keys become "TabButtonOnColor" and "TabButtonLabelOnColor", the
            // same strings as ON_COLOR and ON_COLOR_LABEL.
            var tabStatus = (isOn) ? "On" : "Off";
            var buttonColor = $"TabButton{tabStatus}Color";
            var labelColor = $"TabButtonLabel{tabStatus}Color";

            // Border uses the On color whatever isOn is.
            ButtonFrame.BorderColor = (Color)Application.Current.Resources[ON_COLOR];
            ButtonFrame.BackgroundColor = (Color)Application.Current.Resources[buttonColor];

            // A padding of 2 leaves a 2-unit strip of the frame's own background and border around
            // the layout.
            ButtonFrame.Padding = new Thickness(2);
            ButtonFrame.CornerRadius = 0;
            ButtonFrame.HasShadow = false;

            ButtonLayout.HorizontalOptions = LayoutOptions.Fill;
            ButtonLayout.VerticalOptions = LayoutOptions.Fill;
            ButtonLayout.BackgroundColor = (Color)Application.Current.Resources[buttonColor];

            ButtonLayout.WidthRequest = buttonWidth;
            // Screen readers announce the button by its visible text and treat the layout as an
            // accessible element.
            ButtonLayout.SetValue(AutomationProperties.NameProperty, buttonText);
            ButtonLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            ButtonFrame.Content = ButtonLayout;
            ButtonFrame.RaiseChild(ButtonLayout);

            // Inner horizontal row that centers the icon and text, 10 units apart, inside the
            // full-width layout.
            StackLayout stackRelative = new StackLayout
            {
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            ButtonLayout.Children.Add(stackRelative);
            stackRelative.Children.Add(ButtonImage);

            ButtonLabel.Text = buttonText;
            ButtonLabel.VerticalOptions = LayoutOptions.Center;
            ButtonLabel.TextColor = (Color)Application.Current.Resources[labelColor];
            ButtonLabel.Style = (Style)Application.Current.Resources["BaseLabel"];

            stackRelative.Children.Add(ButtonLabel);
        }

        public event Button2ClickedEventHandler Button2Clicked;
        public delegate void Button2ClickedEventHandler(object source, EventArgs args);
        /// <summary>
        /// Protected virtual so subclasses can change how the event is raised; with no subscribers
        /// the null-conditional call does nothing.
        /// </summary>
        protected virtual void OnButton2Clicked()
        {
            Button2Clicked?.Invoke(this, EventArgs.Empty);
        }

        public event Button1ClickedEventHandler Button1Clicked;
        public delegate void Button1ClickedEventHandler(object source, EventArgs args);
        protected virtual void OnButton1Clicked()
        {
            Button1Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
