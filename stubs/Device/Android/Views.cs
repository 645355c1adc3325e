// Stands in for the Android view classes the scan screens build in code and the renderers sit
// on: Android.Views (View, ViewGroup, MotionEvent, layout params), Android.Widget (TextView,
// EditText, ImageView, RelativeLayout) and Android.Graphics (Color, Typeface). A view can say what
// it shows and take a tap, which is how the text screen reads and drives a native screen.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Graphics
{
    public struct Color
    {
        public byte A, R, G, B;

        public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }

        public static Color Transparent => new Color(0, 0, 0, 0);
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface : Java.Lang.Object
    {
        public TypefaceStyle Style { get; private set; }
        public static Typeface DefaultBold { get; } = new Typeface { Style = TypefaceStyle.Bold };
    }
}

namespace Android.Views
{
    public interface IViewParent
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class MotionEvent : Java.Lang.Object
    {
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public IViewParent Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public bool VerticalScrollBarEnabled { get; set; } = true;
        public Android.Graphics.Color? BackgroundColor { get; private set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        /// <summary>Forms properties set on the native view, such as its accessibility help text.</summary>
        internal readonly Dictionary<Xamarin.Forms.BindableProperty, object> FormsValues = new Dictionary<Xamarin.Forms.BindableProperty, object>();

        public event EventHandler Click;

        public void SetBackgroundColor(Android.Graphics.Color color) => BackgroundColor = color;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        /// <summary>A touch on the view; a view with a click handler takes it as a click.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e) => PerformClick();

        public virtual bool PerformClick()
        {
            if (Click == null)
                return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        /// <summary>What the view shows on screen (kind and text), or null for nothing.</summary>
        internal virtual string ScreenText
        {
            get
            {
                if (Click == null)
                    return null;
                FormsValues.TryGetValue(Xamarin.Forms.AutomationProperties.HelpTextProperty, out var help);
                return "Button: " + (help ?? GetType().Name);
            }
        }

        internal virtual bool Tap() => DispatchTouchEvent(new MotionEvent());

        internal virtual IEnumerable<View> ChildViews => Array.Empty<View>();
    }

    public class ViewGroup : View, IViewParent
    {
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;

            public int Width { get; set; }
            public int Height { get; set; }

            public LayoutParams(int width, int height) { Width = width; Height = height; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public int TopMargin { get; set; }
            public int BottomMargin { get; set; }

            public MarginLayoutParams(int width, int height) : base(width, height) { }
        }

        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public bool DisallowIntercept { get; private set; }

        /// <summary>
        /// Unlike Android, which throws when the child already has a parent, this stub takes any
        /// child, re-parents it and can add the same view twice.
        /// </summary>
        public void AddView(View child, LayoutParams layoutParams)
        {
            child.LayoutParameters = layoutParams;
            child.Parent = this;
            children.Add(child);
        }

        /// <summary>
        /// This stub only records the flag, unlike Android's ViewGroup, which also passes the
        /// request up to its own parent.
        /// </summary>
        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept) => DisallowIntercept = disallowIntercept;

        internal override IEnumerable<View> ChildViews => children;
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams(int width, int height) : base(width, height) { }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum LayoutRules
    {
        AlignParentLeft = 9,
        AlignParentTop = 10,
        AlignParentBottom = 12,
        CenterInParent = 13,
        CenterHorizontal = 14,
        CenterVertical = 15,
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; }
        public string Hint { get; set; }
        public Android.Graphics.Typeface Typeface { get; private set; }
        public Android.Graphics.Color TextColor { get; private set; }
        public float TextSize { get; private set; }

        /// <summary>
        /// The style argument is ignored here, while Android uses it to pick or synthesize a bold
        /// or italic face.
        /// </summary>
        public void SetTypeface(Android.Graphics.Typeface tf, Android.Graphics.TypefaceStyle style) => Typeface = tf;
        public void SetTextColor(Android.Graphics.Color color) => TextColor = color;
        /// <summary>
        /// The unit is ignored and the size is stored as given, while Android converts it by the
        /// unit (for example sp to pixels) and reports the text size in pixels.
        /// </summary>
        public void SetTextSize(Android.Util.ComplexUnitType unit, float size) => TextSize = size;

        internal override string ScreenText => string.IsNullOrEmpty(Text) ? base.ScreenText : "Text: " + Text;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        internal override string ScreenText => "Entry: " + (string.IsNullOrEmpty(Text) ? Hint : Text);
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public new class LayoutParams : MarginLayoutParams
        {
            public List<LayoutRules> Rules { get; } = new List<LayoutRules>();

            public LayoutParams(int width, int height) : base(width, height) { }

            public void AddRule(LayoutRules verb) => Rules.Add(verb);
        }

        public RelativeLayout(Context context) : base(context) { }
    }
}
