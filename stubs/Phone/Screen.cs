// Stand-in for the phone's renderer: shows the current page, the menu and the dialogs as text, one line per thing seen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Syncfusion.XForms.EffectsView;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public partial class Host
    {
        /// <summary>The page on top: a modal page, else the Shell's (whose content page is made here, as its renderer does), unwrapped from navigation pages.</summary>
        static Page CurrentPage(Page main)
        {
            if (main is Shell shell && shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
                content.GetOrCreateContent();
            var page = main.Navigation.ModalStack.LastOrDefault() ?? (main is Shell s ? s.CurrentPage ?? s : main);
            while (true)
            {
                if (page is NavigationPage navigation) page = navigation.CurrentPage;
                else if (page is FlyoutPage flyout) page = flyout.Detail;
                else return page;
            }
        }

        static IEnumerable<Element> MenuElements(Shell shell) =>
            ((IShellController)shell).GenerateFlyoutGrouping().SelectMany(group => group);

        static string MenuTitle(Element element) => element is MenuItem item ? item.Text : (element as BaseShellItem)?.Title;

        string Render()
        {
            var main = Application.Current?.MainPage;
            if (main == null) return "(the screen is blank)\n";
            var page = CurrentPage(main);
            // Xamarin.Forms platform code sets IsPlatformEnabled when it attaches a renderer to a
            // page. Here it is set again on every render, but only on the main page and on the
            // pages in the current page's parent chain.
            main.IsPlatformEnabled = true;
            for (Element e = page; e != null; e = e.Parent)
                if (e is Page p) p.IsPlatformEnabled = true;
            // A Xamarin.Forms platform sends Appearing and Disappearing when navigation shows or
            // hides a page. Here they are sent only at the next render after the top page has
            // changed. So a page that is pushed and popped between two renders gets neither event.
            if (page != shown)
            {
                shown?.SendDisappearing();
                shown = page;
                page.SendAppearing();
            }
            var screen = new Screen();
            var text = new StringBuilder();
            var shell = main as Shell;
            if (shell != null && shell.FlyoutIsPresented && main.Navigation.ModalStack.Count == 0)
            {
                text.Append("== Menu ==\n");
                screen.Walk(((IShellController)shell).FlyoutHeader, null);
                foreach (var element in MenuElements(shell))
                {
                    string title = MenuTitle(element), badge = element.GetType().GetProperty("BadgeText")?.GetValue(element) as string;
                    bool current = element == shell.CurrentItem || element == shell.CurrentItem?.CurrentItem;
                    screen.Add("menu", element, title, "> " + title + (string.IsNullOrEmpty(badge) ? "" : " (" + badge + ")") + (current ? "  *" : ""),
                        () => ((IShellController)shell).OnFlyoutItemSelected(element));
                }
            }
            else
            {
                bool canGoBack = main.Navigation.ModalStack.Count > 0 || page.Navigation.NavigationStack.Count > 1;
                string title = page.Title;
                if (string.IsNullOrEmpty(title) && shell != null) title = shell.CurrentItem?.CurrentItem?.Title ?? shell.CurrentItem?.Title;
                text.Append(canGoBack ? "< " : "").Append("== ").Append(title).Append(" ==").Append(page.IsBusy ? " (busy)" : "").Append('\n');
                foreach (var toolbarItem in page.ToolbarItems)
                {
                    string name = string.IsNullOrEmpty(toolbarItem.Text) ? AutomationProperties.GetName(toolbarItem) ?? ImageName(toolbarItem.IconImageSource) : toolbarItem.Text;
                    screen.Add("toolbar", toolbarItem, name, "[toolbar: " + name + "]" + (toolbarItem.IsEnabled ? "" : " (disabled)"),
                        toolbarItem.IsEnabled ? () => ((IMenuItemController)toolbarItem).Activate() : null);
                }
                screen.Walk(page, null);
                foreach (var popup in SfPopupLayout.OpenPopups.ToList())
                {
                    screen.Add("label", null, null, "-- popup --");
                    foreach (var child in ((IElementController)popup.PopupView).LogicalChildren)
                        screen.Walk(child, null);
                }
            }
            items = screen.Items;
            foreach (var item in items) text.Append(item.Line).Append('\n');
            foreach (var dialog in dialogs)
                text.Append(dialog switch
                {
                    AlertArguments a => $"-- alert: {a.Title} --\n{a.Message}\n{Buttons(a.Accept, a.Cancel)}\n",
                    ActionSheetArguments a => $"-- action sheet: {a.Title} --\n{Buttons((a.Buttons ?? new string[0]).Append(a.Destruction).Append(a.Cancel).ToArray())}\n",
                    PromptArguments a => $"-- prompt: {a.Title} --\n{a.Message}\n{a.Placeholder}: <{a.InitialValue}>\n{Buttons(a.Accept, a.Cancel)}\n",
                    _ => "",
                });
            foreach (var request in requests)
                text.Append($"-- the phone asks: {request.Prompt} --\n");
            return text.ToString();
        }

        /// <summary>A stand-in control's own user gesture (Tap, Hold, Swipe, Toggle), as its renderer would call it.</summary>
        static Action UserAction(object target, string name)
        {
            var method = target.GetType().GetMethod(name, Type.EmptyTypes);
            return method == null || method.DeclaringType.Assembly == typeof(Element).Assembly ? null : () => method.Invoke(target, null);
        }

        static string Buttons(params string[] buttons) => string.Join(" ", buttons.Where(b => b != null).Select(b => "[" + b + "]"));

        static string ImageName(ImageSource source) => source switch
        {
            FileImageSource file => file.File,
            UriImageSource uri => uri.Uri?.ToString(),
            null => null,
            _ => source.GetType().Name,
        };

        /// <summary>A switch-like control's on/off property (Switch, CheckBox, RadioButton, SwitchCell and look-alikes).</summary>
        static PropertyInfo SwitchProperty(Element e) => new[] { "IsToggled", "IsChecked", "IsOn", "On" }
            .Select(name => e.GetType().GetProperty(name))
            .FirstOrDefault(p => p != null && p.CanWrite && (p.PropertyType == typeof(bool) || p.PropertyType == typeof(bool?)));

        /// <summary>Builds the items of a screen by walking the visible elements in reading order.</summary>
        class Screen
        {
            public readonly List<Item> Items = new List<Item>();
            string lastText;

            public Item Add(string kind, Element element, string name, string line, Action tap = null)
            {
                var item = new Item { Kind = kind, Element = element, Name = name, Line = line, Tap = tap };
                if (name != null) item.Parts.Add(name);
                Items.Add(item);
                return item;
            }

            void AddText(string text, Item row)
            {
                if (string.IsNullOrWhiteSpace(text)) return;
                lastText = text = text.Trim();
                if (row != null) row.Parts.Add(text);
                else Add("label", null, text, text);
            }

            /// <summary>A control's name: its own text, the hint of the input layout around it, or the text just before it.</summary>
            string NameOf(Element e, string own)
            {
                if (!string.IsNullOrEmpty(own)) return own;
                for (var parent = e.Parent; parent != null && !(parent is Page); parent = parent.Parent)
                    if (parent.GetType().GetProperty("Hint")?.GetValue(parent) is string hint && hint.Length > 0) return hint;
                return lastText;
            }

            /// <summary>True when the input layout around a field is in its error state (drawn in the error colour).</summary>
            static bool InError(Element e)
            {
                for (var parent = e.Parent; parent != null && !(parent is Page); parent = parent.Parent)
                    if (parent.GetType().GetProperty("HasError")?.GetValue(parent) is bool error) return error;
                return false;
            }

            static string State(Element e, string text) => text + (e is VisualElement v && !v.IsEnabled ? " (disabled)" : "");

            void Row(Element element, Action tap, Action<Item> fill)
            {
                var row = Add("row", element, null, null, tap);
                row.Hold = UserAction(element, "Hold");
                row.Swipe = UserAction(element, "Swipe");
                fill(row);
                if (row.Parts.Count == 0 && (element as Image ?? ((IElementController)element).Descendants().OfType<Image>().FirstOrDefault()) is Image image)
                    row.Parts.Add(AutomationProperties.GetName(image) ?? AutomationProperties.GetHelpText(image) ?? "image " + ImageName(image.Source));
                if (row.Parts.Count == 0) Items.Remove(row);
                row.Line = (tap == null ? "" : "> ") + string.Join(" · ", row.Parts);
            }

            /// <summary>
            /// A tappable element (tap gesture, or a control's own Tap()) makes a row of the texts inside it; a tap goes to
            /// the innermost row. An effects view passes its touch on to the row around it, and counts only when listened to.
            /// </summary>
            public void Walk(Element e, Item row)
            {
                if (e == null || e is VisualElement visual && !visual.IsVisible || e is PopupView) return;
                var gesture = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                var tap = gesture != null ? () => gesture.SendTapped((View)e) : UserAction(e, "Tap");
                if (gesture == null && e is SfEffectsView && typeof(SfEffectsView).GetField("AnimationCompleted", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(e) == null)
                    tap = null;
                if (tap != null && !(e is Button) && SwitchProperty(e) == null && row?.Element != e)
                {
                    if (row == null || gesture != null || !(e is SfEffectsView))
                    {
                        Row(e, tap, r => Inside(e, r));
                        return;
                    }
                    var outer = row.Tap;
                    row.Tap = () => { tap(); outer?.Invoke(); };
                }
                Inside(e, row);
            }

            void Inside(Element e, Item row)
            {
                switch (e)
                {
                    case Label label:
                        AddText(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text, row);
                        return;
                    case Button button:
                        string text = button.Text ?? ImageName(button.ImageSource);
                        Add("button", button, text, State(e, "[" + text + "]"), button.SendClicked);
                        return;
                    case ImageButton imageButton:
                        string source = ImageName(imageButton.Source);
                        Add("button", imageButton, source, State(e, "[image " + source + "]"), ((IButtonController)imageButton).SendClicked);
                        return;
                    case InputView input:
                        string field = NameOf(input, input.GetType().GetProperty("Placeholder")?.GetValue(input) as string);
                        // A password Entry shows the platform's own mask characters. This stub
                        // prints one asterisk per character instead, and an empty value for null
                        // text.
                        string value = input is Entry entry && entry.IsPassword ? new string('*', input.Text?.Length ?? 0) : input.Text;
                        Add("field", input, field, State(e, field + ": <" + value + ">") + (InError(input) ? " (error)" : ""));
                        return;
                    case Picker picker:
                        Picked(picker, picker.Title, picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "");
                        return;
                    case DatePicker date:
                        Picked(date, null, date.Date.ToString(string.IsNullOrEmpty(date.Format) ? "d" : date.Format));
                        return;
                    case TimePicker time:
                        Picked(time, null, DateTime.Today.Add(time.Time).ToString(string.IsNullOrEmpty(time.Format) ? "t" : time.Format));
                        return;
                    case EntryCell cell:
                        Add("field", cell, cell.Label ?? cell.Placeholder, (cell.Label ?? cell.Placeholder) + ": <" + cell.Text + ">");
                        return;
                    case WebView web:
                        AddText("web page " + ((web.Source as UrlWebViewSource)?.Url ?? "(html)"), row);
                        return;
                    case ZXing.Net.Mobile.Forms.ZXingBarcodeImageView code:
                        // ZXingBarcodeImageView draws the barcode as a picture. This stub prints
                        // the barcode format and matrix size instead, then the text that ZXing
                        // decodes back from that matrix, and nothing at all while Matrix is null.
                        AddText(code.Matrix == null ? null : $"{code.BarcodeFormat} image {code.Matrix.Width}x{code.Matrix.Height}, reads: {Read(code.Matrix)}", row);
                        return;
                    case ActivityIndicator indicator:
                        if (indicator.IsRunning) AddText("(busy)", row);
                        return;
                    case Syncfusion.SfChart.XForms.SfChart chart:
                        // Nothing is drawn: each data point shows as the tooltip a tap on it would show.
                        foreach (var series in chart.Series)
                            foreach (var point in series.DataPoints.Where(p => !double.IsNaN(p.YValue)))
                                if (series.TooltipTemplate?.CreateContent() is View tip)
                                {
                                    tip.BindingContext = point.Item;
                                    Row(tip, null, r => Inside(tip, r));
                                }
                                else AddText(point.XValue + ": " + point.YValue, null);
                        return;
                    case ListView list:
                        Walk(list.Header as View, row);
                        var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                        for (int g = 0; g < (list.IsGroupingEnabled ? templated.Count : 1); g++)
                        {
                            var group = list.IsGroupingEnabled ? templated.GetGroup(g) : templated;
                            if (list.IsGroupingEnabled) Cell(group.HeaderContent, null);
                            for (int i = 0; i < group.Count; i++)
                            {
                                int groupIndex = g, index = i;
                                var cell = group[i];
                                Cell(cell, () => list.NotifyRowTapped(groupIndex, index, cell));
                            }
                        }
                        Walk(list.Footer as View, row);
                        return;
                    case TableView table:
                        var model = ((ITableViewController)table).Model;
                        for (int s = 0; s < model.GetSectionCount(); s++)
                        {
                            AddText(model.GetSectionTitle(s), null);
                            for (int r = 0; r < model.GetRowCount(s); r++)
                            {
                                int section = s, index = r;
                                Cell(model.GetCell(s, r), () => model.RowSelected(section, index));
                            }
                        }
                        return;
                }
                var type = e.GetType();
                if (SwitchProperty(e) is PropertyInfo toggle && !((IElementController)e).Descendants().Any(d => SwitchProperty(d) != null))
                {
                    string name = NameOf(e, type.GetProperty("Text")?.GetValue(e) as string);
                    var on = toggle.GetValue(e) as bool?;
                    Add("switch", e, name, State(e, name + ": " + (on == true ? "(on)" : on == false ? "(off)" : "(-)")),
                        UserAction(e, "Toggle") ?? UserAction(e, "Tap") ?? (() => toggle.SetValue(e, on != true)));
                    return;
                }
                if (type.GetProperty("Columns")?.GetValue(e) is IList<IList<object>> && type.GetMethod("Select", new[] { typeof(int), typeof(object) }) != null)
                {
                    var selected = type.GetProperty("SelectedItem")?.GetValue(e);
                    Picked(e, type.GetProperty("HeaderText")?.GetValue(e) as string,
                        selected is System.Collections.IEnumerable values && !(selected is string) ? string.Join(" ", values.Cast<object>()) : selected?.ToString());
                    return;
                }
                foreach (var child in ((IElementController)e).LogicalChildren)
                    Walk(child, row);
            }

            /// <summary>What a scanner reads from a drawn barcode (one byte per pixel, dark = set).</summary>
            static string Read(ZXing.Common.BitMatrix matrix)
            {
                var pixels = new byte[matrix.Width * matrix.Height];
                for (int y = 0; y < matrix.Height; y++)
                    for (int x = 0; x < matrix.Width; x++)
                        pixels[y * matrix.Width + x] = matrix[x, y] ? (byte)0 : (byte)255;
                var source = new ZXing.RGBLuminanceSource(pixels, matrix.Width, matrix.Height, ZXing.RGBLuminanceSource.BitmapFormat.Gray8);
                return new ZXing.MultiFormatReader().decode(new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(source)))?.Text ?? "(nothing)";
            }

            void Picked(Element picker, string title, string value)
            {
                string name = NameOf(picker, title);
                Add("picker", picker, name, State(picker, name + ": <" + value + "> v"));
            }

            void Cell(Cell cell, Action tap)
            {
                if (cell == null) return;
                if (cell is SwitchCell || cell is EntryCell)
                    Inside(cell, null);
                else
                    Row(cell, cell.IsEnabled ? tap : null, row =>
                    {
                        if (cell is TextCell text) { AddText(text.Text, row); AddText(text.Detail, row); }
                        else if (cell is ViewCell view) Walk(view.View, row);
                    });
            }
        }
    }
}
