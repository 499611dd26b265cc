// Stand-in for the exchange's database: the in-memory store of the server replacement, seeded from seed.json.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using ElvaTor.Services;

namespace ElvaTor.Server
{
    public class User
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Country { get; set; }
        public string CreatedIp { get; set; }
        public string ReferredBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public byte[] Salt { get; set; }
        public byte[] PasswordHash { get; set; }
        public List<UserContact> Contacts { get; set; } = new List<UserContact>();
        public Dictionary<string, string> Settings { get; set; } = new Dictionary<string, string>();
        public List<UserLoginDetail> Logins { get; set; } = new List<UserLoginDetail>();
        public UserBankDetails BankDetails { get; set; }
        public UserIdentity Identity { get; set; }

        public void SetPassword(string password)
        {
            Salt = RandomNumberGenerator.GetBytes(16);
            PasswordHash = Hash(password, Salt);
        }

        public bool CheckPassword(string password)
        {
            return password != null && CryptographicOperations.FixedTimeEquals(Hash(password, Salt), PasswordHash);
        }

        public UserContact Contact(string contact)
        {
            return Contacts.FirstOrDefault(c => Store.Same(c.Contact, contact));
        }

        static byte[] Hash(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password, salt, 10000, HashAlgorithmName.SHA256, 32);
        }
    }

    public class Session
    {
        public string UserId { get; set; }
        public DateTime Validity { get; set; }
    }

    public partial class Store
    {
        public static JsonNode Seed { get; } = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
        public static readonly JsonSerializerOptions SeedOptions = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };
        public static Store Current { get; } = new Store();

        public List<User> Users { get; } = SeedUsers();
        public Dictionary<string, Session> Tokens { get; } = new Dictionary<string, Session>();
        public List<(string Contact, string Code)> Otps { get; } = new List<(string Contact, string Code)>();
        public Dictionary<string, string> ReferralOwners { get; } = new Dictionary<string, string>();

        static List<User> SeedUsers()
        {
            var users = new List<User>();
            foreach (JsonNode node in Seed["users"]?.AsArray() ?? new JsonArray())
            {
                User user = node.Deserialize<User>(SeedOptions);
                user.SetPassword((string)node["Password"]);
                users.Add(user);
            }
            return users;
        }

        public static bool Same(string a, string b)
        {
            return a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        public User UserById(string userId)
        {
            return Users.FirstOrDefault(u => u.Id == userId);
        }

        public User UserByContact(string contact)
        {
            return Users.FirstOrDefault(u => u.Contact(contact) != null);
        }

        public User UserByToken(string token)
        {
            return token != null && Tokens.TryGetValue(token, out Session session) && session.Validity > DateTime.Now ? UserById(session.UserId) : null;
        }

        public User CheckToken(string userId, string token)
        {
            User user = UserByToken(token);
            if (user == null || user.Id != userId)
                throw new UnauthorizedAccessException("Invalid or expired token");
            return user;
        }

        public void SendOtp(string contact)
        {
            string code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
            Otps.Add((contact.Trim(), code));
            Console.WriteLine($"OTP {code} sent to {contact.Trim()}");
        }

        public bool UseOtp(string contact, string code)
        {
            int index = Otps.FindLastIndex(o => Same(o.Contact, contact));
            if (index < 0 || Otps[index].Code != code?.Trim())
                return false;
            Otps.RemoveAt(index);
            return true;
        }
    }
}
