// Stands in for the phone's display (no vendor counterpart): what the screen shows, as text. The
// page in front (or the native activity in front) is read into a tree of visible elements, each
// with its kind, its name (the x:Name field that holds it, else its StyleId) and its text; list
// rows come from their templates as the platform would build them, open dialogs come last.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace DeviceStandIn
{
    /// <summary>One thing on the screen. Nodes that are not printed (plain layouts) still carry names for lookups.</summary>
    public sealed class ScreenNode
    {
        public string Kind { get; internal set; }
        public string Name { get; internal set; }
        public string Text { get; internal set; }
        public string Note { get; internal set; } = "";
        public bool Printed { get; internal set; } = true;
        /// <summary>The texts a tap or type can name this node by, besides its name.</summary>
        public List<string> Texts { get; } = new List<string>();
        public Element Element { get; internal set; }
        /// <summary>What a tap works on when not the element: a list row, a pin, a link span, a dialog button…</summary>
        public object Item { get; internal set; }
        public ScreenNode Parent { get; private set; }
        public List<ScreenNode> Children { get; } = new List<ScreenNode>();

        internal ScreenNode Add(ScreenNode child)
        {
            child.Parent = this;
            Children.Add(child);
            return child;
        }

        public IEnumerable<ScreenNode> Descendants()
        {
            foreach (var child in Children)
            {
                yield return child;
                foreach (var d in child.Descendants())
                    yield return d;
            }
        }

        public override string ToString() =>
            Kind + (string.IsNullOrEmpty(Name) ? "" : " " + Name) + (Text == null ? "" : ": " + Text) + Note;
    }

    internal sealed class ListRow
    {
        public ListView List;
        public int Group = -1;
        public int Index;
        public Cell Cell;
    }

    internal sealed class ItemRow
    {
        public ItemsView View;
        public object Item;
    }

    internal sealed class SpanLink
    {
        public Label Label;
        public Span Span;
    }

    internal sealed class DialogButton
    {
        public OpenDialog Dialog;
        public string Button;
    }

    internal sealed class NativeLine
    {
        public Android.App.Activity Activity;
        public string Line;
    }

    internal sealed class BackArrow
    {
    }

    public static class ScreenText
    {
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        /// <summary>
        /// Reads the screen (on the main loop). The root's children are the page's elements;
        /// open dialogs are nodes of kind "Dialog" at the end.
        /// </summary>
        public static ScreenNode Build()
        {
            var root = new ScreenNode { Kind = "Screen" };
            var activity = Activities.Top;
            if (activity != null && !(activity is Xamarin.Forms.Platform.Android.FormsAppCompatActivity))
            {
                var lines = Activities.ScreenLines(activity);
                root.Text = lines.FirstOrDefault();
                foreach (var line in lines.Skip(1))
                {
                    var colon = line.IndexOf(": ", StringComparison.Ordinal);
                    var node = root.Add(new ScreenNode
                    {
                        Kind = colon > 0 ? line.Substring(0, colon) : "View",
                        Text = colon > 0 ? line.Substring(colon + 2) : line,
                        Item = new NativeLine { Activity = activity, Line = line }
                    });
                    node.Texts.Add(node.Text);
                    node.Texts.Add(line);
                }
            }
            else if (activity == null && Phone.AppClosed)
            {
                root.Text = "(the app is closed)";
            }
            else
            {
                var chain = Headless.ShownChain();
                var page = chain.LastOrDefault();
                if (page == null)
                    root.Text = "(nothing shown yet)";
                else
                {
                    root.Text = page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\"");
                    root.Element = page;
                    if (Dialogs.Busy)
                        root.Note = " (busy)";
                    var names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
                    foreach (var container in chain.OfType<NavigationPage>())
                    {
                        var current = container.CurrentPage;
                        if (current == null || !NavigationPage.GetHasNavigationBar(current))
                            continue;
                        var bar = root.Add(new ScreenNode { Kind = "Title bar", Text = current.Title ?? "", Element = container });
                        if (container.Navigation.NavigationStack.Count > 1 && NavigationPage.GetHasBackButton(current))
                        {
                            var back = bar.Add(new ScreenNode { Kind = "Back arrow", Text = "<", Item = new BackArrow(), Printed = false });
                            back.Texts.Add("<");
                            bar.Note = " (<)";
                        }
                    }
                    Walk(page, root, names);
                    NameInputsByHolder(root);
                    foreach (var item in page.ToolbarItems)
                    {
                        var node = root.Add(new ScreenNode { Kind = "Toolbar item", Text = item.Text, Element = item, Item = item });
                        node.Texts.Add(item.Text);
                    }
                }
            }
            foreach (var dialog in Dialogs.Open)
            {
                var node = root.Add(new ScreenNode { Kind = "Dialog", Text = dialog.Kind, Item = dialog });
                foreach (var button in dialog.Buttons)
                {
                    var b = node.Add(new ScreenNode { Kind = "Dialog button", Text = button, Item = new DialogButton { Dialog = dialog, Button = button }, Printed = false });
                    b.Texts.Add(button);
                }
            }
            return root;
        }

        /// <summary>The screen as text: a heading line, one line per visible element, then open dialogs.</summary>
        public static string Render(ScreenNode root)
        {
            var sb = new StringBuilder();
            sb.Append("== ").Append(root.Text).Append(root.Note).Append(" ==\n");
            foreach (var child in root.Children)
                Render(child, 0, sb);
            return sb.ToString();
        }

        static void Render(ScreenNode node, int depth, StringBuilder sb)
        {
            if (node.Item is OpenDialog dialog)
            {
                foreach (var line in dialog.Lines())
                    sb.Append(line).Append('\n');
                return;
            }
            if (node.Printed)
            {
                sb.Append(' ', depth * 2).Append(node).Append('\n');
                depth++;
            }
            foreach (var child in node.Children)
                Render(child, depth, sb);
        }

        static bool Shown(Element e)
        {
            if (e is VisualElement v)
                return v.IsVisible && v.Opacity > 0 && v.HeightRequest != 0 && v.WidthRequest != 0;
            return true;
        }

        static bool IsFormsType(Type t) => t.Assembly == typeof(Element).Assembly || t.Assembly == typeof(Map).Assembly;

        /// <summary>The x:Name fields of app-defined elements: the outermost owner names an element.</summary>
        static void CollectNames(Element e, Dictionary<object, string> names)
        {
            // The x:Name fields XamlG generates come first, then the fields the code declares.
            var fields = new List<FieldInfo>();
            for (var t = e.GetType(); t != null && !IsFormsType(t); t = t.BaseType)
                fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly));
            foreach (var f in fields.OrderBy(f => f.IsDefined(typeof(System.CodeDom.Compiler.GeneratedCodeAttribute)) ? 0 : 1))
            {
                if (!typeof(Element).IsAssignableFrom(f.FieldType))
                    continue;
                var value = f.GetValue(e);
                if (value == null || ReferenceEquals(value, e) || names.ContainsKey(value))
                    continue;
                // A field the code declares (LastDupTextBox, say) does not rename an element that has a StyleId/x:Name.
                if (!f.IsDefined(typeof(System.CodeDom.Compiler.GeneratedCodeAttribute)) && !string.IsNullOrEmpty(((Element)value).StyleId) && ((Element)value).StyleId != "this")
                    continue;
                var name = f.Name;
                if (name.StartsWith("<", StringComparison.Ordinal))
                    name = name.Substring(1, name.IndexOf('>') - 1);
                names[value] = name;
            }
        }

        static string NameOf(Element e, Dictionary<object, string> names)
        {
            if (names.TryGetValue(e, out var name))
                return name;
            return string.IsNullOrEmpty(e.StyleId) || e.StyleId == "this" ? null : e.StyleId;
        }

        static IEnumerable<Element> Children(Element e)
        {
            IList<Element> children = ((IElementController)e).LogicalChildren.ToList();
            int from = 0;
            if (e is AbsoluteLayout)
            {
                // A later child filling the whole layout covers the ones before it, unless it is a
                // plain layout without a background of its own (what it holds floats over them).
                for (int i = children.Count - 1; i > 0; i--)
                    if (children[i] is View v && Shown(v) && !v.InputTransparent && !(v is Layout<View> && v.BackgroundColor.A <= 0)
                        && AbsoluteLayout.GetLayoutFlags(v) == AbsoluteLayoutFlags.All
                        && AbsoluteLayout.GetLayoutBounds(v) == new Rectangle(0, 0, 1, 1))
                    {
                        from = i;
                        break;
                    }
            }
            else if (e is Grid grid)
            {
                // A later opaque child spanning the whole grid covers the ones before it.
                int rows = Math.Max(1, grid.RowDefinitions.Count), columns = Math.Max(1, grid.ColumnDefinitions.Count);
                for (int i = children.Count - 1; i > 0; i--)
                    if (children[i] is View v && Shown(v) && !v.InputTransparent && v.BackgroundColor.A >= 1
                        && Grid.GetRow(v) == 0 && Grid.GetColumn(v) == 0
                        && Grid.GetRowSpan(v) >= rows && Grid.GetColumnSpan(v) >= columns)
                    {
                        from = i;
                        break;
                    }
            }
            return children.Skip(from);
        }

        static bool HasTap(Element e) =>
            e is View v && v.GestureRecognizers.Any(g => g is TapGestureRecognizer || g is ClickGestureRecognizer);

        static string CheckedProperty(Element e)
        {
            if (IsFormsType(e.GetType()))
                return null;
            foreach (var name in new[] { "Checked", "IsChecked" })
            {
                var p = e.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
                if (p != null && p.PropertyType == typeof(bool))
                    return name;
            }
            return null;
        }

        static void Walk(Element e, ScreenNode parent, Dictionary<object, string> names)
        {
            if (!Shown(e))
                return;
            CollectNames(e, names);
            var node = Describe(e, names);
            node.Element = e;
            node.Name = NameOf(e, names);
            if (e is VisualElement ve && !ve.IsEnabled && node.Printed)
                node.Note += " (disabled)";
            if (HasTap(e) && node.Printed)
                node.Note += " (tap)";
            parent.Add(node);
            if (node.Text != null && node.Kind != "Entry" && node.Kind != "Editor")
                node.Texts.Add(node.Text);
            // What TalkBack would read for it.
            var spoken = e.GetValue(AutomationProperties.NameProperty) as string;
            if (!string.IsNullOrEmpty(spoken))
            {
                node.Texts.Add(spoken);
                if (node.Text == null && node.Printed)
                    node.Text = $"\"{spoken}\"";
                else if (node.Kind == "CheckBox" && node.Printed)
                    node.Text += $" \"{spoken}\"";
            }
            var help = e.GetValue(AutomationProperties.HelpTextProperty) as string;
            if (!string.IsNullOrEmpty(help))
                node.Texts.Add(help);

            switch (e)
            {
                case Label label:
                    if (label.FormattedText != null)
                        foreach (var span in label.FormattedText.Spans.Where(s => s.GestureRecognizers.Any()))
                        {
                            var link = node.Add(new ScreenNode { Kind = "Link", Text = span.Text, Element = label, Item = new SpanLink { Label = label, Span = span }, Printed = false });
                            link.Texts.Add(span.Text);
                            node.Note += $" (link: {span.Text})";
                        }
                    return;
                case ListView list:
                    WalkList(list, node, names);
                    return;
                case CarouselView carousel:
                    WalkCarousel(carousel, node, names);
                    return;
                case ItemsView items:
                    WalkItems(items, node, names);
                    return;
                case TableView table:
                    foreach (var section in table.Root)
                    {
                        var s = node.Add(new ScreenNode { Kind = "Section", Text = section.Title, Printed = !string.IsNullOrEmpty(section.Title) });
                        foreach (var cell in section)
                            WalkCell(cell, s, names, null);
                    }
                    return;
                case Map map:
                    foreach (var pin in map.Pins)
                    {
                        var p = node.Add(new ScreenNode { Kind = "Pin", Text = pin.Label, Note = $" ({pin.Position})", Item = pin });
                        p.Texts.Add(pin.Label);
                        p.Texts.Add(pin.Label?.Trim().TrimEnd('>').Trim());
                    }
                    return;
            }
            if (node.Kind == "CheckBox" || node.Kind == "Picker" || node.Kind == "Entry" || node.Kind == "Editor" || node.Kind == "SearchBar")
                return;
            foreach (var child in Children(e))
                Walk(child, node, names);
        }

        static bool IsInputKind(ScreenNode n) =>
            n.Kind == "Entry" || n.Kind == "Editor" || n.Kind == "SearchBar" || n.Kind == "Picker" || n.Kind == "DatePicker" || n.Kind == "TimePicker";

        /// <summary>
        /// An input inside a named control of the app that holds only that input (a text box
        /// control, say) goes by the control's name; a name that only repeats the kind is dropped.
        /// </summary>
        static void NameInputsByHolder(ScreenNode root)
        {
            foreach (var node in root.Descendants().ToList())
            {
                if (node.Name != null && node.Name == node.Kind)
                    node.Name = null;
                if (!IsInputKind(node))
                    continue;
                for (var holder = node.Parent; holder != null && holder != root; holder = holder.Parent)
                {
                    if (holder.Printed || holder.Name == null)
                        continue;
                    if (holder.Descendants().Count(IsInputKind) == 1)
                    {
                        if (node.Name != null)
                            node.Texts.Add(node.Name);
                        node.Name = holder.Name;
                    }
                    break;
                }
            }
        }

        static ScreenNode Describe(Element e, Dictionary<object, string> names)
        {
            switch (e)
            {
                case Label label:
                    return new ScreenNode { Kind = "Label", Text = Transform(LabelText(label), label.TextTransform) };
                case Button button:
                    return new ScreenNode { Kind = "Button", Text = !string.IsNullOrEmpty(button.Text) ? Transform(button.Text, button.TextTransform) : Source(button.ImageSource) };
                case ImageButton imageButton:
                    return new ScreenNode { Kind = "ImageButton", Text = Source(imageButton.Source) };
                case Entry entry:
                    return Input("Entry", entry, entry.IsPassword);
                case Editor editor:
                    return Input("Editor", editor, false);
                case SearchBar search:
                    return Input("SearchBar", search, false);
                case Switch sw:
                    return new ScreenNode { Kind = "Switch", Text = sw.IsToggled ? "on" : "off" };
                case Xamarin.Forms.CheckBox check:
                    return new ScreenNode { Kind = "CheckBox", Text = check.IsChecked ? "[x]" : "[ ]" };
                case RadioButton radio:
                    return new ScreenNode { Kind = "RadioButton", Text = (radio.IsChecked ? "(o) " : "( ) ") + radio.Content };
                case Picker picker:
                    {
                        var items = picker.Items.ToList();
                        var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < items.Count ? items[picker.SelectedIndex] : null;
                        var node = new ScreenNode { Kind = "Picker", Text = selected ?? $"({picker.Title})", Note = " choices: " + string.Join(" | ", items) };
                        if (!string.IsNullOrEmpty(picker.Title))
                            node.Texts.Add(picker.Title);
                        return node;
                    }
                case DatePicker date:
                    return new ScreenNode { Kind = "DatePicker", Text = date.Date.ToString(string.IsNullOrEmpty(date.Format) ? "d" : date.Format, CultureInfo.CurrentCulture) };
                case TimePicker time:
                    return new ScreenNode { Kind = "TimePicker", Text = DateTime.Today.Add(time.Time).ToString(string.IsNullOrEmpty(time.Format) ? "t" : time.Format, CultureInfo.CurrentCulture) };
                case Slider slider:
                    return new ScreenNode { Kind = "Slider", Text = slider.Value.ToString(CultureInfo.InvariantCulture) };
                case Stepper stepper:
                    return new ScreenNode { Kind = "Stepper", Text = stepper.Value.ToString(CultureInfo.InvariantCulture) };
                case ProgressBar progress:
                    return new ScreenNode { Kind = "ProgressBar", Text = $"{progress.Progress:P0}" };
                case ActivityIndicator spinner:
                    return new ScreenNode { Kind = "Spinner", Text = "busy", Printed = spinner.IsRunning };
                case Image image:
                    return new ScreenNode { Kind = "Image", Text = Source(image.Source) };
                case WebView web:
                    return new ScreenNode { Kind = "WebView", Text = WebSource(web.Source) };
                case Map map:
                    return new ScreenNode { Kind = "Map", Text = map.VisibleRegion == null ? $"{map.Pins.Count} pins" : $"centre {map.VisibleRegion.Center}, {map.Pins.Count} pins" };
                case ListView _:
                    return new ScreenNode { Kind = "List" };
                case CarouselView _:
                    return new ScreenNode { Kind = "Carousel" };
                case ItemsView _:
                    return new ScreenNode { Kind = "Collection" };
                case TableView _:
                    return new ScreenNode { Kind = "Table" };
                case BoxView _:
                case IndicatorView _:
                    return new ScreenNode { Kind = e.GetType().Name, Printed = false };
            }
            var check2 = CheckedProperty(e);
            if (check2 != null)
                return new ScreenNode { Kind = "CheckBox", Text = (bool)e.GetType().GetProperty(check2).GetValue(e) ? "[x]" : "[ ]" };
            // A layout or content view: printed only when it takes taps itself.
            var kind = e.GetType();
            while (!IsFormsType(kind))
                kind = kind.BaseType;
            return new ScreenNode { Kind = kind.Name.Split('`')[0], Printed = HasTap(e) };
        }

        static ScreenNode Input(string kind, InputView input, bool password)
        {
            var text = input.Text;
            var placeholder = input.Placeholder;
            var node = new ScreenNode
            {
                Kind = kind,
                Text = string.IsNullOrEmpty(text) ? (string.IsNullOrEmpty(placeholder) ? "\"\"" : $"({placeholder})") : password ? "\"" + new string('*', text.Length) + "\"" : $"\"{text}\"",
                Note = (input.IsReadOnly ? " (read only)" : "") + (input.IsFocused ? " (focused)" : "")
            };
            if (!string.IsNullOrEmpty(placeholder))
                node.Texts.Add(placeholder);
            if (!string.IsNullOrEmpty(text))
                node.Texts.Add(text);
            return node;
        }

        static string Transform(string text, TextTransform transform)
        {
            if (text == null)
                return null;
            switch (transform)
            {
                case TextTransform.Uppercase: return text.ToUpper(CultureInfo.CurrentCulture);
                case TextTransform.Lowercase: return text.ToLower(CultureInfo.CurrentCulture);
                default: return text;
            }
        }

        static string LabelText(Label label)
        {
            if (label.FormattedText != null)
                return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            return label.Text ?? "";
        }

        static string Source(ImageSource source)
        {
            switch (source)
            {
                case null: return "(none)";
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.OriginalString;
                case FontImageSource font: return $"glyph {font.Glyph}";
                case StreamImageSource _: return "(picture)";
                default: return source.ToString();
            }
        }

        static string WebSource(WebViewSource source)
        {
            switch (source)
            {
                case null: return "(blank)";
                case UrlWebViewSource url: return url.Url;
                case HtmlWebViewSource html:
                    var text = System.Text.RegularExpressions.Regex.Replace(html.Html ?? "", "<[^>]*>", " ");
                    text = System.Text.RegularExpressions.Regex.Replace(text, @"\s+", " ").Trim();
                    return "html: " + (text.Length > 80 ? text.Substring(0, 80) + "…" : text);
                default: return source.ToString();
            }
        }

        static void WalkList(ListView list, ScreenNode node, Dictionary<object, string> names)
        {
            if (list.Header is View header)
                Walk(header, node, names);
            else if (list.Header != null)
                node.Add(new ScreenNode { Kind = "Header", Text = list.Header.ToString() });
            // Every cell of the list becomes a row here, with no scrolling, unlike Android, where
            // the list builds views only for the rows that fit on the screen.
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            int count = 0;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < templated.Count; g++)
                {
                    var group = templated.GetGroup(g);
                    var groupNode = node.Add(new ScreenNode { Kind = "Group", Printed = false });
                    if (group.HeaderContent != null)
                        WalkCell(group.HeaderContent, groupNode, names, null);
                    for (int i = 0; i < group.Count; i++, count++)
                        WalkCell(group[i], groupNode, names, new ListRow { List = list, Group = g, Index = i, Cell = group[i] });
                }
            }
            else
            {
                for (int i = 0; i < templated.Count; i++, count++)
                    WalkCell(templated[i], node, names, new ListRow { List = list, Index = i, Cell = templated[i] });
            }
            node.Text = count == 1 ? "1 item" : $"{count} items";
            if (list.Footer is View footer)
                Walk(footer, node, names);
            else if (list.Footer != null)
                node.Add(new ScreenNode { Kind = "Footer", Text = list.Footer.ToString() });
        }

        static void WalkCell(Cell cell, ScreenNode parent, Dictionary<object, string> names, ListRow row)
        {
            var index = row == null ? "" : " " + (row.Index + 1);
            ScreenNode node;
            switch (cell)
            {
                case SwitchCell sw:
                    node = new ScreenNode { Kind = "Switch", Text = sw.On ? "on" : "off", Note = " " + sw.Text };
                    node.Texts.Add(sw.Text);
                    break;
                case EntryCell entry:
                    node = new ScreenNode { Kind = "Entry", Text = string.IsNullOrEmpty(entry.Text) ? $"({entry.Placeholder})" : $"\"{entry.Text}\"", Note = " " + entry.Label };
                    node.Texts.Add(entry.Label);
                    node.Texts.Add(entry.Placeholder);
                    break;
                case TextCell text:
                    node = new ScreenNode { Kind = "Item" + index, Text = text.Text + (string.IsNullOrEmpty(text.Detail) ? "" : " / " + text.Detail) };
                    node.Texts.Add(text.Text);
                    node.Texts.Add(text.Detail);
                    break;
                default:
                    node = new ScreenNode { Kind = "Item" + index };
                    break;
            }
            node.Element = cell;
            node.Item = row;
            if (!cell.IsEnabled)
                node.Note += " (disabled)";
            if (cell.HasContextActions)
            {
                node.Note += " (actions: " + string.Join(", ", cell.ContextActions.Select(a => a.Text)) + ")";
                foreach (var action in cell.ContextActions)
                {
                    var a = node.Add(new ScreenNode { Kind = "Action", Text = action.Text, Element = action, Item = action, Printed = false });
                    a.Texts.Add(action.Text);
                }
            }
            parent.Add(node);
            if (cell is ViewCell viewCell && viewCell.View != null)
            {
                Headless.AttachRenderers(viewCell.View);
                Walk(viewCell.View, node, names);
            }
        }

        static IList<object> Items(ItemsView view) => view.ItemsSource?.Cast<object>().ToList() ?? new List<object>();

        /// <summary>The view the platform builds for an item from the item template, kept while the item is there.</summary>
        static View ItemView(ItemsView view, object item)
        {
            var map = itemViews.GetOrCreateValue(view);
            if (map.TryGetValue(item ?? DBNull.Value, out var existing))
                return existing;
            var template = view.ItemTemplate;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, view);
            View content;
            var created = template?.CreateContent();
            if (created is View v)
                content = v;
            else if (created is ViewCell cell)
                content = cell.View;
            else
                content = new Label { Text = item?.ToString() };
            content.BindingContext = item;
            view.AddLogicalChild(content);
            map[item ?? DBNull.Value] = content;
            Headless.AttachRenderers(content);
            return content;
        }

        static void ForgetGone(ItemsView view, IList<object> items)
        {
            var map = itemViews.GetOrCreateValue(view);
            foreach (var gone in map.Keys.Where(k => !items.Contains(k is DBNull ? null : k)).ToList())
            {
                view.RemoveLogicalChild(map[gone]);
                map.Remove(gone);
            }
        }

        static void WalkItems(ItemsView view, ScreenNode node, Dictionary<object, string> names)
        {
            var items = Items(view);
            ForgetGone(view, items);
            node.Text = items.Count == 1 ? "1 item" : $"{items.Count} items";
            if (items.Count == 0 && view.EmptyView != null)
            {
                if (view.EmptyView is View empty)
                    Walk(empty, node, names);
                else
                    node.Add(new ScreenNode { Kind = "Label", Text = view.EmptyView.ToString() });
            }
            var selected = view is SelectableItemsView s ? s : null;
            // Every item gets a view built from the template and a row of its own here, however
            // many items there are, unlike Android's CollectionView, which builds views only for
            // the items that fit on the screen.
            for (int i = 0; i < items.Count; i++)
            {
                var isSelected = selected != null && (Equals(selected.SelectedItem, items[i]) || (selected.SelectedItems?.Contains(items[i]) ?? false));
                var row = node.Add(new ScreenNode { Kind = "Item " + (i + 1), Note = isSelected ? " (selected)" : "", Item = new ItemRow { View = view, Item = items[i] } });
                Walk(ItemView(view, items[i]), row, names);
            }
        }

        static void WalkCarousel(CarouselView carousel, ScreenNode node, Dictionary<object, string> names)
        {
            var items = Items(carousel);
            ForgetGone(carousel, items);
            if (items.Count == 0)
            {
                node.Text = "no items";
                return;
            }
            var position = Math.Max(0, Math.Min(items.Count - 1, carousel.Position));
            node.Text = $"item {position + 1} of {items.Count}";
            var row = node.Add(new ScreenNode { Kind = "Item " + (position + 1), Printed = false, Item = new ItemRow { View = carousel, Item = items[position] } });
            Walk(ItemView(carousel, items[position]), row, names);
        }
    }
}
