/*
 * Shows a single modal-style alert with a title, a caller-supplied message view, an optional image
 * or font icon and one confirm button. Each Set variant first calls Reset, fills the controls,
 * makes the view visible and raises AlertShowed. A caller then awaits WaitAnswer, which finishes
 * once the button is tapped and hides the view again. The completion source shared by Reset,
 * WaitAnswer and Ok_Clicked links the button tap to the waiting caller.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using TorvaNia.Base.Services;

namespace TorvaNia.Base.UIControls
{
    public partial class AlertView : ContentView
    {
        /// <summary>
        /// Completed by Ok_Clicked and awaited by WaitAnswer; Reset swaps in a new one for every
        /// alert.
        /// </summary>
        TaskCompletionSource<bool> WaitAnswerSource = new TaskCompletionSource<bool>();

        public AlertView()
        {
            InitializeComponent();

            // Margins are set in code after InitializeComponent, once the named controls exist.
            DialogTitle.Margin = new Thickness(0, 10, 0, 20);
            OkBtn.Margin = new Thickness(30, 40, 30, 0);
            DialogMessageView.Margin = new Thickness(0, 20, 0, 0);
        }

        public void Set(string title, View messageView, string okBtnTitle = null)
        {
            // Reset runs first so this alert gets an unanswered completion source and no icon left
            // over from before.
            Reset();

            DialogTitle.Text = title;

            DialogMessageView.Content = messageView;

            // A null or empty button title falls back to "OK".
            if (!String.IsNullOrEmpty(okBtnTitle))
            {
                OkBtn.Text = okBtnTitle;
            }
            else
            {
                OkBtn.Text = "OK";
            }

            this.IsVisible = true;

            OnAlertShowed();
        }

        public void SetWithIcon(string title, View messageView, string imageSource, string okBtnTitle = null)
        {
            Reset();

            DialogTitle.Text = title;

            DialogMessageView.Content = messageView;

            DialogIcon.Source = imageSource;
            DialogIcon.IsVisible = true;
            // The image is shown at a fixed height of 50.
            DialogIcon.HeightRequest = 50;

            if (!String.IsNullOrEmpty(okBtnTitle))
            {
                OkBtn.Text = okBtnTitle;
            }
            else
            {
                OkBtn.Text = "OK";
            }

            this.IsVisible = true;

            OnAlertShowed();
        }

        public void SetWithFontIcon(string title, View messageView, string fontIconSource, string fontIconStyle, string okBtnTitle = null)
        {
            Reset();

            DialogTitle.Text = title;

            DialogMessageView.Content = messageView;

            // fontIconStyle is a key into the application resources and must name a Style.
            DialogFontIcon.Style = (Style)Application.Current.Resources[fontIconStyle];
            DialogFontIcon.Text = fontIconSource;
            DialogFontIcon.IsVisible = true;
            DialogFontIcon.HeightRequest = 50;
            DialogFontIcon.SetValue(AutomationProperties.NameProperty, "Dialog icon");
            DialogFontIcon.SetValue(AutomationProperties.HelpTextProperty, "Dialog icon");
            DialogFontIcon.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            if (!String.IsNullOrEmpty(okBtnTitle))
            {
                OkBtn.Text = okBtnTitle;
            }
            else
            {
                OkBtn.Text = "OK";
            }

            this.IsVisible = true;

            OnAlertShowed();
        }

        public void Reset()
        {
            // A completed TaskCompletionSource cannot be completed again, so each alert needs a
            // new one.
            WaitAnswerSource = new TaskCompletionSource<bool>();
            // The icons of an earlier alert are hidden; the SetWith* calls show their own.
            DialogIcon.IsVisible = false;
            DialogFontIcon.IsVisible = false;
        }

        public async Task WaitAnswer()
        {
            // Resumes only after the button is tapped; hiding is sent to the UI thread because the
            // continuation may not run there.
            await WaitAnswerSource.Task;

            ThreadsControl.EnsureUIThread(() =>
            {
                this.IsVisible = false;
            });
        }

        void Ok_Clicked(object sender, EventArgs e)
        {
            // TrySetResult makes repeated taps harmless: only the first one completes the wait.
            WaitAnswerSource.TrySetResult(true);
        }

        #region Custom Events
        public delegate void AlertShowedEventHandler(object source, EventArgs args);
        public event AlertShowedEventHandler AlertShowed;

        /// <summary>
        /// Raised after the view has been made visible.
        /// </summary>
        protected virtual void OnAlertShowed()
        {
            if (AlertShowed != null)
                AlertShowed(this, EventArgs.Empty);
        }
        #endregion
    }
}
