// Stand-in for the exchange's coin-rate hub (SignalR /coinratehub) and the orders API area "Notification" that puts a connection in a pair's group.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;

namespace ElvaTor.Server
{
    public class CoinRateHub : Hub
    {
        public static readonly HashSet<string> Connections = new HashSet<string>();
        public static readonly HashSet<(string Connection, string Group)> Members = new HashSet<(string Connection, string Group)>();

        public static string Group(CoinType target, CoinType reference)
        {
            return target + "_" + reference;
        }

        public override Task OnConnectedAsync()
        {
            lock (Store.Current)
                Connections.Add(Context.ConnectionId);
            return base.OnConnectedAsync();
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            lock (Store.Current)
            {
                Connections.Remove(Context.ConnectionId);
                Members.RemoveWhere(m => m.Connection == Context.ConnectionId);
            }
            return base.OnDisconnectedAsync(exception);
        }
    }

    public static partial class ServerHost
    {
        static IHubContext<CoinRateHub> CoinRates;

        static partial void MapHub(WebApplication app)
        {
            app.MapHub<CoinRateHub>("/coinratehub");
            CoinRates = app.Services.GetRequiredService<IHubContext<CoinRateHub>>();
            Api.Handlers["Notification/JoinCoinRateHubGroup"] = (body, context) => HubGroup(body, true);
            Api.Handlers["Notification/LeaveCoinRateHubGroup"] = (body, context) => HubGroup(body, false);
        }

        static bool HubGroup(JsonNode body, bool join)
        {
            string connectionId = (string)body["connectionId"];
            if (connectionId == null || !CoinRateHub.Connections.Contains(connectionId))
                return false;
            string group = CoinRateHub.Group(Read<CoinType>(body, "targetCurrency"), Read<CoinType>(body, "referenceCurrency"));
            if (join)
            {
                CoinRates.Groups.AddToGroupAsync(connectionId, group).GetAwaiter().GetResult();
                CoinRateHub.Members.Add((connectionId, group));
            }
            else
            {
                CoinRates.Groups.RemoveFromGroupAsync(connectionId, group).GetAwaiter().GetResult();
                CoinRateHub.Members.Remove((connectionId, group));
            }
            return true;
        }
    }
}
