/*
 * A labelled entry row. Each bindable property pushes its value into the inner Label, Entry or
 * Icon through a propertyChanged callback. Text flows both ways: setting Text writes Entry.Text,
 * and the entry's TextChanged event writes Text back. In date mode, typed characters are first
 * rewritten as mm/dd/yyyy. Rewriting Entry.Text raises TextChanged again, and Text is assigned
 * only on that second, already formatted pass.
 */
using System.Linq;
using System.Windows.Input;
using TorvaNia.Base.Services;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// A form row: a label (with a star when required) beside an entry. Text binds two-way by
    /// default, so form models receive what the user types.
    /// </summary>
    public class TextBox : ContentView
    {
        /// <summary>
        /// When the change came from the entry itself, Entry.Text already holds this value, so
        /// assigning it raises no new TextChanged and the round trip stops.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(TextBox), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((TextBox)b).Entry.Text = (string)n);

        /// <summary>
        /// LabelText and IsRequired both rebuild the label through UpdateLabel, so the star follows
        /// whichever of them is set last.
        /// </summary>
        public static readonly BindableProperty LabelTextProperty = BindableProperty.Create(
            nameof(LabelText), typeof(string), typeof(TextBox), null,
            propertyChanged: (b, o, n) => ((TextBox)b).UpdateLabel());

        public static readonly BindableProperty LabelTextColorProperty = BindableProperty.Create(
            nameof(LabelTextColor), typeof(Color), typeof(TextBox), Color.Default,
            propertyChanged: (b, o, n) => ((TextBox)b).Label.TextColor = (Color)n);

        /// <summary>
        /// The 100 default never fires propertyChanged, so the constructor reads it directly.
        /// </summary>
        public static readonly BindableProperty LabelTextWidthProperty = BindableProperty.Create(
            nameof(LabelTextWidth), typeof(double), typeof(TextBox), 100d,
            propertyChanged: (b, o, n) => ((TextBox)b).Label.WidthRequest = (double)n);

        public static readonly BindableProperty IsRequiredProperty = BindableProperty.Create(
            nameof(IsRequired), typeof(bool), typeof(TextBox), false,
            propertyChanged: (b, o, n) => ((TextBox)b).UpdateLabel());

        /// <summary>
        /// The whole Margin is replaced, leaving only the top side non-zero.
        /// </summary>
        public static readonly BindableProperty TopMarginProperty = BindableProperty.Create(
            nameof(TopMargin), typeof(double), typeof(TextBox), 0d,
            propertyChanged: (b, o, n) => ((TextBox)b).Margin = new Thickness(0, (double)n, 0, 0));

        /// <summary>
        /// KeyboardType, IsName and IsPhoneNumber all write Entry.Keyboard, and the last one set
        /// wins. IsName and IsPhoneNumber act only when set to true, so setting them back to false
        /// keeps the current keyboard.
        /// </summary>
        public static readonly BindableProperty KeyboardTypeProperty = BindableProperty.Create(
            nameof(KeyboardType), typeof(Keyboard), typeof(TextBox), Keyboard.Default,
            propertyChanged: (b, o, n) => ((TextBox)b).Entry.Keyboard = (Keyboard)n);

        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(
            nameof(IsPassword), typeof(bool), typeof(TextBox), false,
            propertyChanged: (b, o, n) => ((TextBox)b).Entry.IsPassword = (bool)n);

        public static readonly BindableProperty IsNameProperty = BindableProperty.Create(
            nameof(IsName), typeof(bool), typeof(TextBox), false,
            propertyChanged: (b, o, n) => { if ((bool)n) ((TextBox)b).Entry.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeWord); });

        public static readonly BindableProperty IsDateProperty = BindableProperty.Create(
            nameof(IsDate), typeof(bool), typeof(TextBox), false,
            propertyChanged: (b, o, n) => ((TextBox)b).OnIsDateChanged((bool)n));

        public static readonly BindableProperty IsPhoneNumberProperty = BindableProperty.Create(
            nameof(IsPhoneNumber), typeof(bool), typeof(TextBox), false,
            propertyChanged: (b, o, n) => { if ((bool)n) ((TextBox)b).Entry.Keyboard = Keyboard.Telephone; });

        public static readonly BindableProperty PlaceHolderProperty = BindableProperty.Create(
            nameof(PlaceHolder), typeof(string), typeof(TextBox), null,
            propertyChanged: (b, o, n) => ((TextBox)b).Entry.Placeholder = (string)n);

        /// <summary>
        /// The icon is hidden until this property is set to true.
        /// </summary>
        public static readonly BindableProperty HasTappedIconProperty = BindableProperty.Create(
            nameof(HasTappedIcon), typeof(bool), typeof(TextBox), false,
            propertyChanged: (b, o, n) => ((TextBox)b).Icon.IsVisible = (bool)n);

        /// <summary>
        /// This property has no callback. The command is read at the moment of the tap.
        /// </summary>
        public static readonly BindableProperty IconTapCommandProperty = BindableProperty.Create(
            nameof(IconTapCommand), typeof(ICommand), typeof(TextBox), null);

        /// <summary>
        /// These fields are protected so subclasses can reach the inner controls.
        /// </summary>
        protected readonly Label Label;
        protected readonly Entry Entry;
        /// <summary>
        /// The barcode icon at the end of the row; a tap runs IconTapCommand.
        /// </summary>
        readonly Label Icon;

        public TextBox()
        {
            // LabelTextWidth still holds its default here, so the label starts 100 wide.
            Label = new Label { VerticalOptions = LayoutOptions.Center, WidthRequest = LabelTextWidth };
            Entry = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand };
            Entry.TextChanged += OnEntryTextChanged;
            Icon = new Label { Text = IconGeneral.Barcode, VerticalOptions = LayoutOptions.Center, IsVisible = false };
            var iconTap = new TapGestureRecognizer();
            // The command runs with a null parameter. When no command is set, nothing happens.
            iconTap.Tapped += (s, e) => IconTapCommand?.Execute(null);
            Icon.GestureRecognizers.Add(iconTap);

            BackgroundColor = Color.White;
            Padding = new Thickness(15, 0);
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { Label, Entry, Icon }
            };
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        public Color LabelTextColor
        {
            get { return (Color)GetValue(LabelTextColorProperty); }
            set { SetValue(LabelTextColorProperty, value); }
        }

        public double LabelTextWidth
        {
            get { return (double)GetValue(LabelTextWidthProperty); }
            set { SetValue(LabelTextWidthProperty, value); }
        }

        public bool IsRequired
        {
            get { return (bool)GetValue(IsRequiredProperty); }
            set { SetValue(IsRequiredProperty, value); }
        }

        public double TopMargin
        {
            get { return (double)GetValue(TopMarginProperty); }
            set { SetValue(TopMarginProperty, value); }
        }

        public Keyboard KeyboardType
        {
            get { return (Keyboard)GetValue(KeyboardTypeProperty); }
            set { SetValue(KeyboardTypeProperty, value); }
        }

        public bool IsPassword
        {
            get { return (bool)GetValue(IsPasswordProperty); }
            set { SetValue(IsPasswordProperty, value); }
        }

        public bool IsName
        {
            get { return (bool)GetValue(IsNameProperty); }
            set { SetValue(IsNameProperty, value); }
        }

        public bool IsDate
        {
            get { return (bool)GetValue(IsDateProperty); }
            set { SetValue(IsDateProperty, value); }
        }

        public bool IsPhoneNumber
        {
            get { return (bool)GetValue(IsPhoneNumberProperty); }
            set { SetValue(IsPhoneNumberProperty, value); }
        }

        public string PlaceHolder
        {
            get { return (string)GetValue(PlaceHolderProperty); }
            set { SetValue(PlaceHolderProperty, value); }
        }

        public bool HasTappedIcon
        {
            get { return (bool)GetValue(HasTappedIconProperty); }
            set { SetValue(HasTappedIconProperty, value); }
        }

        public ICommand IconTapCommand
        {
            get { return (ICommand)GetValue(IconTapCommandProperty); }
            set { SetValue(IconTapCommandProperty, value); }
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            // A date is typed as digits on the numeric keyboard; the slashes of mm/dd/yyyy are
            // put in as they are reached.
            if (IsDate && e.NewTextValue != null)
            {
                var formatted = FormatDate(e.NewTextValue);
                if (formatted != e.NewTextValue)
                {
                    // After assigning, return at once. The nested TextChanged this raises has
                    // already written the formatted Text.
                    Entry.Text = formatted;
                    return;
                }
            }
            Text = e.NewTextValue;
        }

        void OnIsDateChanged(bool isDate)
        {
            if (isDate)
            {
                // A MaxLength of 10 fits exactly "mm/dd/yyyy". Assigning Entry.Text goes through
                // OnEntryTextChanged, so Text is reformatted too.
                Entry.MaxLength = 10;
                Entry.Text = FormatDate(Entry.Text ?? string.Empty);
            }
        }

        static string FormatDate(string text)
        {
            // A whole date from the binding (a DateTime in the device's format) shows as mm/dd/yyyy.
            if (text.Length > 10 && System.DateTime.TryParse(text, out var date))
                return Validator.Instance.Date.Format(date);
            // All non-digits, slashes included, are dropped and at most 8 digits are kept. This
            // lets formatted text format to itself: "12/34/5678" becomes "12345678" and then
            // "12/34/5678" again.
            var digits = new string(text.Where(char.IsDigit).Take(8).ToArray());
            // With 5 to 8 digits, "123456" becomes "12/34/56".
            if (digits.Length > 4)
            {
                return $"{digits.Substring(0, 2)}/{digits.Substring(2, 2)}/{digits.Substring(4)}";
            }
            // With 3 or 4 digits, "123" becomes "12/3". Two or fewer digits, or an empty string,
            // come back unchanged.
            if (digits.Length > 2)
            {
                return $"{digits.Substring(0, 2)}/{digits.Substring(2)}";
            }
            return digits;
        }

        void UpdateLabel()
        {
            // The star follows the label text after a space.
            Label.Text = IsRequired ? $"{LabelText} *" : LabelText;
        }
    }
}
