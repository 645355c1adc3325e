/*
 * Builds a page whose tab button strip is created from the stored button model on every refresh
 * and pinned to the bottom of the screen, with the main content resized to fill the space between
 * the top area and the strip.
 */
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using TorvaNia.Base.UIControls;
using Xamarin.Forms;
using TapGestureRecognizer = Xamarin.Forms.TapGestureRecognizer;
using ToolbarItem = Xamarin.Forms.ToolbarItem;

namespace TorvaNia.Base.Views
{
    public partial class BasePageTabbed : BasePage
    {
        private TabbedButtonsView TabButtonsArea;
        private readonly TabbedButtonsModel ButtonInfo;
        public BasePageTabbed(TabbedButtonsModel tabbedButtonInfo)
        {
            ButtonInfo = tabbedButtonInfo;
            InitializeComponent();
        }

        public TabbedButtonsView TabButtons
        {
            get => TabButtonsArea;
            set => TabButtonsArea = value;
        }

        protected override void OnPageRefreshed()
        {
            base.OnPageRefreshed();
            TabButtonsArea = new TabbedButtonsView();
            TabButtonsArea.LoadButtonsView(ButtonInfo);
            // Index 2 assumes Wrapper already holds at least two children; with fewer, the insert
            // throws.
            Wrapper.Children.Insert(2, TabButtonsArea);
            AbsoluteLayout.SetLayoutFlags(TabButtonsArea, AbsoluteLayoutFlags.None);
            // With Screen.Height 800 and ViewHeight 60, the strip sits at y 740 and is 60 tall.
            AbsoluteLayout.SetLayoutBounds(TabButtonsArea, new Rectangle(0d, Screen.Height - TabButtonsArea.ViewHeight, Screen.Width, TabButtonsArea.ViewHeight));
            // With TopAreaHeight 100, the content starts at 100 and is 800 - 100 - 60 = 640 tall.
            AbsoluteLayout.SetLayoutBounds(MainContentWrapper, new Rectangle(0d, Screen.TopAreaHeight, Screen.Width, Screen.Height - Screen.TopAreaHeight - TabButtonsArea.ViewHeight));
        }
    }
}
