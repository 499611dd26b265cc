// Stand-in for the exchange's referral service (orders API area "Referral"): a user's referral ids with their commission split and note, and the friends who signed up with them.
using System.Security.Cryptography;

namespace ElvaTor.Server
{
    public class ReferralId
    {
        public string Id { get; set; }
        public string Note { get; set; }
        public float Commission { get; set; }
        public float FriendCommission { get; set; }
    }

    public partial class Store
    {
        public List<ReferralId> ReferralIds { get; } = new List<ReferralId>();

        public List<ReferralId> ReferralIdsOf(string userId)
        {
            return ReferralIds.Where(r => ReferralOwners[r.Id] == userId).ToList();
        }
    }

    public static partial class ServerHost
    {
        static partial void MapReferral(WebApplication app)
        {
            Api.Handlers["Referral/CreateReferralLink"] = (body, context) =>
            {
                string userId = (string)body["userId"];
                Store.Current.CheckToken(userId, (string)body["token"]);
                ReferralId referral = Read<ReferralId>(body, "referral") ?? throw new ArgumentException("No referral");
                if (!string.IsNullOrEmpty(referral.Id))
                {
                    ReferralId saved = Store.Current.ReferralIdsOf(userId).FirstOrDefault(r => r.Id == referral.Id) ?? throw new ArgumentException("Unknown referral id");
                    saved.Note = referral.Note;
                    return saved;
                }
                if (referral.FriendCommission != 0 && referral.FriendCommission != 5 && referral.FriendCommission != 10)
                    throw new ArgumentException("Friend commission must be 0, 5 or 10");
                string id;
                do
                    id = RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZ23456789", 8);
                while (Store.Current.ReferralOwners.ContainsKey(id));
                var created = new ReferralId { Id = id, Note = referral.Note, FriendCommission = referral.FriendCommission, Commission = 20 - referral.FriendCommission };
                Store.Current.ReferralOwners[id] = userId;
                Store.Current.ReferralIds.Add(created);
                return created;
            };
            Api.Handlers["Referral/GetReferralIds"] = (body, context) =>
            {
                string userId = (string)body["userId"];
                Store.Current.CheckToken(userId, (string)body["token"]);
                return Store.Current.ReferralIdsOf(userId);
            };
            Api.Handlers["Referral/GetReferenceUsers"] = (body, context) =>
            {
                string userId = (string)body["userId"];
                Store.Current.CheckToken(userId, (string)body["token"]);
                int pageNumber = (int)body["pageNumber"], pageSize = (int)body["pageSize"];
                var ids = Store.Current.ReferralIdsOf(userId).Select(r => r.Id).ToHashSet();
                return Store.Current.Users.Where(u => u.ReferredBy != null && ids.Contains(u.ReferredBy)).OrderByDescending(u => u.CreatedOn)
                    .Skip(pageNumber * pageSize).Take(pageSize).Select(u => new { u.Name, ReferenceId = u.ReferredBy, u.CreatedOn }).ToList();
            };
        }
    }
}
