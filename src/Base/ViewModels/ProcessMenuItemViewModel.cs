/*
 * Wraps one AppProcess for a side-menu row. Title and FontImageSource are read straight from the
 * process. IsActive and IsVisible raise PropertyChanged, which ProcessMenuItem listens to. Both
 * are computed from global controller state, so Init and UpdateActiveSideMenuTab must be called
 * again when the login state or the current process changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;

namespace TorvaNia.Base.ViewModels
{
    /// <summary>
    /// One side-menu entry: its text and glyph, whether it is the process now running, and
    /// whether it is shown (Logout only while a user is logged in).
    /// </summary>
    public class ProcessMenuItemViewModel : INotifyPropertyChanged
    {
        public AppProcess Process { get; private set; }

        public string Title
        {
            // CustomLabel wins when it is set. Otherwise the resource key is built from the title:
            // "Home" looks up "SideMenu_Home".
            get { return string.IsNullOrEmpty(Process.CustomLabel) ? AppResources.Get("SideMenu_" + Process.Title) : Process.CustomLabel; }
        }

        public string FontImageSource
        {
            get { return Process.FontImageSource; }
        }

        private bool isActive;
        public bool IsActive
        {
            get { return isActive; }
            // PropertyChanged is raised even when the value is the same.
            set { isActive = value; OnPropertyChanged(); }
        }

        private bool isVisible = true;
        public bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; OnPropertyChanged(); }
        }

        public ProcessMenuItemViewModel(AppProcess process)
        {
            Process = process;
            Init();
        }

        public void Init()
        {
            // Only the Logout entry depends on login; it shows while UserInfo is non-null. Every
            // other entry is always visible.
            IsVisible = Process.ActionType != ProcessActionType.Logout || AccountController.UserInfo != null;
        }

        public void UpdateActiveSideMenuTab()
        {
            // Processes are matched by Title, so two processes that share a title would both be
            // highlighted.
            IsActive = NavController.CurrentProcess != null && NavController.CurrentProcess.Title == Process.Title;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name of the setter's property.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
