/*
 * Calls the Referral area of the API to create referral links and list a user's referral ids and
 * referred users, each call carrying the user id and token. Routes come from the method names
 * through OrdersApiRequest.
 */
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;

namespace ElvaTor.OrdersApi
{
    public class ReferralClient
    {
        const string Area = "Referral";
        readonly HttpClient httpClient;

        public ReferralClient(HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        public Task CreateReferralLinkAsync(string userId, string token, ReferralId referral)
        {
            // The reply is deserialized into object and then dropped, since the returned task
            // exposes no result; a failing status still surfaces as an exception.
            return OrdersApiRequest.PostAsync<object>(httpClient, Area, new { userId, token, referral });
        }

        public Task<ObservableCollection<ReferralId>> GetReferralIdsAsync(string userId, string token)
        {
            return OrdersApiRequest.PostAsync<ObservableCollection<ReferralId>>(httpClient, Area, new { userId, token });
        }

        public Task<ObservableCollection<ReferenceUser>> GetReferenceUsersAsync(string userId, int pageNumber, int pageSize, string token)
        {
            return OrdersApiRequest.PostAsync<ObservableCollection<ReferenceUser>>(httpClient, Area, new { userId, pageNumber, pageSize, token });
        }
    }
}
