// Stand-in for the exchange's support desk (orders API area "Support"): a user's chat with the exchange; the exchange's answers are seeded (seed.json "supportMessages"), its staff is not rebuilt.
using System.Text.Json;

namespace ElvaTor.Server
{
    public enum SupportMessageSide
    {
        User = 0,
        Exchange = 1
    }

    public class SupportMessage
    {
        public string UserId { get; set; }
        public string Message { get; set; }
        public SupportMessageSide MessageSide { get; set; }
        public DateTime CreatedOn { get; set; }
    }

    public class GetSupportMessageOptions
    {
        public string UserId { get; set; }
        public string UserToken { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
    }

    public partial class Store
    {
        public List<SupportMessage> SupportMessages { get; } = Seed["supportMessages"]?.Deserialize<List<SupportMessage>>(SeedOptions) ?? new List<SupportMessage>();
    }

    public static partial class ServerHost
    {
        static partial void MapSupport(WebApplication app)
        {
            Api.Handlers["Support/GetSupportMessages"] = (body, context) =>
            {
                GetSupportMessageOptions options = Read<GetSupportMessageOptions>(body, "options") ?? throw new ArgumentException("No options");
                Store.Current.CheckToken(options.UserId, options.UserToken);
                return Store.Current.SupportMessages.Where(m => m.UserId == options.UserId).OrderBy(m => m.CreatedOn)
                    .Skip(options.PageNumber * options.PageSize).Take(options.PageSize).ToList();
            };
            Api.Handlers["Support/SendSupportMessage"] = (body, context) =>
            {
                SupportMessage message = Read<SupportMessage>(body, "message") ?? throw new ArgumentException("No message");
                Store.Current.CheckToken(message.UserId, (string)body["token"]);
                if (string.IsNullOrWhiteSpace(message.Message) || message.Message.Length > 2000)
                    return false;
                Store.Current.SupportMessages.Add(new SupportMessage { UserId = message.UserId, Message = message.Message, MessageSide = SupportMessageSide.User, CreatedOn = DateTime.Now });
                return true;
            };
        }
    }
}
