using Xamarin.Forms;

namespace TorvaNia.Base.UIControls
{
    /// <summary>
    /// An Entry with its own inner padding per side, applied by the platform renderer
    /// (EntryWithPaddingCustomRenderer). A negative value keeps the platform's padding for that
    /// side.
    /// </summary>
    public class EntryWithPadding : Entry
    {
        public EntryWithPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public int PaddingLeft { get; set; }
        public int PaddingTop { get; set; }
        public int PaddingRight { get; set; }
        public int PaddingBottom { get; set; }
    }
}
