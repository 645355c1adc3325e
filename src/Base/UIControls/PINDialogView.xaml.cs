using TorvaNia.Base.Services;
using TorvaNia.RxWebApi;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading;
using TorvaNia.Base.i18n;

namespace TorvaNia.Base.UIControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PINDialogView : ContentView
    {
        public delegate void DialogShowedEventHandler(object source, EventArgs args);
        public event DialogShowedEventHandler DialogShowed;

        protected Entry IdNumber;
        public ValidateInfo Pin { get; set; }
        public AccountPatient Patient { get; set; }
        public bool ShowCheckbox { get; set; }
        private int? Answer = 0;

        public PINDialogView()
        {
            InitializeComponent();

            PINDialogTitle.Margin = new Thickness(0, 10, 0, 20);
            PINDialogButtons.Margin = new Thickness(0, 40, 0, 0);
        }

        public void Set(string title, ValidateInfo pin, AccountPatient patient)
        {
            // Answer must go back to 0 before each showing, or GetAnswer would return the previous
            // click at once.
            Answer = 0;
            PINDialogTitle.Text = title;
            Pin = pin;
            Patient = patient;

            // The SMS opt-in controls are hidden and unticked first, then shown only for a patient
            // who may opt in.
            ShowCheckbox = Pin.isShowSMSCheckbox;
            smsCheckBox.Checked = false;
            smsCheckBox.IsVisible = false;
            smsCheckBoxLabel.IsVisible = false;
            if (Pin.isShowSMSCheckbox)
            {
                smsCheckBox.IsVisible = true;
                smsCheckBoxLabel.IsVisible = true;

            }
            SetupIdNumber();

			// Visibility is changed on the UI thread because Set may be called from elsewhere.
			ThreadsControl.EnsureUIThread(delegate
			{
				this.IsVisible = true;
			});
            // Subscribers are notified after the show is requested, not after it is drawn.
            this.OnDialogShowed();
        }

        /// <summary>
        /// Initialize the Entry PIN Number
        /// </summary>
        private void SetupIdNumber()
        {
            int padding = 10;
            PINIdNumberFrame.Padding = padding;
            // The entry carries the padding itself, so the frame's padding is set back to zero.
            IdNumber = new EntryWithPadding(-1, padding, -1, 0);
            PINIdNumberFrame.Padding = 0;
            IdNumber.Keyboard = Keyboard.Numeric;
            IdNumber.FontSize = 48;
            IdNumber.HorizontalTextAlignment = TextAlignment.Center;
            IdNumber.IsSpellCheckEnabled = false;
            IdNumber.IsTextPredictionEnabled = false;
            IdNumber.SetValue(Xamarin.Forms.AutomationProperties.IsInAccessibleTreeProperty, true);
            IdNumber.SetValue(Xamarin.Forms.AutomationProperties.NameProperty, AppResources.Get("Account_PINNumber"));
            IdNumber.MaxLength = 10;
            IdNumber.TextChanged += IdNumberChanged;
            PINIdNumberFrame.Content = IdNumber;
        }

        /// <summary>
        /// Keeps only the numeric characters of the PIN entry and stores them in the PIN
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void IdNumberChanged(object sender, TextChangedEventArgs args)
        {
            var idNumberEntry = sender as Entry;
            if (idNumberEntry == null)
                return;
            var newTextValue = args.NewTextValue;
            // Setting Text here raises TextChanged again; the cleaned text is passed back through
            // Clean, and the handler ends once the value stops changing.
            idNumberEntry.Text = Validator.Instance.PhoneNumber.Clean(newTextValue);
            // An emptied entry clears Pin.vcPIN too, so erased digits are never submitted.
            // Pin must already have been given by Set, since typing writes straight into it.
            Pin.vcPIN = idNumberEntry.Text;
        }
        /// <summary>
        /// Reset the answer and remove the third button if there is one
        /// </summary>
        public void Reset()
        {
            Answer = 0;
            // Only acts when the grid holds exactly three children, removing the third and moving
            // Yes and No back to row 0.
            if (this.PINDialogButtons.Children.Count == 3)
            {
                this.PINDialogButtons.Children.RemoveAt(2);
                YesBtn.SetValue(Grid.RowProperty, 0);
                NoBtn.SetValue(Grid.RowProperty, 0);
            }
        }
        /// <summary>
        ///  Something else in the layout will set Answer
        ///  then we'll take it and hide the dialog
        /// </summary>
        /// <returns>1 if submit pressed, 2 if cancel pressed, 3 if send PIN pressed</returns>
        public async Task<int> GetAnswer()
        {
            // Polls on a worker thread every 10 ms until a button handler sets Answer to a
            // non-zero value, so the UI thread stays free to take the click.
            await Task.Run(() =>
            {
                while (Answer == 0)
                {
                    Thread.Sleep(10);
                }
				ThreadsControl.EnsureUIThread(delegate
				{
					this.IsVisible = false;
				});
            });
            // The result is 1 for submit, 2 for cancel and 3 for send PIN.
            return Answer.Value;
        }
        private void Yes_Clicked(object sender, EventArgs e)
        {
            Answer = 1;
        }
        private void No_Clicked(object sender, EventArgs e)
        {
            Answer = 2;
        }
        private void SendPIN_Clicked(object sender, EventArgs e)
        {
            Answer = 3;
        }

        private void OnSMS_ValueChanged(object source, EventArgs e)
        {
            var checkbox = (CheckBox)source;
            // Writes the opt-in choice straight into Pin, which is the object the caller passed to
            // Set.
            Pin.optInToSMS = checkbox.Checked;
        }
        protected virtual void OnDialogShowed()
        {
            // If there are registered subscribers, raise the event.
            if (this.DialogShowed != null)
            {
                this.DialogShowed(this, EventArgs.Empty);
            }
        }
    }

}
