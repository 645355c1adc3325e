/*
 * A PIN entry control: a padded numeric entry is built in code and placed in a frame from the
 * XAML. Each keystroke's text is cleaned and copied into the two-way PIN property, and a
 * checkbox's state is copied into the two-way IsSMS property, so a bound model receives both
 * values.
 */
using System;
using TorvaNia.Base.i18n;
using Xamarin.Forms;
using TorvaNia.Base.Services;
using TorvaNia.RxWebApi;
using System.CodeDom.Compiler;

namespace TorvaNia.Base.UIControls
{
    public partial class PINEntryView : ContentView
    {
        /// <summary>
        /// Two-way by default, so the cleaned digits flow back to whatever PIN is bound to; starts
        /// as an empty string.
        /// </summary>
        public static readonly BindableProperty PINProperty =
            BindableProperty.Create(
                propertyName: nameof(PIN),
                returnType: typeof(string),
                declaringType: typeof(PINEntryView),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.TwoWay);
        public string PIN
        {
            get { return (string)GetValue(PINProperty); }
            set { SetValue(PINProperty, value); }
        }

        /// <summary>
        /// Registered under the name IsSMS, so bindings target IsSMS; it defaults to false.
        /// </summary>
        public static readonly BindableProperty SMSProperty =
            BindableProperty.Create(
                propertyName: nameof(IsSMS),
                returnType: typeof(bool),
                declaringType: typeof(PINEntryView),
                defaultValue: default(bool),
                defaultBindingMode: BindingMode.TwoWay);

        public bool IsSMS
        {
            get { return (bool)GetValue(SMSProperty); }
            set { SetValue(SMSProperty, value); }
        }

        protected Entry IdNumber;

        public ValidateInfo Pin { get; set; }

        public PINEntryView(ValidateInfo pin)
        {
            // Assigned before InitializeComponent, so the XAML's bindings already have this object
            // as their source when they are created.
            BindingContext = pin;
            InitializeComponent();
            smsCheckBox.Checked = false;
            // Must follow InitializeComponent, because IdNumberFrame only exists once the XAML is
            // loaded.
            SetupIdNumber();
        }

        void SetupIdNumber()
        {
            int pad = 10;

            IdNumberFrame.Padding = pad;

            IdNumber = new EntryWithPadding(-1, pad, -1, 0);

            IdNumber.Keyboard = Keyboard.Numeric;
            IdNumber.FontSize = 48;
            IdNumber.HorizontalTextAlignment = TextAlignment.Center;
            IdNumber.IsSpellCheckEnabled = false;
            IdNumber.IsTextPredictionEnabled = false;

            IdNumber.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            IdNumber.SetValue(AutomationProperties.NameProperty, AppResources.Get("Account_PINNumber"));

            // At most 10 characters can be typed.
            IdNumber.MaxLength = 10;
            IdNumber.TextChanged += IdNumberChanged;

            IdNumberFrame.Content = IdNumber;
        }

        void IdNumberChanged(object sender, TextChangedEventArgs args)
        {
            var source = (Entry)sender;
            if (source == null) return;
            var newValue = args.NewTextValue;
            // Writing the cleaned text back replaces what was typed, so the field shows only what
            // Clean keeps.
            source.Text = Validator.Instance.PhoneNumber.Clean(newValue);
            // An emptied field clears PIN too, so erased digits are never submitted.
            PIN = source.Text;

        }


        void OnSMS_ValueChanged(object source, EventArgs args)
        {
            CheckBox chk1 = (CheckBox)source;
            // Copying the checkbox state into IsSMS pushes it through the two-way binding to the
            // model.
            IsSMS = chk1.Checked;
        }
    }
}
