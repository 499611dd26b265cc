// Stand-in for Xamarin.Forms: VisualElement, View and the controls (Label, Button, Entry, Picker, Switch, Image, WebView...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused)
        {
            VisualElement = visualElement;
            IsFocused = isFocused;
        }

        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue)
        {
            OldTextValue = oldTextValue;
            NewTextValue = newTextValue;
        }

        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value)
        {
            Value = value;
        }

        public bool Value { get; }
    }

    public class VisualElement : Element
    {
        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        public bool IsVisible { get => Get(true); set => Set(value); }
        public bool IsEnabled { get => Get(true); set => Set(value); }
        public double Opacity { get => Get(1.0); set => Set(value); }
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public Color BackgroundColor { get => Get(Color.Default); set => Set(value); }
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1.0);
        public double WidthRequest { get => Get(-1.0); set => Set(value); }
        public double HeightRequest { get => Get(-1.0); set => Set(value); }
        public double TranslationX { get => Get(0.0); set => Set(value); }
        public double TranslationY { get => Get(0.0); set => Set(value); }
        public double Rotation { get => Get(0.0); set => Set(value); }
        public FlowDirection FlowDirection { get => Get(FlowDirection.MatchParent); set => Set(value); }
        /// <summary>
        /// Position is fixed at 0 here, and size only echoes WidthRequest and HeightRequest, so an
        /// unset size reads -1; in Xamarin.Forms these values come from layout.
        /// </summary>
        public double X => 0;
        public double Y => 0;
        public double Width => WidthRequest;
        public double Height => HeightRequest;
        public bool IsFocused { get => Get(false); private set => Set(value); }

        ResourceDictionary resources;

        public ResourceDictionary Resources { get => resources ?? (resources = new ResourceDictionary()); set => resources = value; }

        /// <summary>
        /// Here Focus only flips IsFocused and raises Focused, and it always returns true;
        /// Xamarin.Forms asks the platform for focus and returns whether it was granted.
        /// </summary>
        public bool Focus()
        {
            if (!IsFocused)
            {
                IsFocused = true;
                Focused?.Invoke(this, new FocusEventArgs(this, true));
            }
            return true;
        }

        public void Unfocus()
        {
            if (IsFocused)
            {
                IsFocused = false;
                Unfocused?.Invoke(this, new FocusEventArgs(this, false));
            }
        }
    }

    public interface IGestureRecognizer
    {
    }

    public class GestureRecognizer : Element, IGestureRecognizer
    {
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public event EventHandler Tapped;

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer));
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }

        /// <summary>
        /// The command gets null as its parameter here, because this stub has no CommandParameter
        /// as Xamarin.Forms does.
        /// </summary>
        public void SendTapped(View sender)
        {
            var command = Command;
            if (command != null && command.CanExecute(null))
                command.Execute(null);
            Tapped?.Invoke(sender, EventArgs.Empty);
        }
    }

    public class View : VisualElement
    {
        public View()
        {
            GestureRecognizers = new ElementCollection<IGestureRecognizer>(this);
        }

        public LayoutOptions HorizontalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
        public LayoutOptions VerticalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
        public Thickness Margin { get => Get<Thickness>(); set => Set(value); }
        public IList<IGestureRecognizer> GestureRecognizers { get; }
    }

    public class Span
    {
        public string Text { get; set; }
        public Color TextColor { get; set; } = Color.Default;
        public double FontSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
    }

    public class FormattedString
    {
        public IList<Span> Spans { get; } = new List<Span>();

        public override string ToString()
        {
            return string.Concat(Spans.Select(s => s.Text));
        }
    }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));
        public string Text { get => Get<string>(); set => Set(value); }
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Label), Color.Default);
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public FormattedString FormattedText { get => Get<FormattedString>(); set => Set(value); }
        public double FontSize { get => Get(14.0); set => Set(value); }
        public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
        public TextAlignment HorizontalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
        public TextAlignment VerticalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
        public LineBreakMode LineBreakMode { get => Get(LineBreakMode.WordWrap); set => Set(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
    }

    public class Button : View
    {
        public event EventHandler Clicked;

        public string Text { get => Get<string>(); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public Color BorderColor { get => Get(Color.Default); set => Set(value); }
        public double BorderWidth { get => Get(-1.0); set => Set(value); }
        public int CornerRadius { get => Get(-1); set => Set(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        public double FontSize { get => Get(14.0); set => Set(value); }
        public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }

        public void SendClicked()
        {
            if (!IsEnabled)
                return;
            Command?.Execute(null);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class InputView : View
    {
        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text { get => Get<string>(); set => Set(value); }
        public string Placeholder { get => Get<string>(); set => Set(value); }
        public Color PlaceholderColor { get => Get(Color.Default); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public double FontSize { get => Get(14.0); set => Set(value); }
        public FontAttributes FontAttributes { get => Get<FontAttributes>(); set => Set(value); }
        public TextAlignment HorizontalTextAlignment { get => Get<TextAlignment>(); set => Set(value); }
        public Keyboard Keyboard { get => Get(Keyboard.Default); set => Set(value); }
        public bool IsReadOnly { get => Get(false); set => Set(value); }

        internal override void OnValueChanged(string name, object oldValue, object newValue)
        {
            if (name == nameof(Text))
                TextChanged?.Invoke(this, new TextChangedEventArgs((string)oldValue, (string)newValue));
        }
    }

    public class Entry : InputView
    {
        public event EventHandler Completed;

        public bool IsPassword { get => Get(false); set => Set(value); }

        public void SendCompleted()
        {
            if (IsEnabled)
                Completed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class SearchBar : InputView
    {
    }

    public class Image : View
    {
        public ImageSource Source { get => Get<ImageSource>(); set => Set(value); }
        public Aspect Aspect { get => Get(Aspect.AspectFit); set => Set(value); }
    }

    public class BoxView : View
    {
        public Color Color { get => Get(Color.Default); set => Set(value); }
    }

    public class Switch : View
    {
        public event EventHandler<ToggledEventArgs> Toggled;

        public bool IsToggled { get => Get(false); set => Set(value); }

        internal override void OnValueChanged(string name, object oldValue, object newValue)
        {
            if (name == nameof(IsToggled))
                Toggled?.Invoke(this, new ToggledEventArgs((bool)newValue));
        }
    }

    public class Picker : View
    {
        readonly ObservableCollection<string> items = new ObservableCollection<string>();
        bool resetting;

        public Picker()
        {
            items.CollectionChanged += (s, e) =>
            {
                if (!resetting)
                    ClampIndex();
            };
        }

        public event EventHandler SelectedIndexChanged;

        public string Title { get => Get<string>(); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public double FontSize { get => Get(14.0); set => Set(value); }
        /// <summary>
        /// Items stays writable here even while ItemsSource is set; Xamarin.Forms locks the list
        /// then and throws on any change.
        /// </summary>
        public IList<string> Items => items;
        public IList ItemsSource { get => Get<IList>(); set => Set(value); }
        public int SelectedIndex { get => Get(-1); set => Set(Math.Max(-1, Math.Min(value, items.Count - 1))); }
        public object SelectedItem { get => Get<object>(); set => Set(value); }
        public BindingBase ItemDisplayBinding { get => Get<BindingBase>(); set => Set(value); }

        void ClampIndex()
        {
            var index = SelectedIndex;
            if (index >= items.Count)
                SelectedIndex = index;
            else
                UpdateSelectedItem();
        }

        void UpdateSelectedItem()
        {
            var index = SelectedIndex;
            SelectedItem = index < 0 ? null : ItemsSource != null ? ItemsSource[index] : items[index];
        }

        void ResetItems()
        {
            resetting = true;
            items.Clear();
            if (ItemsSource != null)
                foreach (var item in ItemsSource)
                    items.Add(ItemDisplayBinding is Binding binding ? binding.Evaluate(item, null, typeof(string))?.ToString() : item?.ToString());
            resetting = false;
            ClampIndex();
        }

        internal override void OnValueChanged(string name, object oldValue, object newValue)
        {
            switch (name)
            {
                case nameof(ItemsSource):
                    if (oldValue is INotifyCollectionChanged oldList)
                        oldList.CollectionChanged -= OnItemsSourceChanged;
                    if (newValue is INotifyCollectionChanged newList)
                        newList.CollectionChanged += OnItemsSourceChanged;
                    ResetItems();
                    break;
                case nameof(ItemDisplayBinding):
                    if (ItemsSource != null)
                        ResetItems();
                    break;
                case nameof(SelectedIndex):
                    UpdateSelectedItem();
                    SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
                    break;
                case nameof(SelectedItem):
                    SelectedIndex = ItemsSource != null ? ItemsSource.IndexOf(newValue) : items.IndexOf(newValue as string);
                    break;
            }
        }

        void OnItemsSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ResetItems();
        }
    }

    public enum WebNavigationEvent { Back = 1, Forward, NewPage, Refresh }
    public enum WebNavigationResult { Success = 1, Cancel, Timeout, Failure }

    public class WebNavigationEventArgs : EventArgs
    {
        protected WebNavigationEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url)
        {
            NavigationEvent = navigationEvent;
            Source = source;
            Url = url;
        }

        public WebNavigationEvent NavigationEvent { get; }
        public WebViewSource Source { get; }
        public string Url { get; }
    }

    public class WebNavigatingEventArgs : WebNavigationEventArgs
    {
        public WebNavigatingEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) : base(navigationEvent, source, url)
        {
        }

        public bool Cancel { get; set; }
    }

    public class WebNavigatedEventArgs : WebNavigationEventArgs
    {
        public WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url, WebNavigationResult result) : base(navigationEvent, source, url)
        {
            Result = result;
        }

        public WebNavigationResult Result { get; }
    }

    public abstract class WebViewSource : BindableObject
    {
    }

    public class UrlWebViewSource : WebViewSource
    {
        public string Url { get; set; }
    }

    public class WebView : View
    {
        static readonly HttpClient Http = new HttpClient();
        WebViewSource loaded;

        // What the loaded page shows: its text, a line a block, without the markup.
        public string Text { get; private set; }

        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;

        public WebViewSource Source { get => Get<WebViewSource>(); set => Set(value); }

        internal override void OnValueChanged(string name, object oldValue, object newValue)
        {
            // In this stub, setting Source loads it at once only if the containing page has
            // already appeared.
            if (name == nameof(Source) && Page.Of(this)?.HasAppeared == true)
                Load();
        }

        internal void Load()
        {
            var source = Source;
            if (source == null || source == loaded)
                return;
            loaded = source;
            var url = (source as UrlWebViewSource)?.Url;
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            Navigating?.Invoke(this, navigating);
            if (navigating.Cancel)
                return;
            // Xamarin.Forms shows the page in a native browser, but this stub downloads it with
            // one shared HttpClient and keeps only its text. A timeout gives Timeout, and any
            // other error gives Failure with null Text. Navigated is raised on the main thread.
            Task.Run(async () =>
            {
                var result = WebNavigationResult.Failure;
                string text = null;
                try
                {
                    using (var response = await Http.GetAsync(url))
                    {
                        result = response.IsSuccessStatusCode ? WebNavigationResult.Success : WebNavigationResult.Failure;
                        text = PlainText(await response.Content.ReadAsStringAsync());
                    }
                }
                catch (TaskCanceledException)
                {
                    result = WebNavigationResult.Timeout;
                }
                catch (Exception)
                {
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    Text = text;
                    Navigated?.Invoke(this, new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, result));
                    if (Page.Of(this) is Page page && page.HasAppeared)
                        Host.OnPageShown(page);
                });
            });
        }

        static string PlainText(string html)
        {
            var blocks = Regex.Replace(html, @"<br\s*/?>|</(p|div|h\d|tr|li|title)>", "\n", RegexOptions.IgnoreCase);
            var text = WebUtility.HtmlDecode(Regex.Replace(blocks, "<[^>]*>", " "));
            return string.Join("\n", text.Split('\n').Select(line => Regex.Replace(line, @"\s+", " ").Trim()).Where(line => line.Length > 0));
        }
    }
}
