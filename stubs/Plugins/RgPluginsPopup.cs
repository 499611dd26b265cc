// Stand-in for Rg.Plugins.Popup: PopupPage and PopupNavigation, popups pushed and popped over the current page through the host's popup stack.
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Contracts;

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new HostPopupNavigation();

        class HostPopupNavigation : IPopupNavigation
        {
            /// <summary>
            /// The animate argument is ignored here; Rg.Plugins.Popup plays the popup's animation
            /// when animate is true.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                Host.Popups.Add(page);
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                var page = Host.Popups.LastOrDefault();
                if (page == null)
                {
                    throw new System.IndexOutOfRangeException("No Page in PopupStack");
                }
                Host.Popups.Remove(page);
                page.SendDisappearing();
                return Task.CompletedTask;
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true)
        {
            return PopupNavigation.Instance.PushAsync(page, animate);
        }

        public static Task PopPopupAsync(this INavigation sender, bool animate = true)
        {
            return PopupNavigation.Instance.PopAsync(animate);
        }
    }
}
