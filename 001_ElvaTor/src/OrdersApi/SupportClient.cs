/*
 * Reads and sends support chat messages through the Support area of the API. Reading passes the
 * user id and token inside the options object, while sending takes the token as a separate
 * argument beside the message.
 */
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;

namespace ElvaTor.OrdersApi
{
    public class SupportClient
    {
        const string Area = "Support";
        readonly HttpClient httpClient;

        public SupportClient(HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        public Task<ObservableCollection<SupportMessage>> GetSupportMessagesAsync(string appId, GetSupportMessageOptions options)
        {
            return OrdersApiRequest.PostAsync<ObservableCollection<SupportMessage>>(httpClient, Area, new { appId, options });
        }

        public Task<bool> SendSupportMessageAsync(string token, string appId, SupportMessage message)
        {
            return OrdersApiRequest.PostAsync<bool>(httpClient, Area, new { token, appId, message });
        }
    }
}
