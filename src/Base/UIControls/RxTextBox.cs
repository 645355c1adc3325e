using System;
using TorvaNia.Base.i18n;
using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// An Rx number row of the refill page. It remembers how its number was entered and for
    /// which store, and raises EntryTextCompleted when the user finishes typing: on the keyboard's
    /// done key or on leaving the box (Android can send both for one entry).
    /// </summary>
    public class RxTextBox : TextBox
    {
        public delegate void EntryTextCompletedEventHandler(RxTextBox source, EventArgs args);

        public event EntryTextCompletedEventHandler EntryTextCompleted;

        public int RxEntryMethod { get; set; }
        public string CompanyStoreID { get; set; }

        public RxTextBox()
        {
            LabelText = AppResources.Get("Label_RxNumber");
            KeyboardType = Keyboard.Numeric;
            LabelTextColor = (Color)Application.Current.Resources["FormTextBoxLabelColor"];
            Entry.Completed += OnEntryCompleted;
            Entry.Unfocused += OnEntryCompleted;
        }

        /// <summary>
        /// Names the box by its place among the Rx boxes of its layout (RxNumber1, RxNumber2…), so
        /// each can be told apart, e.g. by accessibility and UI automation.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent is Layout<View> layout)
            {
                int index = 0;
                foreach (var child in layout.Children)
                {
                    if (child is RxTextBox)
                        index++;
                    if (child == this)
                        break;
                }
                StyleId = "RxNumber" + index;
            }
        }

        void OnEntryCompleted(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(Text))
            {
                EntryTextCompleted?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
