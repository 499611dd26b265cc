// Stand-in for Xamarin.Forms: pages, navigation (stack and modal), toolbar items, Application, alerts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    /// <summary>
    /// Imitates Xamarin.Forms pages and navigation without a platform renderer: navigation,
    /// master-detail and multi pages pass appearing and disappearing on to the pages they show, and
    /// Application holds the modal stack.
    /// </summary>
    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task<Page> PopAsync();
        Task PopToRootAsync();
        Task PushModalAsync(Page page);
        Task<Page> PopModalAsync();
    }

    sealed class PageNavigation : INavigation
    {
        readonly Page page;

        public PageNavigation(Page page)
        {
            this.page = page;
        }

        NavigationPage Stack(string operation)
        {
            for (Element e = page; e != null; e = e.Parent)
                if (e is NavigationPage navigationPage)
                    return navigationPage;
            throw new InvalidOperationException(operation + " is not supported globally on Android, please use a NavigationPage.");
        }

        public IReadOnlyList<Page> ModalStack => Application.Current.ModalPages.ToList();
        public Task PushAsync(Page page) => Stack("PushAsync").Push(page);
        public Task<Page> PopAsync() => Stack("PopAsync").Pop();
        public Task PopToRootAsync() => Stack("PopToRootAsync").PopToRoot();
        public Task PushModalAsync(Page page) => Application.Current.PushModal(page);
        public Task<Page> PopModalAsync() => Application.Current.PopModal();
    }

    public class Page : VisualElement
    {
        INavigation navigation;

        public Page()
        {
            ToolbarItems = new ElementCollection<ToolbarItem>(this);
        }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        public string Title { get => Get<string>(); set => Set(value); }
        public bool IsBusy { get => Get(false); set => Set(value); }
        public Thickness Padding { get => Get<Thickness>(); set => Set(value); }
        public IList<ToolbarItem> ToolbarItems { get; }
        public INavigation Navigation => navigation ?? (navigation = new PageNavigation(this));
        internal bool HasAppeared { get; private set; }
        internal virtual IEnumerable<Page> ShownChildren => null;

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        public void SendAppearing()
        {
            if (HasAppeared)
                return;
            HasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            var children = ShownChildren;
            if (children == null)
            {
                var views = new List<Element>();
                Host.Collect(this, views);
                foreach (var webView in views.OfType<WebView>())
                    webView.Load();
                Host.OnPageShown(this);
            }
            else
            {
                foreach (var child in children.ToList())
                    child.SendAppearing();
            }
        }

        public void SendDisappearing()
        {
            if (!HasAppeared)
                return;
            HasAppeared = false;
            foreach (var child in (ShownChildren ?? Enumerable.Empty<Page>()).ToList())
                child.SendDisappearing();
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        public async Task DisplayAlert(string title, string message, string cancel)
        {
            await Host.Show("alert", title, message, cancel).Result;
        }

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return await Host.Show("alert", title, message, accept, cancel).Result == accept;
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            return Host.Show("sheet", title, null, buttons.Concat(new[] { destruction, cancel }).Where(b => b != null).ToArray()).Result;
        }

        internal static Page Of(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e is Page page)
                    return page;
            return null;
        }

        internal static Page Unwrap(Page page)
        {
            switch (page)
            {
                case NavigationPage navigationPage:
                    return Unwrap(navigationPage.CurrentPage);
                case MasterDetailPage masterDetailPage:
                    return Unwrap(masterDetailPage.Detail);
                case TabbedPage tabbedPage:
                    return Unwrap(tabbedPage.CurrentPage);
                default:
                    return page;
            }
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public View Content
        {
            get => Get<View>();
            set
            {
                ReplaceLogical(Content, value);
                Set(value);
            }
        }
    }

    public class NavigationPage : Page
    {
        internal readonly List<Page> Pages = new List<Page>();

        public NavigationPage()
        {
        }

        public NavigationPage(Page root)
        {
            Push(root);
        }

        public Color BarBackgroundColor { get => Get(Color.Default); set => Set(value); }
        public Page CurrentPage => Pages.LastOrDefault();
        internal override IEnumerable<Page> ShownChildren => Pages.Skip(Pages.Count - 1);
        internal override IEnumerable<Element> VisualChildren => ShownChildren;

        internal Task Push(Page page)
        {
            var old = CurrentPage;
            Pages.Add(page);
            AddLogical(page);
            if (HasAppeared)
            {
                old?.SendDisappearing();
                page.SendAppearing();
            }
            return Task.CompletedTask;
        }

        internal Task<Page> Pop()
        {
            if (Pages.Count <= 1)
                return Task.FromResult<Page>(null);
            var page = CurrentPage;
            Pages.Remove(page);
            if (HasAppeared)
            {
                page.SendDisappearing();
                CurrentPage.SendAppearing();
            }
            RemoveLogical(page);
            return Task.FromResult(page);
        }

        internal Task PopToRoot()
        {
            if (Pages.Count <= 1)
                return Task.CompletedTask;
            var top = CurrentPage;
            foreach (var page in Pages.Skip(1).ToList())
            {
                Pages.Remove(page);
                RemoveLogical(page);
            }
            if (HasAppeared)
            {
                top.SendDisappearing();
                CurrentPage.SendAppearing();
            }
            return Task.CompletedTask;
        }
    }

    public class MasterDetailPage : Page
    {
        public MasterBehavior MasterBehavior { get => Get(MasterBehavior.Default); set => Set(value); }
        public bool IsPresented { get => Get(false); set => Set(value); }
        /// <summary>
        /// Accepts a null or untitled page here; Xamarin.Forms throws when Master is set to null
        /// after holding a page, or to a page without a Title.
        /// </summary>
        public Page Master { get => Get<Page>(); set => Swap(Master, value); }
        /// <summary>
        /// Accepts null here at any time; Xamarin.Forms throws when Detail is set to null after
        /// holding a page.
        /// </summary>
        public Page Detail { get => Get<Page>(); set => Swap(Detail, value); }
        internal override IEnumerable<Page> ShownChildren => new[] { Master, Detail }.Where(p => p != null);

        void Swap(Page old, Page page, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            ReplaceLogical(old, page);
            Set(page, name);
            if (HasAppeared)
            {
                old?.SendDisappearing();
                page?.SendAppearing();
            }
        }
    }

    public class MultiPage<T> : Page where T : Page
    {
        public MultiPage()
        {
            var children = new ElementCollection<T>(this);
            children.Changed += () =>
            {
                if (CurrentPage == null || !children.Contains(CurrentPage))
                    CurrentPage = children.FirstOrDefault();
            };
            Children = children;
        }

        public IList<T> Children { get; }
        internal override IEnumerable<Page> ShownChildren => new Page[] { CurrentPage }.Where(p => p != null);

        public T CurrentPage
        {
            get => Get<T>();
            set
            {
                var old = CurrentPage;
                Set(value);
                if (HasAppeared && old != value)
                {
                    old?.SendDisappearing();
                    value?.SendAppearing();
                }
            }
        }
    }

    public class TabbedPage : MultiPage<Page>
    {
    }

    public class MenuItem : Element
    {
        public event EventHandler Clicked;

        public string Text { get => Get<string>(); set => Set(value); }
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }
        public ImageSource IconImageSource { get => Get<ImageSource>(); set => Set(value); }
        /// <summary>
        /// Stored apart from IconImageSource in this stub, while in Xamarin.Forms Icon reads and
        /// writes IconImageSource.
        /// </summary>
        public FileImageSource Icon { get => Get<FileImageSource>(); set => Set(value); }

        public void Activate()
        {
            Command?.Execute(null);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ToolbarItem : MenuItem
    {
        public ToolbarItemOrder Order { get => Get(ToolbarItemOrder.Default); set => Set(value); }
    }

    public class Application : Element
    {
        internal readonly List<Page> ModalPages = new List<Page>();
        bool started;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; set; }

        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        public Page MainPage
        {
            get => Get<Page>();
            set
            {
                if (MainPage == value)
                    return;
                var visible = ModalPages.LastOrDefault() ?? MainPage;
                foreach (var modal in ModalPages.ToList())
                    RemoveLogical(modal);
                ModalPages.Clear();
                ReplaceLogical(MainPage, value);
                Set(value);
                if (started)
                {
                    visible?.SendDisappearing();
                    value?.SendAppearing();
                }
            }
        }

        protected virtual void OnStart()
        {
        }

        public void SendStart()
        {
            started = true;
            OnStart();
            (ModalPages.LastOrDefault() ?? MainPage)?.SendAppearing();
        }

        internal Task PushModal(Page page)
        {
            var visible = ModalPages.LastOrDefault() ?? MainPage;
            ModalPages.Add(page);
            AddLogical(page);
            if (started)
            {
                visible?.SendDisappearing();
                page.SendAppearing();
            }
            return Task.CompletedTask;
        }

        internal Task<Page> PopModal()
        {
            var page = ModalPages.LastOrDefault();
            if (page == null)
                return Task.FromResult<Page>(null);
            ModalPages.Remove(page);
            if (started)
            {
                page.SendDisappearing();
                (ModalPages.LastOrDefault() ?? MainPage)?.SendAppearing();
            }
            RemoveLogical(page);
            return Task.FromResult(page);
        }
    }
}
