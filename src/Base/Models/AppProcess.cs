namespace TorvaNia.Base.Models
{
    /// <summary>
    /// One thing the user can start from the home page or the side menu. Title is the process's
    /// key (a MainProcesses name for the built-in ones) and the suffix of its text keys
    /// (HomeMenu_Title, SideMenu_Title). Custom processes come as JSON from the brand's metadata.
    /// </summary>
    public class AppProcess
    {
        public string Title { get; set; }
        /// <summary>
        /// Text shown instead of the localised title, when set.
        /// </summary>
        public string CustomLabel { get; set; }
        /// <summary>
        /// Icon-font glyph.
        /// </summary>
        public string FontImageSource { get; set; }
        public string ImageSource { get; set; }
        public ProcessActionType ActionType { get; set; }
        /// <summary>
        /// Name of the controller that gives the process's pages (ActionType Page).
        /// </summary>
        public string Controller { get; set; }
        public string URL { get; set; }
        /// <summary>
        /// Extra data for the action, e.g. the OpenAppURL of an OpenApp process.
        /// </summary>
        public object Data { get; set; }
        /// <summary>
        /// Group on the home page; a process without one is not on the home page.
        /// </summary>
        public string HomeGroup { get; set; }
        /// <summary>
        /// Group in the side menu; a process without one is not in the side menu.
        /// </summary>
        public string DrawerGroup { get; set; }
    }

    /// <summary>
    /// Where the process named ProcessKey opens another app (or its store page).
    /// </summary>
    public class OpenAppURL
    {
        public string ProcessKey { get; set; }
        public string AndroidAppKey { get; set; }
        public string AndroidStoreURL { get; set; }
        public string IOSAppKey { get; set; }
        public string IOSStoreURL { get; set; }
    }

    /// <summary>
    /// The web address the process named ProcessKey opens.
    /// </summary>
    public class OverrideURL
    {
        public string ProcessKey { get; set; }
        public string URL { get; set; }
    }

    public class StoreLocatorFilter
    {
        public string Name { get; set; }
        public string FriendlyName { get; set; }
        public string FontImageSource { get; set; }
        public bool HideDisplay { get; set; }
    }

    /// <summary>
    /// Texts and icon-font glyphs of a two-button bar.
    /// </summary>
    public class TabbedButtonsModel
    {
        public string Button1Text { get; set; }
        public string Button2Text { get; set; }
        public string Button1FontLogo { get; set; }
        public string Button2FontLogo { get; set; }
    }
}
