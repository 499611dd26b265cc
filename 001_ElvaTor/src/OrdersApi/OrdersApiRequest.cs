/*
 * Posts parameters as UTF-8 JSON to a route built from the area and the calling method's name,
 * throws on a non-success status, then deserializes the reply into T.
 */
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ElvaTor.OrdersApi
{
    internal static class OrdersApiRequest
    {
        internal static async Task<T> PostAsync<T>(HttpClient httpClient, string area, object parameters, [CallerMemberName] string method = "")
        {
            // The last five characters are dropped whatever they are: GetOrdersAsync in area
            // Exchange gives api/Exchange/GetOrders, and a name shorter than five characters
            // throws.
            string route = "api/" + area + "/" + method.Substring(0, method.Length - "Async".Length);
            var content = new StringContent(JsonConvert.SerializeObject(parameters), Encoding.UTF8, "application/json");
            // The route is relative, so the HttpClient needs a base address.
            using (var response = await httpClient.PostAsync(route, content))
            {
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }
        }
    }
}
