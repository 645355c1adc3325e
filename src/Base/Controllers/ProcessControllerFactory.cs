/*
 * Keeps one static, app-wide list of AppProcess entries and answers every menu and navigation
 * query from it. Init seeds the built-in processes and must run first; the brand's metadata then
 * adds or replaces processes, patches their fields and sets URL and app links, and each of these
 * changes re-applies the links through ApplyURLs. GetHomePageProcesses and GetSideMenuProcesses
 * filter the list through IsAvailable and sort it by group. GetProcessController turns a process's
 * Controller name into a new controller instance. All state is static and shared, so a later Init
 * discards everything applied before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;

namespace TorvaNia.Base.Controllers
{
    /// <summary>
    /// Holds the app's processes: the built-in MainProcesses the company's features allow, plus
    /// the custom processes, groups and URLs from the brand's metadata (HomeController.ImportSettings);
    /// and maps a process's Controller name to its IAppProcessController.
    /// </summary>
    public static class ProcessControllerFactory
    {
        /// <summary>
        /// The only controller names a Page process may use: IsAvailable hides Page processes whose
        /// Controller is not a key here, and GetProcessController creates instances of these types
        /// only.
        /// </summary>
        private static readonly Dictionary<string, Type> ControllerTypes = new Dictionary<string, Type>
        {
            { "Home", typeof(HomeController) },
            { "Refill", typeof(RefillController) },
            { "Transfer", typeof(TransferController) },
            { "StoreLocator", typeof(StoreLocatorController) },
            { "Account", typeof(AccountController) },
            { "Settings", typeof(SettingsController) },
            { "Health", typeof(HealthController) },
        };

        /// <summary>
        /// Null until Init runs, so every other member throws NullReferenceException if called
        /// first. Titles stay unique because AddCustomProcesses removes an entry with the same
        /// title before adding.
        /// </summary>
        private static List<AppProcess> Processes;
        /// <summary>
        /// Null means no fixed group order (see Ordered), while an empty list hides every home-page
        /// process.
        /// </summary>
        private static List<string> HomePageGroups;
        private static List<string> SideMenuGroups;
        /// <summary>
        /// ApplyURLs replays these onto the processes after every change, so links set before a
        /// custom process exists still reach it once it is added.
        /// </summary>
        private static OverrideURL[] OverrideURLs;
        private static OpenAppURL[] OpenAppURLs;

        /// <summary>
        /// Titles in the order home page A shows its tiles; empty for the default order.
        /// </summary>
        public static List<string> CustomMenuAOrder = new List<string>();

        /// <summary>
        /// Resets all state to the built-ins with no groups, links or custom order. Call it before
        /// applying metadata, because it drops anything applied earlier.
        /// </summary>
        public static void Init()
        {
            // The built-in order sets the default group order: with no group list, the home page
            // shows Pharmacy, then Store, then Settings, each only if it has an available process.
            // Home never appears on the home page because its home group is null.
            Processes = new List<AppProcess>
            {
                Builtin(MainProcesses.Home, ProcessActionType.GoHome, "Home", IconSet.Home, null, "Main"),
                Builtin(MainProcesses.Refill, ProcessActionType.Page, "Refill", IconSet.Refill, "Pharmacy", "Main"),
                Builtin(MainProcesses.Transfer, ProcessActionType.Page, "Transfer", IconSet.TransferRx, "Pharmacy", "Main"),
                Builtin(MainProcesses.Patient, ProcessActionType.Page, "Account", IconSet.PatientProfile, "Pharmacy", "Main"),
                Builtin(MainProcesses.StoreLocator, ProcessActionType.Page, "StoreLocator", IconSet.Locator, "Store", "Main"),
                Builtin(MainProcesses.Health, ProcessActionType.Page, "Health", IconSet.Health, "Store", "Main"),
                Builtin(MainProcesses.Grocery, ProcessActionType.OpenApp, null, IconSet.Grocery, "Store", "Main"),
                Builtin(MainProcesses.WeeklyFlyer, ProcessActionType.URL, null, IconSet.Dollar, "Store", "Main"),
                Builtin(MainProcesses.TenFor10, ProcessActionType.URL, null, IconSet.Rewards, "Store", "Main"),
                Builtin(MainProcesses.EyeExam, ProcessActionType.URL, null, IconSet.EyeExam, "Store", "Main"),
                Builtin(MainProcesses.OrderContacts, ProcessActionType.URL, null, IconSet.EyeExam, "Store", "Main"),
                Builtin(MainProcesses.Settings, ProcessActionType.Page, "Settings", IconSet.Settings, "Settings", "Settings"),
                Builtin(MainProcesses.Logout, ProcessActionType.Logout, null, IconGeneral.Login, null, "Settings"),
            };
            HomePageGroups = null;
            SideMenuGroups = null;
            OverrideURLs = new OverrideURL[0];
            OpenAppURLs = new OpenAppURL[0];
            CustomMenuAOrder = new List<string>();
        }

        /// <summary>
        /// Title is the enum member's name, which is the key that GetProcess, IsAvailable and the
        /// URL lists match on.
        /// </summary>
        private static AppProcess Builtin(MainProcesses key, ProcessActionType actionType, string controller, string glyph, string homeGroup, string drawerGroup)
        {
            return new AppProcess
            {
                Title = key.ToString(),
                ActionType = actionType,
                Controller = controller,
                FontImageSource = glyph,
                HomeGroup = homeGroup,
                DrawerGroup = drawerGroup,
            };
        }

        public static AppProcess GetProcess(string key)
        {
            // Returns null for an unknown key. Titles are unique, so the first match is the only
            // one.
            return Processes.FirstOrDefault(p => p.Title == key);
        }

        /// <summary>
        /// Null when no controller has that name.
        /// </summary>
        public static IAppProcessController GetProcessController(string controller)
        {
            // Because of the interface check, a registered type that does not implement
            // IAppProcessController gives null rather than a cast failure.
            if (controller != null && ControllerTypes.TryGetValue(controller, out Type type)
                && typeof(IAppProcessController).IsAssignableFrom(type))
            {
                // Creates a new controller on every call, using the type's parameterless
                // constructor.
                return (IAppProcessController)Activator.CreateInstance(type);
            }
            return null;
        }

        public static List<AppProcess> GetHomePageProcesses()
        {
            return Ordered(p => p.HomeGroup, HomePageGroups);
        }

        public static List<AppProcess> GetSideMenuProcesses()
        {
            return Ordered(p => p.DrawerGroup, SideMenuGroups);
        }

        /// <summary>
        /// The available processes that have a group, ordered by group: in the order of the given
        /// groups (and only those) when set, else in the order the groups first appear.
        /// </summary>
        private static List<AppProcess> Ordered(Func<AppProcess, string> group, List<string> groups)
        {
            // Processes with no group for this menu never show, and unavailable ones are removed
            // before the order is worked out.
            var available = Processes.Where(p => !string.IsNullOrEmpty(group(p)) && IsAvailable(p)).ToList();
            // Example: with no list and available groups Pharmacy, Pharmacy, Store, the order is
            // Pharmacy then Store. With a list holding only Store, the Pharmacy processes are
            // dropped.
            var order = groups ?? available.Select(group).Distinct().ToList();
            // OrderBy is stable, so processes in one group keep their list order, and a process
            // replaced by AddCustomProcesses moves to the end of its group.
            return available.Where(p => order.Contains(group(p)))
                .OrderBy(p => order.IndexOf(group(p)))
                .ToList();
        }

        /// <summary>
        /// Whether the company's features and the brand's metadata allow the process.
        /// </summary>
        private static bool IsAvailable(AppProcess p)
        {
            // Transfer, Patient and Logout return their feature flag directly and skip the action
            // checks below. Grocery only fails early here and otherwise still needs its app link.
            switch (p.Title)
            {
                case nameof(MainProcesses.Transfer):
                    return Features.IsEnableRxTransfer;
                case nameof(MainProcesses.Patient):
                case nameof(MainProcesses.Logout):
                    return Features.IsEnableRxAccount;
                case nameof(MainProcesses.Grocery):
                    if (!Features.IsEnableGrocery)
                        return false;
                    break;
            }

            // A URL process needs a link, an OpenApp process needs an OpenAppURL in Data, and a
            // Page process needs a registered controller. A null Controller is looked up as the
            // empty string and so fails.
            switch (p.ActionType)
            {
                case ProcessActionType.URL:
                    return !string.IsNullOrEmpty(p.URL);
                case ProcessActionType.OpenApp:
                    return p.Data is OpenAppURL;
                case ProcessActionType.Page:
                    return ControllerTypes.ContainsKey(p.Controller ?? "");
                default:
                    return true;
            }
        }

        /// <summary>
        /// Adds each process, or replaces the one with the same Title; a null array adds nothing.
        /// </summary>
        public static void AddCustomProcesses(AppProcess[] processes)
        {
            foreach (var process in processes ?? new AppProcess[0])
            {
                Processes.RemoveAll(p => p.Title == process.Title);
                Processes.Add(process);
            }
            // Re-applies the stored links so new or replaced processes pick up their URLs and app
            // links.
            ApplyURLs();
        }

        /// <summary>
        /// Overwrites the set fields of the processes with the same Title.
        /// </summary>
        public static void OverrideProcess(AppProcess[] overrides)
        {
            // Only processes that already exist are patched; unknown titles are skipped.
            foreach (var o in overrides ?? new AppProcess[0])
            {
                var p = GetProcess(o.Title);
                if (p == null)
                    continue;
                // A null field keeps the current value, but an empty string does overwrite it.
                p.CustomLabel = o.CustomLabel ?? p.CustomLabel;
                p.FontImageSource = o.FontImageSource ?? p.FontImageSource;
                p.ImageSource = o.ImageSource ?? p.ImageSource;
                p.Controller = o.Controller ?? p.Controller;
                p.URL = o.URL ?? p.URL;
                p.HomeGroup = o.HomeGroup ?? p.HomeGroup;
                p.DrawerGroup = o.DrawerGroup ?? p.DrawerGroup;
                // An override whose ActionType is GoHome leaves the action unchanged, so this
                // route can never set a process to GoHome.
                if (o.ActionType != ProcessActionType.GoHome)
                    p.ActionType = o.ActionType;
            }
            // Runs after the patches, so a URL from SetOverrideURLs wins over a URL given in the
            // override.
            ApplyURLs();
        }

        public static void SetHomePageGroups(string[] groups)
        {
            // A null array restores first-appearance order; otherwise the list is a copy of the
            // array.
            HomePageGroups = groups?.ToList();
        }

        public static void SetSideMenuGroups(string[] groups)
        {
            SideMenuGroups = groups?.ToList();
        }

        public static void SetOverrideURLs(OverrideURL[] urls)
        {
            OverrideURLs = urls ?? new OverrideURL[0];
            ApplyURLs();
        }

        public static void SetOpenAppURLs(OpenAppURL[] urls)
        {
            OpenAppURLs = urls ?? new OpenAppURL[0];
            ApplyURLs();
        }

        public static void SetMenuAOrder(string[] order)
        {
            // Null clears the order to empty, which means the default tile order.
            CustomMenuAOrder = order?.ToList() ?? new List<string>();
        }

        /// <summary>
        /// Keys with no matching process are ignored, and when a key appears more than once the
        /// last entry wins.
        /// </summary>
        private static void ApplyURLs()
        {
            foreach (var url in OverrideURLs)
            {
                var p = GetProcess(url.ProcessKey);
                if (p != null)
                    p.URL = url.URL;
            }
            foreach (var app in OpenAppURLs)
            {
                var p = GetProcess(app.ProcessKey);
                if (p != null)
                    p.Data = app;
            }
        }
    }
}
