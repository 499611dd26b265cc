// Stand-in for Acr.UserDialogs: UserDialogs.Instance's alerts, toasts and loading messages, shown through the host like Forms alerts.
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        /// <summary>
        /// Alert and Toast return nothing here, while in Acr.UserDialogs both return an IDisposable
        /// that dismisses the dialog.
        /// </summary>
        void Alert(string message, string title = null, string okText = null);
        void Toast(string title);
        void ShowLoading(string message = null);
        void HideLoading();
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new HostDialogs();

        class HostDialogs : IUserDialogs
        {
            Dialog loading;

            public void Alert(string message, string title = null, string okText = null)
            {
                Host.Show("alert", title, message, okText ?? "Ok");
            }

            public void Toast(string title)
            {
                Host.Show("toast", title, null);
            }

            public void ShowLoading(string message = null)
            {
                HideLoading();
                loading = Host.Show("loading", message, null);
            }

            public void HideLoading()
            {
                loading?.Answer(null);
                loading = null;
            }
        }
    }
}
