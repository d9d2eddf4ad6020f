// Stand-in for the renderer's drawing of a page: instead of pixels, the phone stand-in reads the
// page on top into numbered text lines, one per visible element, in layout order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace DalnoviaHost
{
    /// <summary>One numbered element on screen.</summary>
    sealed class ScreenItem
    {
        public int Number;
        public Element Element;
        /// <summary>The text a finger sees (what Tap/Type/Pick/Check match against).</summary>
        public string Text;
        /// <summary>The printed form.</summary>
        public string Shown;
        /// <summary>What a tap does; null when the element is not tappable.</summary>
        public Action Tap;
    }

    static class ScreenReader
    {
        static readonly MethodInfo CellOnTapped = typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        /// <summary>The visible elements of a page, numbered from 1 in layout order.</summary>
        public static List<ScreenItem> Read(Page page)
        {
            var items = new List<ScreenItem>();
            if (page is ContentPage content && content.Content != null)
                Walk(content.Content, null, items);
            for (int i = 0; i < items.Count; i++)
                items[i].Number = i + 1;
            return items;
        }

        static void Add(List<ScreenItem> items, Element element, string text, string shown, Action tap)
        {
            if (element is VisualElement ve && !ve.IsEnabled)
                shown += " (disabled)";
            items.Add(new ScreenItem { Element = element, Text = text ?? "", Shown = shown, Tap = tap });
        }

        static void Walk(Element element, Action parentTap, List<ScreenItem> items)
        {
            // Only IsVisible hides an element here; an element with zero opacity or zero size,
            // which a real screen would not show, still gets a line.
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                return;
            Action ownTap = null;
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                ownTap = () =>
                {
                    if (!view.IsEnabled)
                        return;
                    foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        recognizer.SendTapped(view);
                };
            var tap = ownTap ?? parentTap;
            int before = items.Count;
            switch (element)
            {
                case Label label:
                    var text = label.Text ?? label.FormattedText?.ToString();
                    if (!string.IsNullOrEmpty(text) || tap != null)
                        Add(items, label, text, text ?? "", tap);
                    break;
                case Button button:
                    Add(items, button, button.Text, $"[Button {button.Text}]", button.SendClicked);
                    break;
                case ImageButton imageButton:
                    var name = ImageName(imageButton.Source);
                    Add(items, imageButton, name, $"[ImageButton {name}]", imageButton.SendClicked);
                    break;
                case Entry entry:
                    Add(items, entry, entry.Placeholder, $"[Entry {entry.Placeholder}: {(entry.IsPassword ? new string('•', entry.Text?.Length ?? 0) : entry.Text)}]", null);
                    break;
                case Editor editor:
                    Add(items, editor, editor.Placeholder, $"[Editor {editor.Placeholder}: {editor.Text}]", null);
                    break;
                case Picker picker:
                    var choices = string.Join(" | ", picker.Items.Select((item, i) => $"{i} {item}"));
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                    Add(items, picker, picker.Title, $"[Picker {picker.Title}: {selected}]  {choices}", null);
                    break;
                case DatePicker datePicker:
                    Add(items, datePicker, datePicker.Date.ToString("yyyy-MM-dd"), $"[Date {datePicker.Date:yyyy-MM-dd}]", null);
                    break;
                case TimePicker timePicker:
                    var time = timePicker.Time.ToString(@"hh\:mm");
                    Add(items, timePicker, time, $"[Time {time}]", null);
                    break;
                case CheckBox checkBox:
                    Add(items, checkBox, "", checkBox.IsChecked ? "[x]" : "[ ]", null);
                    break;
                case Switch toggle:
                    Add(items, toggle, "", toggle.IsToggled ? "[Switch on]" : "[Switch off]", null);
                    break;
                case Image image:
                    if (tap != null)
                    {
                        var imageName = ImageName(image.Source);
                        Add(items, image, imageName, $"[Image {imageName}]", tap);
                    }
                    break;
                case ScrollView scroll:
                    // The whole content is read, not just the part inside a real scroll view's
                    // viewport, so elements below the fold also get numbers.
                    Walk(scroll.Content, tap, items);
                    break;
                case ContentView contentView: // Frame too
                    Walk(contentView.Content, tap, items);
                    break;
                case Grid grid:
                    // Children are ordered by their row index, then their column index; spans do
                    // not affect the order, whereas on a real screen a spanning child covers
                    // several cells.
                    foreach (var child in grid.Children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn))
                        Walk(child, tap, items);
                    break;
                case Layout<View> layout:
                    foreach (var child in layout.Children)
                        Walk(child, tap, items);
                    break;
                case ListView list:
                    // Every templated row is listed, unlike a real ListView, which realizes only
                    // the rows that are scrolled into view.
                    var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    for (int i = 0; i < cells.Count; i++)
                    {
                        var cell = cells[i];
                        int index = i;
                        WalkCell(cell, () => list.NotifyRowTapped(index, cell), items);
                    }
                    break;
                case TableView table:
                    foreach (var section in table.Root ?? new TableRoot())
                    {
                        if (!string.IsNullOrEmpty(section.Title))
                            Add(items, table, section.Title, section.Title, null);
                        foreach (var cell in section)
                            WalkCell(cell, () => CellOnTapped.Invoke(cell, null), items);
                    }
                    break;
                case Layout other:
                    foreach (var child in ((ILayoutController)other).Children)
                        Walk(child, tap, items);
                    break;
            }
            // A tappable container with nothing to show still takes a finger.
            if (ownTap != null && items.Count == before && !(element is Label || element is Image))
                Add(items, element, "", "[tap area]", ownTap);
        }

        static void WalkCell(Cell cell, Action tap, List<ScreenItem> items)
        {
            // A disabled cell keeps a tap action that does nothing, so it is still printed with
            // the tap mark even though a tap has no effect.
            if (!cell.IsEnabled)
                tap = () => { };
            switch (cell)
            {
                case ViewCell viewCell:
                    int before = items.Count;
                    Walk(viewCell.View, tap, items);
                    if (items.Count == before)
                        Add(items, cell, "", "[cell]", tap);
                    break;
                case TextCell textCell: // ImageCell too
                    var text = string.IsNullOrEmpty(textCell.Detail) ? textCell.Text : textCell.Text + " / " + textCell.Detail;
                    Add(items, cell, text, text, tap);
                    break;
                case EntryCell entryCell:
                    Add(items, entryCell, entryCell.Label, $"[Entry {entryCell.Label} {entryCell.Placeholder}: {entryCell.Text}]", null);
                    break;
                case SwitchCell switchCell:
                    Add(items, switchCell, switchCell.Text, $"{switchCell.Text} [Switch {(switchCell.On ? "on" : "off")}]", null);
                    break;
                default:
                    Add(items, cell, "", $"[{cell.GetType().Name}]", tap);
                    break;
            }
        }

        /// <summary>A short name for an image: its file, address or embedded resource name.</summary>
        public static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case StreamImageSource stream:
                    // ImageSource.FromResource keeps the resource name only inside its closure.
                    var resource = FindString(stream.Stream?.Target, 3);
                    if (resource == null)
                        return "";
                    var parts = resource.Split('.');
                    return parts.Length >= 2 ? parts[parts.Length - 2] + "." + parts[parts.Length - 1] : resource;
                default:
                    return "";
            }
        }

        static string FindString(object closure, int depth)
        {
            if (closure == null || depth == 0)
                return null;
            foreach (var field in closure.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var value = field.GetValue(closure);
                if (value is string s)
                    return s;
                if (value is Delegate d && FindString(d.Target, depth - 1) is string inner)
                    return inner;
            }
            return null;
        }

        /// <summary>Prints one item: number, tap mark, text (continuation lines indented).</summary>
        public static string Line(ScreenItem item)
        {
            var head = $"{item.Number,3} {(item.Tap != null ? "*" : " ")} ";
            var lines = item.Shown.Replace("\r\n", "\n").Split('\n');
            return head + string.Join("\n" + new string(' ', head.Length), lines);
        }
    }
}
