// Part of the AndroidHost stand-in: shows the app's screen as text and finds what a touch names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace AndroidHost
{
    /// <summary>
    /// Walks the Forms page on screen (or the top popup): title, visible labels, entries, buttons
    /// and tappable views, the list's rows numbered from 1, then what is open above the app.
    /// </summary>
    public static class Screen
    {
        public static Page CurrentPage
        {
            get
            {
                var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
                if (popup != null)
                {
                    return popup;
                }

                var page = Application.Current?.MainPage;
                return page is NavigationPage navigation ? navigation.CurrentPage : page;
            }
        }

        public static string Render()
        {
            var text = new StringBuilder();
            var activity = Android.App.DeviceHost.CurrentActivity;
            var page = CurrentPage;
            if (!Android.App.DeviceHost.IsInForeground)
            {
                text.AppendLine("=== home screen (the app is in the background) ===");
            }
            else if (activity is Xamarin.Forms.Platform.Android.FormsAppCompatActivity && page != null)
            {
                text.AppendLine($"=== {page.Title} ===");
                var titleView = NavigationPage.GetTitleView(page);
                if (titleView != null)
                {
                    Walk(titleView, text, "");
                }

                Walk(page, text, "");
            }
            else
            {
                text.AppendLine($"=== {activity?.GetType().Name ?? "home screen"} ===");
            }

            foreach (var notification in Android.App.DeviceHost.Notifications)
            {
                text.AppendLine(notification.Describe());
            }

            if (Xamarin.Essentials.Clipboard.HasText)
            {
                text.AppendLine($"Clipboard: {Xamarin.Essentials.Clipboard.GetTextAsync().Result}");
            }

            if (UserDialogs.LoadingText != null)
            {
                text.AppendLine($"Loading: {UserDialogs.LoadingText}");
            }

            var open = OpenItemText();
            if (open != null)
            {
                text.AppendLine("> " + open.Replace("\n", "\n> "));
            }

            return text.ToString();
        }

        public static string OpenItemText()
        {
            return Xamarin.Essentials.Email.Open?.Describe()
                   ?? Android.App.DeviceHost.OpenItems.LastOrDefault()?.Describe()
                   ?? UserDialogs.Open?.Describe();
        }

        /// <summary>
        /// Answers the item on top; false when nothing is open.
        /// </summary>
        public static bool Answer(string line)
        {
            if (Xamarin.Essentials.Email.Open != null)
            {
                Xamarin.Essentials.Email.Open.Answer(line);
            }
            else if (Android.App.DeviceHost.OpenItems.Count > 0)
            {
                Android.App.DeviceHost.OpenItems.Last().Answer(line);
            }
            else if (UserDialogs.Open != null)
            {
                UserDialogs.Open.Answer(line);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The visible elements of the page, or of row n of its list, in screen order.
        /// </summary>
        public static List<Element> Elements(int row = 0)
        {
            var all = new List<Element>();
            if (CurrentPage != null)
            {
                var titleView = NavigationPage.GetTitleView(CurrentPage);
                if (row == 0 && titleView != null)
                {
                    Collect(titleView, all);
                }

                Collect(CurrentPage, all);
            }

            if (row == 0)
            {
                return all;
            }

            var list = all.OfType<ListView>().FirstOrDefault();
            var cells = list == null ? new List<Cell>() : Rows(list);
            var rowElements = new List<Element>();
            if (row <= cells.Count && cells[row - 1] is ViewCell cell && cell.View != null)
            {
                Collect(cell.View, rowElements);
            }

            return rowElements;
        }

        public static List<Cell> Rows(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            return Enumerable.Range(0, items.Count).Select(i => items[i]).ToList();
        }

        public static string Name(Element element)
        {
            switch (element)
            {
                case Button button:
                    return string.IsNullOrEmpty(button.Text) ? button.AutomationId : button.Text;
                case Label label:
                    return LabelText(label);
                case Entry entry:
                    return string.IsNullOrEmpty(entry.AutomationId) ? entry.Placeholder : entry.AutomationId;
                case Layout layout when string.IsNullOrEmpty(layout.AutomationId):
                    var labels = new List<Element>();
                    Collect(layout, labels);
                    return string.Join(" ", labels.OfType<Label>().Select(LabelText).Where(t => !string.IsNullOrEmpty(t)));
                default:
                    return (element as VisualElement)?.AutomationId;
            }
        }

        public static bool Tappable(Element element)
        {
            return element is Button || (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
        }

        public static bool Matches(Element element, string name)
        {
            return string.Equals(Name(element), name, StringComparison.OrdinalIgnoreCase)
                   || string.Equals((element as VisualElement)?.AutomationId, name, StringComparison.OrdinalIgnoreCase);
        }

        public static void Tap(Element element)
        {
            if (element is Button button)
            {
                ((IButtonController)button).SendClicked();
                return;
            }

            var view = (View)element;
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
            {
                // Every TapGestureRecognizer on the view fires once, whatever its
                // NumberOfTapsRequired, whereas on a device Xamarin.Forms fires a recognizer only
                // after that many taps, so one "tap" here also triggers double-tap handlers.
                tap.SendTapped(view);
            }
        }

        private static void Collect(Element element, List<Element> into)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }

            into.Add(element);
            if (element is ListView)
            {
                return;
            }

            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Collect(child, into);
            }
        }

        private static void Walk(Element root, StringBuilder text, string indent)
        {
            var elements = new List<Element>();
            Collect(root, elements);
            foreach (var element in elements)
            {
                var line = Describe(element);
                if (element is ListView list)
                {
                    var rows = Rows(list);
                    for (var i = 0; i < rows.Count; i++)
                    {
                        var parts = new List<Element>();
                        if (rows[i] is ViewCell cell && cell.View != null)
                        {
                            Collect(cell.View, parts);
                        }

                        text.AppendLine($"{indent}{i + 1}. " + string.Join("  ", parts.Select(Describe).Where(p => !string.IsNullOrEmpty(p))));
                    }
                }
                else if (!string.IsNullOrEmpty(line))
                {
                    text.AppendLine(indent + line);
                }
            }
        }

        private static string Describe(Element element)
        {
            switch (element)
            {
                case Button button:
                    return $"[{Name(button)}]";
                case Label label when !string.IsNullOrEmpty(LabelText(label)):
                    return Tappable(label) ? $"[{LabelText(label)}]" : LabelText(label);
                case Entry entry:
                    return $"{Name(entry)}: \"{(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}\"";
                case ZXingScannerView scanner when scanner.IsScanning:
                    return "(camera: scanning)";
                case ActivityIndicator indicator when indicator.IsRunning:
                    return "(busy)";
                case Image image when image.Source is FileImageSource file && !Tappable(image):
                    return $"(image {file.File})";
                case Image image when image.Source is StreamImageSource && !Tappable(image):
                    return "(image from the organisation's branding)";
                case View view when Tappable(view) && !(view is Label):
                    return $"[{Name(view)}]";
                default:
                    return null;
            }
        }

        private static string LabelText(Label label)
        {
            if (label.FormattedText != null)
            {
                return string.Concat(label.FormattedText.Spans.Select(s => s.FontAttributes.HasFlag(FontAttributes.Bold) ? $"**{s.Text}**" : s.Text));
            }

            return label.Text;
        }
    }
}
