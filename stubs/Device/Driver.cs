// Stand-in for the user of an Android device: finds views by their visible text and acts on them through the framework's hooks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using ElvaTor.Droid;
using Plugin.Segmented.Control;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfNumericUpDown.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace ElvaTor.Phone
{
    public class Driver
    {
        /// <summary>
        /// Every lookup polls until this time runs out, where a person would simply look at the
        /// screen. A step whose target has not appeared within 15 seconds fails with a
        /// TimeoutException that describes the current page.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(15);

        public static Driver Launch()
        {
            // A phone always has a locale, whatever the machine runs with: this one's is en-US.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");
            CultureInfo.CurrentCulture.ClearCachedData();
            Host.Start();
            Host.Run(() =>
            {
                Host.Popups.Clear();
                new MainActivity().Launch();
            });
            return new Driver();
        }

        public Page CurrentPage => Host.Run(() => Host.CurrentPage);

        public string Title => Host.Run(() => Host.CurrentPage?.Title);

        public IList<string> Texts() => Host.Run(() => Shown(Host.CurrentPage).SelectMany(TextsOf).ToList());

        public void Tap(string text)
        {
            // Unlike a finger, a tap is matched by text rather than by position and is delivered
            // through framework hooks: SendClicked, Activate, a selected index or a tab switch.
            // The fallback is the nearest ancestor's tap gestures or list row, so no view lying on
            // top can intercept the tap.
            Act(text, e => e is Button || e is MenuItem, e =>
            {
                switch (e)
                {
                    case Button button:
                        button.SendClicked();
                        return;
                    case MenuItem item:
                        item.Activate();
                        return;
                    case SegmentedControl segmented:
                        segmented.SelectedSegment = segmented.Children.ToList().FindIndex(o => o.Text == text);
                        return;
                    case Page tab when tab.Parent is TabbedPage tabbed:
                        tabbed.CurrentPage = tab;
                        return;
                    case SfSegmentedControl sfSegmented:
                        sfSegmented.SelectedIndex = ((IEnumerable<SfSegmentItem>)sfSegmented.ItemsSource).ToList().FindIndex(i => i.Text == text);
                        return;
                }
                for (var at = e; at != null; at = at.Parent)
                {
                    var taps = (at as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    if (taps?.Count > 0)
                    {
                        taps.ForEach(t => t.SendTapped((View)at));
                        return;
                    }
                    if (at is Cell cell && cell.Parent is ListView list)
                    {
                        list.NotifyRowTapped(list.TemplatedItems.ToList().IndexOf(cell), cell);
                        return;
                    }
                }
                throw new InvalidOperationException("Nothing to tap at \"" + text + "\"");
            });
        }

        public void Type(string placeholder, string text)
        {
            Act(placeholder, e => e is InputView || e is SfNumericUpDown, e =>
            {
                if (e is SfNumericUpDown numeric)
                {
                    numeric.SendFocusChanged(true);
                    numeric.Value = string.IsNullOrEmpty(text) ? null : numeric.ParsingMode == ParsingMode.Double ? (object)double.Parse(text, CultureInfo.InvariantCulture) : decimal.Parse(text, CultureInfo.InvariantCulture);
                    numeric.SendFocusChanged(false);
                    return;
                }
                var input = (InputView)e;
                input.Focus();
                // The whole text is set in one assignment between focus and unfocus instead of
                // being typed key by key, so TextChanged fires at most once per command.
                input.Text = text;
                input.Unfocus();
            });
        }

        public void Pick(string picker, string item)
        {
            Act(picker, e => e is Picker, e =>
            {
                var p = (Picker)e;
                var index = p.Items.IndexOf(item);
                if (index < 0)
                {
                    throw new InvalidOperationException("\"" + item + "\" is not one of " + string.Join(", ", p.Items));
                }
                p.SelectedIndex = index;
            });
        }

        public void Toggle(string label)
        {
            Act(label, e => e is Label, e =>
            {
                // A person would use the switch shown beside the label. Here the switch flipped is
                // the one under the label's parent with the closest Grid row, whatever its column.
                var toggle = Host.Descendants(e.Parent).OfType<Switch>().OrderBy(s => Math.Abs(Grid.GetRow(s) - Grid.GetRow(e))).First();
                toggle.IsToggled = !toggle.IsToggled;
            });
        }

        public void Refresh()
        {
            var list = WaitFor(() => Host.Run(() => Host.Descendants(Host.CurrentPage).OfType<ListView>().FirstOrDefault(l => l.IsPullToRefreshEnabled)), "a list to pull down");
            Host.Run(() => list.SendRefreshing());
        }

        public void Scan(string text)
        {
            var scanner = (ZXingScannerPage)WaitPage(p => p is ZXingScannerPage);
            // No camera is involved: the result is raised directly on the open scanner page and is
            // always reported as a QR code.
            Host.Run(() => scanner.RaiseScanResult(new ZXing.Result(text, null, null, ZXing.BarcodeFormat.QR_CODE)));
        }

        public void Back()
        {
            Host.Run(() =>
            {
                var navigation = Application.Current.MainPage.Navigation;
                if (Host.Popups.Count > 0)
                {
                    // Back closes the top popup first, then a modal page, then pops the current
                    // navigation stack, and does not wait for the pop to finish.
                    PopupNavigation.Instance.PopAsync();
                }
                else if (navigation.ModalStack.Count > 0)
                {
                    navigation.PopModalAsync();
                }
                else
                {
                    Host.CurrentPage.Navigation.PopAsync();
                }
            });
        }

        public Dialog Answer(string button)
        {
            var dialog = WaitFor(() => Host.Log.LastOrDefault(d => d.IsOpen && d.Buttons.Any(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase))), "an open dialog with \"" + button + "\"");
            Host.Run(() => dialog.Answer(dialog.Buttons.First(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase))));
            return dialog;
        }

        public Dialog WaitDialog(string text)
        {
            return WaitFor(() => Host.Log.LastOrDefault(d => (d.Title ?? "").Contains(text) || (d.Message ?? "").Contains(text)), "a dialog with \"" + text + "\"");
        }

        public Page WaitPage(string title) => WaitPage(p => p.Title == title, "the page \"" + title + "\"");

        public Page WaitPage(Func<Page, bool> match, string what = "the page")
        {
            return WaitFor(() => Host.Run(() => Host.CurrentPage is Page page && match(page) ? page : null), what);
        }

        public void WaitText(string text)
        {
            WaitFor(() => Texts().Any(t => t.Contains(text)) ? text : null, "the text \"" + text + "\"");
        }

        public T WaitFor<T>(Func<T> probe, string what) where T : class
        {
            var until = DateTime.UtcNow + Timeout;
            while (true)
            {
                var found = probe();
                if (found != null)
                {
                    return found;
                }
                if (DateTime.UtcNow > until)
                {
                    throw new TimeoutException("Waited in vain for " + what + "; " + Host.Run(() => Describe(Host.CurrentPage)) + string.Concat(Host.Errors.Select(x => "\n! " + x.Message)));
                }
                Thread.Sleep(50);
            }
        }

        void Act(string text, Func<Element, bool> preferred, Action<Element> action)
        {
            var element = WaitFor(() => Host.Run(() => Find(text, preferred)), "\"" + text + "\" on the page");
            Host.Run(() => action(element));
        }

        // "<text> @ <row text>" looks only inside the list row that shows the row text; an empty text finds a field without a placeholder.
        static Element Find(string text, Func<Element, bool> preferred)
        {
            var root = (Element)Host.Popups.LastOrDefault() ?? Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() ?? Application.Current.MainPage;
            var shown = Shown(Host.CurrentPage).Concat(Shown(root));
            var at = text.Split(new[] { " @ " }, 2, StringSplitOptions.None);
            if (at.Length > 1)
            {
                var row = shown.OfType<Cell>().FirstOrDefault(c => Shown(c).SelectMany(TextsOf).Any(t => t.Contains(at[1])));
                shown = row == null ? Enumerable.Empty<Element>() : Shown(row);
                text = at[0];
            }
            return shown
                .Select(e => (e, texts: TextsOf(e).Select(t => t.Trim()).ToList()))
                .Where(c => text.Length == 0 ? c.e is InputView input && string.IsNullOrEmpty(input.Placeholder) : c.texts.Any(t => t.Contains(text)))
                .OrderBy(c => c.texts.Contains(text) ? 0 : 1)
                .ThenBy(c => preferred(c.e) ? 0 : 1)
                .Select(c => c.e)
                .FirstOrDefault();
        }

        static IEnumerable<Element> Shown(Element root)
        {
            return root == null ? Enumerable.Empty<Element>() : Host.Descendants(root).Where(e => IsShown(e, root));
        }

        static bool IsShown(Element element, Element root)
        {
            for (var e = element; e != null && e != root; e = e.Parent)
            {
                if (e is VisualElement visual && !visual.IsVisible)
                {
                    return false;
                }
            }
            return true;
        }

        static IEnumerable<string> TextsOf(Element e)
        {
            IEnumerable<string> texts;
            switch (e)
            {
                case Label label:
                    texts = new[] { label.Text ?? label.FormattedText?.ToString() };
                    break;
                case Button button:
                    texts = new[] { button.Text };
                    break;
                case InputView input:
                    texts = new[] { input.Text, input.Placeholder };
                    break;
                case Picker picker:
                    texts = new[] { picker.Title, picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : null };
                    break;
                case MenuItem item:
                    texts = new[] { item.Text ?? (item.IconImageSource as FileImageSource)?.File ?? item.Icon?.File };
                    break;
                case Image image:
                    texts = new[] { (image.Source as FileImageSource)?.File };
                    break;
                case Page tab when tab.Parent is TabbedPage:
                    texts = new[] { tab.Title };
                    break;
                case WebView web:
                    texts = web.Text?.Split('\n');
                    break;
                case SfNumericUpDown numeric:
                    texts = new[] { numeric.Watermark, numeric.Value?.ToString() };
                    break;
                case SegmentedControl segmented:
                    texts = segmented.Children.Select(o => o.Text);
                    break;
                case SfSegmentedControl sfSegmented:
                    texts = (sfSegmented.ItemsSource as IEnumerable<SfSegmentItem>)?.Select(i => i.Text);
                    break;
                default:
                    texts = null;
                    break;
            }
            return (texts ?? Enumerable.Empty<string>()).Where(t => !string.IsNullOrEmpty(t));
        }

        public static string Describe(Page page)
        {
            if (page == null)
            {
                return "(no page)";
            }
            var lines = new List<string> { "== " + (page.Title ?? page.GetType().Name) + " (" + page.GetType().Name + ")" };
            foreach (var e in Shown(page))
            {
                var texts = TextsOf(e).ToList();
                if (e is Cell cell && cell.Parent is ListView)
                {
                    lines.Add("  row: " + string.Join(" | ", Shown(cell).SelectMany(TextsOf)));
                }
                else if (e is WebView web)
                {
                    lines.Add("  webview: " + (web.Source as UrlWebViewSource)?.Url);
                    lines.AddRange(texts.Select(t => "    " + t));
                }
                else if (texts.Count > 0 && !Ancestors(e).Any(a => a is Cell))
                {
                    var kind = e is InputView ? "entry" : e is MenuItem ? "toolbar" : e.GetType().Name.ToLowerInvariant();
                    lines.Add("  " + kind + ": " + (e is InputView input ? "[" + input.Placeholder + "] " + input.Text : string.Join(" / ", texts)));
                }
                else if (e is Switch toggle)
                {
                    lines.Add("  switch: " + (toggle.IsToggled ? "on" : "off"));
                }
            }
            return string.Join(Environment.NewLine, lines);
        }

        public static string Describe(Dialog dialog)
        {
            return "-- " + dialog.Kind + ": " + string.Join(" - ", new[] { dialog.Title, dialog.Message }.Where(t => !string.IsNullOrEmpty(t))) + string.Concat(dialog.Buttons.Select(b => " [" + b + "]"));
        }

        static IEnumerable<Element> Ancestors(Element e)
        {
            for (var at = e.Parent; at != null; at = at.Parent)
            {
                yield return at;
            }
        }
    }
}
