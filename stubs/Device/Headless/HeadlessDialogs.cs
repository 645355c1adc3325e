// Stands in for the platform dialogs of Xamarin.Forms.Platform.Android (DisplayAlert,
// DisplayActionSheet, DisplayPromptAsync and the IsBusy spinner, which Forms sends through
// MessagingCenter) and for the system fingerprint prompt. An open dialog is shown on the text
// screen and answered by tapping one of its buttons (the back key cancels it).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DeviceStandIn
{
    public sealed class OpenDialog
    {
        internal Action<string> Answer;

        /// <summary>"Alert", "Action sheet", "Prompt" or "Fingerprint".</summary>
        public string Kind { get; internal set; }
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        /// <summary>The buttons, in the order shown.</summary>
        public IList<string> Buttons { get; internal set; }
        /// <summary>For a prompt: what has been typed into its text field.</summary>
        public string Input { get; internal set; }
        public string Placeholder { get; internal set; }

        public IEnumerable<string> Lines()
        {
            yield return $"+-- {Kind}{(string.IsNullOrEmpty(Title) ? "" : ": " + Title)}";
            if (!string.IsNullOrEmpty(Message))
                foreach (var line in Message.Replace("\r", "").Split('\n'))
                    yield return "| " + line;
            if (Kind == "Prompt")
                yield return "| Entry: " + (string.IsNullOrEmpty(Input) ? $"({Placeholder})" : $"\"{Input}\"");
            yield return "| " + string.Join("  ", Buttons.Select(b => "[" + b + "]"));
            yield return "+--";
        }
    }

    public static class Dialogs
    {
        static readonly List<OpenDialog> open = new List<OpenDialog>();
        static readonly HashSet<Page> busy = new HashSet<Page>();
        static readonly object subscriber = new object();

        /// <summary>The dialogs open now, the front one last.</summary>
        public static IReadOnlyList<OpenDialog> Open => open.ToArray();

        public static OpenDialog Front => open.LastOrDefault();

        /// <summary>Whether a page has set IsBusy (the platform shows a spinner).</summary>
        public static bool Busy => busy.Count > 0;

        internal static void Attach()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName);
            MessagingCenter.Unsubscribe<Page, bool>(subscriber, Page.BusySetSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, a) => Show(new OpenDialog
            {
                Kind = "Alert",
                Title = a.Title,
                Message = a.Message,
                Buttons = new[] { a.Cancel, a.Accept }.Where(b => b != null).ToList(),
                Answer = button => a.SetResult(button != null && button == a.Accept)
            }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, a) => Show(new OpenDialog
            {
                Kind = "Action sheet",
                Title = a.Title,
                Buttons = new[] { a.Destruction }.Concat(a.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { a.Cancel }).Where(b => b != null).ToList(),
                Answer = button => a.SetResult(button)
            }));
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (page, a) =>
            {
                var dialog = new OpenDialog
                {
                    Kind = "Prompt",
                    Title = a.Title,
                    Message = a.Message,
                    Input = a.InitialValue,
                    Placeholder = a.Placeholder,
                    Buttons = new[] { a.Cancel, a.Accept }.Where(b => b != null).ToList()
                };
                dialog.Answer = button => a.SetResult(button != null && button == a.Accept ? dialog.Input ?? "" : null);
                Show(dialog);
            });
            MessagingCenter.Subscribe<Page, bool>(subscriber, Page.BusySetSignalName, (page, isBusy) =>
            {
                if (isBusy)
                    busy.Add(page);
                else
                    busy.Remove(page);
            });
        }

        static volatile int openCount;

        /// <summary>Whether a dialog waits for the user (safe from any thread).</summary>
        internal static bool AnyOpen => openCount > 0;

        static void Show(OpenDialog dialog)
        {
            open.Add(dialog);
            openCount = open.Count;
        }

        /// <summary>The system fingerprint prompt (Plugin.Fingerprint's AuthenticateAsync).</summary>
        internal static Task<bool> AskFingerprint(string reason)
        {
            var result = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Headless.Loop.Post(() => Show(new OpenDialog
            {
                Kind = "Fingerprint",
                Title = "Fingerprint",
                Message = reason,
                Buttons = new List<string> { "Touch sensor", "Cancel" },
                Answer = button => result.TrySetResult(button == "Touch sensor")
            }));
            return result.Task;
        }

        /// <summary>Presses a button of the front dialog; null (the back key) cancels it.</summary>
        internal static void Answer(OpenDialog dialog, string button)
        {
            open.Remove(dialog);
            openCount = open.Count;
            dialog.Answer(button);
        }

        /// <summary>Closes every dialog unanswered (the app's process was killed).</summary>
        internal static void Clear()
        {
            open.Clear();
            openCount = 0;
            busy.Clear();
        }
    }
}
