// Stands in for the phone's touch screen and keyboard (no vendor counterpart): a tap goes to what
// is shown under the name or text given, and is handled as Android's Forms renderers handle it
// (button click, gesture recognizer of the element or its nearest ancestor, list row tap, switch
// toggle…); typing focuses an entry and enters the text key by key, then presses Done; a pick
// chooses an item of a picker. Everything here runs on the main loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace DeviceStandIn
{
    /// <summary>An action that cannot be done on the screen as it is (nothing of that name, disabled…).</summary>
    public sealed class ScreenException : Exception
    {
        public ScreenException(string message) : base(message)
        {
        }
    }

    internal static class ScreenInput
    {
        static readonly MethodInfo cellTapped = typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        static VisualElement focused;

        // ----- finding things on the screen -----

        static bool TextIs(ScreenNode n, string target, StringComparison comparison) =>
            n.Texts.Any(t => t != null && string.Equals(t.Trim(), target, comparison));

        static bool NameIs(ScreenNode n, string target, StringComparison comparison) =>
            n.Name != null && string.Equals(n.Name, target, comparison);

        static bool Contains(ScreenNode n, string target) =>
            n.Texts.Any(t => t != null && t.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0)
            || (n.Name != null && n.Name.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0);

        /// <summary>
        /// The node named by target ("A &gt; B" looks for B inside A, else near it): exact text first, then
        /// x:Name, then either ignoring case, then a case-insensitive part of a text or name. Among
        /// equal matches the first in reading order that suits (prefer) wins.
        /// </summary>
        internal static ScreenNode Find(ScreenNode root, string target, Func<ScreenNode, bool> allowed, Func<ScreenNode, bool> prefer, Func<ScreenNode, bool> preferFirst = null)
        {
            var parts = target.Split(new[] { " > " }, StringSplitOptions.None).Select(p => p.Trim()).ToArray();
            var scope = root;
            for (int i = 0; i < parts.Length; i++)
            {
                bool last = i == parts.Length - 1;
                // B is looked for inside A first, then inside what holds A (its list row, say).
                ScreenNode found = null;
                for (var within = scope; within != null && found == null; within = i == 0 ? null : within.Parent)
                    found = FindOne(within, parts[i], last ? allowed : (n => true), last ? prefer : (n => true), last ? preferFirst : null);
                if (found == null)
                    return null;
                scope = found;
            }
            return scope;
        }

        static ScreenNode FindOne(ScreenNode scope, string target, Func<ScreenNode, bool> allowed, Func<ScreenNode, bool> prefer, Func<ScreenNode, bool> preferFirst = null)
        {
            var all = scope.Descendants().Where(allowed).ToList();
            var tiers = new Func<ScreenNode, bool>[]
            {
                n => TextIs(n, target, StringComparison.Ordinal),
                n => NameIs(n, target, StringComparison.Ordinal),
                n => TextIs(n, target, StringComparison.OrdinalIgnoreCase) || NameIs(n, target, StringComparison.OrdinalIgnoreCase),
                n => Contains(n, target),
                n => string.Equals(n.Kind, target, StringComparison.OrdinalIgnoreCase)
            };
            foreach (var tier in tiers)
            {
                var matches = all.Where(tier).ToList();
                if (matches.Count > 0)
                    return (preferFirst == null ? null : matches.FirstOrDefault(preferFirst)) ?? matches.FirstOrDefault(prefer) ?? matches[0];
            }
            return null;
        }

        static string Describe(ScreenNode n) => n.ToString().Trim();

        // ----- tap -----

        internal static string Tap(string target)
        {
            var root = ScreenText.Build();
            var dialog = Dialogs.Front;
            Func<ScreenNode, bool> allowed = dialog != null
                ? (n => n.Item is DialogButton b && b.Dialog == dialog)
                : (Func<ScreenNode, bool>)(n => !(n.Item is DialogButton));
            // What takes the tap itself (or holds the one view that does) wins over what passes it up.
            var node = Find(root, target, allowed, n => TouchAction(n, out _) != null, n => TapsItself(n) && TouchAction(n, out _) != null);
            if (node == null)
            {
                if (dialog != null)
                    throw new ScreenException($"A dialog is open; tap one of its buttons: {string.Join(", ", dialog.Buttons)}");
                throw new ScreenException($"Nothing called \"{target}\" is on the screen.");
            }
            var action = TouchAction(node, out var why);
            if (action == null)
            {
                // Nothing takes the tap where the node is: try what it holds, as a finger on its middle would.
                foreach (var inner in node.Descendants())
                {
                    action = TapAction(inner, out _);
                    if (action != null)
                    {
                        node = inner;
                        break;
                    }
                }
            }
            // A control printed as one node (an app's check box, say) still holds views: the finger reaches them.
            if (action == null && node.Element != null)
                action = ElementsIn(node.Element).Select(e => TapAction(new ScreenNode { Element = e }, out _)).FirstOrDefault(a => a != null);
            if (action == null)
                throw new ScreenException($"Tapping {Describe(node)} does nothing{(why == null ? "" : ": " + why)}.");
            action();
            return "Tapped " + Describe(node) + (node.Text == null && node.Texts.Count > 0 ? $" \"{node.Texts[0]}\"" : "");
        }

        /// <summary>
        /// A view without a tap handler of its own that holds exactly one view that takes taps (an
        /// app's check box, a menu item) passes a finger on its middle to that view, not to its parents.
        /// </summary>
        static Action TouchAction(ScreenNode node, out string why)
        {
            var inner = node.Item == null ? InnerTarget(node.Element) : null;
            return TapAction(inner == null ? node : new ScreenNode { Element = inner }, out why);
        }

        static bool TapsItself(ScreenNode n) =>
            n.Item != null || n.Element is Cell || (n.Element != null && (TakesTap(n.Element) || InnerTarget(n.Element) != null));

        static bool TakesTap(Element e) =>
            e is Button || e is ImageButton || e is Switch || e is Xamarin.Forms.CheckBox || e is RadioButton || e is InputView
            || (e is View v && v.GestureRecognizers.Any(g => g is TapGestureRecognizer || g is ClickGestureRecognizer));

        static Element InnerTarget(Element e)
        {
            if (!(e is View) || TakesTap(e))
                return null;
            var found = new List<Element>();
            Tappables(e, found);
            return found.Count == 1 ? found[0] : null;
        }

        static void Tappables(Element e, List<Element> found)
        {
            foreach (var c in ((IElementController)e).LogicalChildren)
            {
                if (found.Count > 1 || (c is VisualElement v && !v.IsVisible))
                    continue;
                if (TakesTap(c))
                    found.Add(c);
                else
                    Tappables(c, found);
            }
        }

        static IEnumerable<Element> ElementsIn(Element e) =>
            ((IElementController)e).LogicalChildren.Where(c => !(c is VisualElement v) || v.IsVisible).SelectMany(c => new[] { c }.Concat(ElementsIn(c)));

        /// <summary>What a tap on the node does, or null (with the reason) when nothing takes it.</summary>
        static Action TapAction(ScreenNode node, out string why)
        {
            why = null;
            switch (node.Item)
            {
                case DialogButton b:
                    return () => Dialogs.Answer(b.Dialog, b.Button);
                case SpanLink link:
                    return () =>
                    {
                        foreach (var g in link.Span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                            g.SendTapped(link.Label);
                    };
                case Pin pin:
                    return () => pin.SendInfoWindowClick();
                case MenuItem item:
                    if (!item.IsEnabled)
                    {
                        why = "it is disabled";
                        return null;
                    }
                    return () => ((IMenuItemController)item).Activate();
                case BackArrow _:
                    return () => Headless.ShownChain().OfType<NavigationPage>().LastOrDefault()?.PopAsync();
                case NativeLine line:
                    return () =>
                    {
                        if (!Activities.Tap(line.Activity, line.Line))
                            throw new ScreenException($"Tapping {line.Line} does nothing.");
                    };
                case ItemRow row when node.Element == null:
                    return () => Select(row.View, row.Item);
            }
            Element previous = null;
            for (var e = node.Element; e != null; previous = e, e = e.Parent)
            {
                if (e is VisualElement ve && !ve.IsEnabled)
                {
                    why = "it is disabled";
                    return null;
                }
                switch (e)
                {
                    case Button button:
                        return () => Click(button);
                    case ImageButton imageButton:
                        return () => Click(imageButton);
                    case Switch sw:
                        return () => ((IElementController)sw).SetValueFromRenderer(Switch.IsToggledProperty, !sw.IsToggled);
                    case Xamarin.Forms.CheckBox check:
                        return () => ((IElementController)check).SetValueFromRenderer(Xamarin.Forms.CheckBox.IsCheckedProperty, !check.IsChecked);
                    case RadioButton radio:
                        return () => ((IElementController)radio).SetValueFromRenderer(RadioButton.IsCheckedProperty, true);
                    case InputView input:
                        return () => Focus(input);
                    case Picker _:
                    case DatePicker _:
                    case TimePicker _:
                        // A tap on a picker, date picker or time picker does nothing here and asks
                        // for a pick instead, unlike Android, where the tap opens the picker's
                        // choice dialog.
                        why = "use pick to choose from it";
                        return null;
                    case View view when view.GestureRecognizers.Any(g => g is TapGestureRecognizer || g is ClickGestureRecognizer):
                        return () =>
                        {
                            // Every tap recognizer of the view fires on this one tap, whatever its
                            // NumberOfTapsRequired says, unlike Xamarin.Forms on Android, where a
                            // recognizer that asks for two taps fires only on a double tap.
                            foreach (var g in view.GestureRecognizers.ToList())
                            {
                                if (g is TapGestureRecognizer tap)
                                    tap.SendTapped(view);
                                else if (g is ClickGestureRecognizer click)
                                    click.SendClicked(view, ButtonsMask.Primary);
                            }
                        };
                    case SwitchCell switchCell:
                        return () => switchCell.On = !switchCell.On;
                    case Cell cell when cell.Parent is ListView list:
                        return () => RowTapped(list, cell);
                    case Cell cell:
                        return () => cellTapped.Invoke(cell, null);
                    case ItemsView items when previous != null:
                        {
                            var item = previous.BindingContext;
                            return () => Select(items, item);
                        }
                }
            }
            return null;
        }

        static void Click(IButtonController button)
        {
            button.SendPressed();
            button.SendReleased();
            button.SendClicked();
        }

        static void RowTapped(ListView list, Cell cell)
        {
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                var where = templated.GetGroupAndIndexOfItem(cell.BindingContext);
                list.NotifyRowTapped(where.Item1, where.Item2, cell);
            }
            else
                list.NotifyRowTapped(templated.IndexOf(cell), cell);
        }

        static void Select(ItemsView view, object item)
        {
            if (!(view is SelectableItemsView selectable) || selectable.SelectionMode == SelectionMode.None)
                return;
            if (selectable.SelectionMode == SelectionMode.Single)
                selectable.SelectedItem = item;
            else if (selectable.SelectedItems.Contains(item))
                selectable.SelectedItems.Remove(item);
            else
                selectable.SelectedItems.Add(item);
        }

        // ----- focus and typing -----

        static void SetFocused(VisualElement element, bool value)
        {
            if (element.IsFocused != value)
                ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, value);
        }

        /// <summary>Moves the focus to the element; the one that had it loses it.</summary>
        static void Focus(VisualElement element)
        {
            if (focused != null && focused != element)
                SetFocused(focused, false);
            focused = element;
            SetFocused(element, true);
        }

        /// <summary>The focused entry left the screen: it loses the focus, as its native view is detached.</summary>
        internal static void DropFocusIfGone()
        {
            if (focused == null)
                return;
            var top = Headless.TopPage;
            Element e = focused;
            while (e != null && e != top)
                e = e.Parent;
            if (e == null)
            {
                var gone = focused;
                focused = null;
                SetFocused(gone, false);
            }
        }

        internal static void ForgetFocus() => focused = null;

        static bool IsInput(ScreenNode n) => n.Element is InputView && (n.Kind == "Entry" || n.Kind == "Editor" || n.Kind == "SearchBar");

        /// <summary>
        /// The input named by the start of the words (the longest start that names one, or a quoted
        /// name), and the rest as the value. Names are matched as for taps, also by the label just
        /// before the input and by anything named that holds one input.
        /// </summary>
        static (ScreenNode node, string rest) SplitTarget(ScreenNode root, string words, Func<ScreenNode, bool> isTarget, Func<ScreenNode, bool> prefer = null)
        {
            words = words.Trim();
            if (words.StartsWith("\"", StringComparison.Ordinal))
            {
                int close = words.IndexOf('"', 1);
                if (close > 0)
                    return (FindTarget(root, words.Substring(1, close - 1), isTarget, prefer), words.Substring(close + 1).TrimStart());
            }
            var parts = words.Split(' ');
            for (int k = parts.Length; k >= 1; k--)
            {
                var name = string.Join(" ", parts.Take(k));
                var node = FindTarget(root, name, isTarget, prefer);
                if (node != null)
                    return (node, string.Join(" ", parts.Skip(k)));
            }
            return (null, words);
        }

        static ScreenNode FindTarget(ScreenNode root, string name, Func<ScreenNode, bool> isTarget, Func<ScreenNode, bool> prefer)
        {
            prefer = prefer ?? (n => true);
            var direct = Find(root, name, isTarget, prefer);
            if (direct != null && ExactlyNamed(direct, name))
                return direct;
            // A label or a named holder (e.g. a text box control) just before or around the input.
            var all = root.Descendants().ToList();
            var found = new List<ScreenNode>();
            foreach (var n in all)
            {
                if (!(string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase) || (n.Kind == "Label" && string.Equals(n.Text?.Trim().TrimEnd(':', '*').Trim(), name, StringComparison.OrdinalIgnoreCase))))
                    continue;
                var inside = n.Descendants().FirstOrDefault(isTarget);
                if (inside != null)
                    found.Add(inside);
                else if (n.Kind == "Label")
                {
                    var after = all.Skip(all.IndexOf(n) + 1).FirstOrDefault(x => isTarget(x) || x.Kind == "Label" || x.Kind == "Button");
                    if (after != null && isTarget(after))
                        found.Add(after);
                }
            }
            return found.FirstOrDefault(prefer) ?? found.FirstOrDefault() ?? direct;
        }

        static bool ExactlyNamed(ScreenNode n, string name) =>
            TextIs(n, name, StringComparison.OrdinalIgnoreCase) || NameIs(n, name, StringComparison.OrdinalIgnoreCase);

        internal static string Type(string words)
        {
            var dialog = Dialogs.Front;
            if (dialog != null)
            {
                if (dialog.Kind != "Prompt")
                    throw new ScreenException($"A dialog is open; tap one of its buttons: {string.Join(", ", dialog.Buttons)}");
                // The prompt's own field takes the text; a quoted name before it is skipped.
                var text = words;
                if (text.StartsWith("\"", StringComparison.Ordinal) && text.IndexOf('"', 1) > 0)
                    text = text.Substring(text.IndexOf('"', 1) + 1).TrimStart();
                dialog.Input = text;
                return $"Typed \"{text}\" into the prompt";
            }
            var root = ScreenText.Build();
            // Of inputs that match equally, an empty one is taken first.
            var (node, rest) = SplitTarget(root, words, IsInput, n => string.IsNullOrEmpty(((InputView)n.Element).Text));
            if (node == null)
                throw new ScreenException($"No entry called \"{words}\" is on the screen.");
            var input = (InputView)node.Element;
            if (!input.IsEnabled)
                throw new ScreenException($"{Describe(node)} is disabled.");
            if (input.IsReadOnly)
                throw new ScreenException($"{Describe(node)} is read only.");
            Focus(input);
            var controller = (IElementController)input;
            // Typing first empties the input, so the typed words replace whatever it held, unlike
            // a real keyboard, which inserts keys at the cursor and leaves the old text in place.
            controller.SetValueFromRenderer(InputView.TextProperty, "");
            foreach (var c in rest)
            {
                var current = input.Text ?? "";
                if (input.MaxLength >= 0 && current.Length >= input.MaxLength)
                    break;
                if (input.Keyboard == Keyboard.Numeric && !(char.IsDigit(c) || c == '.' || c == '-' || c == ','))
                    continue;
                controller.SetValueFromRenderer(InputView.TextProperty, current + c);
            }
            // The keyboard's Done key.
            if (input is Entry entry)
                entry.SendCompleted();
            else if (input is SearchBar search)
                ((ISearchBarController)search).OnSearchButtonPressed();
            return $"Typed \"{rest}\" into {node.Kind}{(node.Name == null ? "" : " " + node.Name)}";
        }

        // ----- pickers -----

        static bool IsPicker(ScreenNode n) => n.Element is Picker || n.Element is DatePicker || n.Element is TimePicker;

        internal static string Pick(string words)
        {
            if (Dialogs.Front != null)
                throw new ScreenException($"A dialog is open; tap one of its buttons: {string.Join(", ", Dialogs.Front.Buttons)}");
            var root = ScreenText.Build();
            var (node, rest) = SplitTarget(root, words, IsPicker);
            if (node == null)
                throw new ScreenException($"No picker called \"{words}\" is on the screen.");
            var element = (VisualElement)node.Element;
            if (!element.IsEnabled)
                throw new ScreenException($"{Describe(node)} is disabled.");
            var controller = (IElementController)element;
            string chosen;
            switch (element)
            {
                case Picker picker:
                    {
                        var items = picker.Items.ToList();
                        int index = items.FindIndex(i => i == rest);
                        if (index < 0)
                            index = items.FindIndex(i => string.Equals(i, rest, StringComparison.OrdinalIgnoreCase));
                        if (index < 0)
                            index = items.FindIndex(i => i != null && i.IndexOf(rest, StringComparison.OrdinalIgnoreCase) >= 0);
                        if (index < 0)
                            throw new ScreenException($"{Describe(node)} has no \"{rest}\".");
                        Focus(picker);
                        controller.SetValueFromRenderer(Picker.SelectedIndexProperty, index);
                        chosen = items[index];
                        break;
                    }
                case DatePicker datePicker:
                    {
                        if (!DateTime.TryParse(rest, CultureInfo.CurrentCulture, DateTimeStyles.None, out var date)
                            && !DateTime.TryParse(rest, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                            throw new ScreenException($"\"{rest}\" is not a date.");
                        if (date.Date < datePicker.MinimumDate || date.Date > datePicker.MaximumDate)
                            throw new ScreenException($"{rest} is outside the dates {Describe(node)} offers.");
                        Focus(datePicker);
                        controller.SetValueFromRenderer(DatePicker.DateProperty, date.Date);
                        chosen = date.ToString("d", CultureInfo.CurrentCulture);
                        break;
                    }
                case TimePicker timePicker:
                    {
                        if (!DateTime.TryParse(rest, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out var time))
                            throw new ScreenException($"\"{rest}\" is not a time.");
                        Focus(timePicker);
                        controller.SetValueFromRenderer(TimePicker.TimeProperty, time.TimeOfDay);
                        chosen = time.ToString("t", CultureInfo.CurrentCulture);
                        break;
                    }
                default:
                    throw new ScreenException($"{Describe(node)} is not a picker.");
            }
            // The picker dialog closes.
            focused = null;
            SetFocused(element, false);
            return $"Picked {chosen} in {node.Kind}{(node.Name == null ? "" : " " + node.Name)}";
        }
    }
}
