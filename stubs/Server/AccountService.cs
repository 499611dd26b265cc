// Stand-in for the exchange's Account service (Account.svc): SOAP 1.1 over HTTP, as WCF's BasicHttpBinding speaks it.
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using ElvaTor.Services;

namespace ElvaTor.Server
{
    public class AccountService
    {
        const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        const string Tempuri = "http://tempuri.org/";
        const int PageSize = 20;

        readonly HttpContext Context;
        Store Store => Store.Current;

        AccountService(HttpContext context)
        {
            Context = context;
        }

        public static async Task Handle(HttpContext context)
        {
            string action = context.Request.Headers["SOAPAction"].ToString().Trim('"');
            string operation = action.Substring(action.LastIndexOf('/') + 1);
            var request = new MemoryStream();
            await context.Request.Body.CopyToAsync(request);
            request.Position = 0;
            var response = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(response, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                writer.WriteStartElement("s", "Envelope", Soap);
                writer.WriteStartElement("s", "Body", Soap);
                try
                {
                    MethodInfo method = typeof(AccountService).GetMethod(operation, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                        ?? throw new InvalidOperationException("Unknown action " + action);
                    object[] arguments = ReadArguments(request, method.GetParameters());
                    lock (Store.Current)
                    {
                        object result = method.Invoke(new AccountService(context), arguments);
                        writer.WriteStartElement(operation + "Response", Tempuri);
                        new DataContractSerializer(method.ReturnType, operation + "Result", Tempuri).WriteObject(writer, result);
                        writer.WriteEndElement();
                    }
                }
                catch (Exception e)
                {
                    Exception error = (e as TargetInvocationException)?.InnerException ?? e;
                    context.Response.StatusCode = 500;
                    writer.WriteStartElement("s", "Fault", Soap);
                    writer.WriteElementString("faultcode", "s:Client");
                    writer.WriteElementString("faultstring", error.Message);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            context.Response.ContentType = "text/xml; charset=utf-8";
            await context.Response.Body.WriteAsync(response.ToArray());
        }

        static object[] ReadArguments(Stream request, ParameterInfo[] parameters)
        {
            var arguments = new object[parameters.Length];
            using XmlReader reader = XmlReader.Create(request);
            reader.ReadToFollowing("Body", Soap);
            reader.Read();
            if (reader.MoveToContent() != XmlNodeType.Element || reader.IsEmptyElement)
                return arguments;
            reader.Read();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                ParameterInfo parameter = parameters.First(p => p.Name == reader.LocalName);
                arguments[parameter.Position] = new DataContractSerializer(parameter.ParameterType, parameter.Name, Tempuri).ReadObject(reader);
            }
            return arguments;
        }

        LoginResult StartSession(User user, string address)
        {
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            DateTime validity = DateTime.Now.AddDays(1);
            Store.Tokens[token] = new Session { UserId = user.Id, Validity = validity };
            user.Logins.Add(new UserLoginDetail { LoggedOn = DateTime.Now, LoggedFrom = string.IsNullOrWhiteSpace(address) ? Context.Connection.RemoteIpAddress?.ToString() : address });
            return new LoginResult { UserId = user.Id, Token = token, Validity = validity, Name = user.Name, Status = user.Contacts.All(c => c.Verified) ? "SUCCESS" : "CONTACTVERIFY" };
        }

        public string CreateAccount(UserDetails Details, string ApiKey)
        {
            if (Details.Contacts.Any(c => Store.UserByContact(c.Contact) != null))
                return "EXISTS";
            if (Details.Reference != null && !Store.ReferralOwners.ContainsKey(Details.Reference))
                return "REFERENCE";
            foreach (UserContact contact in Details.Contacts)
                contact.Verified = false;
            var user = new User { Id = Guid.NewGuid().ToString("N"), Name = Details.Name, Country = Details.Country, CreatedIp = Details.CreatedIp, ReferredBy = Details.Reference, CreatedOn = DateTime.Now, Contacts = Details.Contacts.ToList() };
            user.SetPassword(Details.Password);
            Store.Users.Add(user);
            return user.Id;
        }

        public LoginResult LoginAccount(string UserName, string Password, string IpAddress, string ApiKey)
        {
            User user = Store.UserByContact(UserName);
            if (user == null || !user.CheckPassword(Password))
                return null;
            if (user.Settings.GetValueOrDefault("2STEPVERIFY") == "1")
                return new LoginResult { UserId = user.Id, Name = user.Name, Status = "2STEPVERIFY" };
            return StartSession(user, IpAddress);
        }

        public LoginResult DoVerifiedLogin(string UserId, UserContact Contact, string Otp, string ApiKey)
        {
            User user = Store.UserById(UserId);
            if (user == null || user.Contact(Contact?.Contact) == null || !Store.UseOtp(Contact.Contact, Otp))
                return null;
            return StartSession(user, null);
        }

        public bool SendOTPOnContact(UserContact Contact, string ApiKey)
        {
            if (Store.UserByContact(Contact?.Contact) == null)
                return false;
            Store.SendOtp(Contact.Contact);
            return true;
        }

        public bool VerifyContact(string UserId, UserContact Contact, string Otp, string ApiKey)
        {
            UserContact contact = Store.UserById(UserId)?.Contact(Contact?.Contact);
            if (contact == null || !Store.UseOtp(contact.Contact, Otp))
                return false;
            contact.Verified = true;
            return true;
        }

        public bool CreatePassword(UserContact Contact, string Otp, string NewPassword, string ApiKey)
        {
            User user = Store.UserByContact(Contact?.Contact);
            if (user == null || string.IsNullOrEmpty(NewPassword) || !Store.UseOtp(Contact.Contact, Otp))
                return false;
            user.SetPassword(NewPassword);
            return true;
        }

        public bool ChangePassword(string UserId, string OldPassword, string NewPassword, string Token)
        {
            User user = Store.CheckToken(UserId, Token);
            if (!user.CheckPassword(OldPassword) || string.IsNullOrEmpty(NewPassword))
                return false;
            user.SetPassword(NewPassword);
            return true;
        }

        public ObservableCollection<UserContact> GetUserContacts(string UserId, string ApiKey)
        {
            User user = Store.UserById(UserId);
            return user == null ? null : new ObservableCollection<UserContact>(user.Contacts);
        }

        public bool AddUserContact(string UserId, UserContact Contact, string Token)
        {
            User user = Store.CheckToken(UserId, Token);
            if (string.IsNullOrWhiteSpace(Contact?.Contact) || Store.UserByContact(Contact.Contact) != null)
                return false;
            Contact.Contact = Contact.Contact.Trim();
            Contact.Verified = false;
            user.Contacts.Add(Contact);
            return true;
        }

        public bool UpdateUserContact(string UserId, UserContact OldContact, UserContact NewContact, string Token)
        {
            UserContact contact = Store.CheckToken(UserId, Token).Contact(OldContact?.Contact);
            if (contact == null || string.IsNullOrWhiteSpace(NewContact?.Contact))
                return false;
            bool changed = !Store.Same(contact.Contact, NewContact.Contact);
            if (changed && Store.UserByContact(NewContact.Contact) != null)
                return false;
            contact.ContactType = NewContact.ContactType;
            contact.DiallingCode = NewContact.DiallingCode;
            contact.Contact = NewContact.Contact.Trim();
            contact.Verified = contact.Verified && !changed;
            return true;
        }

        public bool RemoveUserContact(string UserId, UserContact Contact, string Token)
        {
            return Store.CheckToken(UserId, Token).Contacts.RemoveAll(c => Store.Same(c.Contact, Contact?.Contact)) > 0;
        }

        public bool CheckUserContactsIfVerified(string UserId, string Token, string ApiKey)
        {
            return Store.CheckToken(UserId, Token).Contacts.All(c => c.Verified);
        }

        public UserDetails GetUserDetails(string UserId, string Token)
        {
            User user = Store.CheckToken(UserId, Token);
            return new UserDetails { Name = user.Name, Country = user.Country, CreatedIp = user.CreatedIp, Reference = user.ReferredBy, Contacts = new ObservableCollection<UserContact>(user.Contacts) };
        }

        public ObservableCollection<UserLoginDetail> GetUserLogins(string UserId, int PageNumber, string Token)
        {
            return new ObservableCollection<UserLoginDetail>(Store.CheckToken(UserId, Token).Logins.AsEnumerable().Reverse().Skip(PageNumber * PageSize).Take(PageSize));
        }

        public ObservableCollection<UserSetting> GetUserSettings(string UserId, string Token)
        {
            return new ObservableCollection<UserSetting>(Store.CheckToken(UserId, Token).Settings.Select(s => new UserSetting { Setting = s.Key, Value = s.Value }));
        }

        public bool UpdateSetting(string UserId, UserSetting Setting, string Token)
        {
            Store.CheckToken(UserId, Token).Settings[Setting.Setting] = Setting.Value;
            return true;
        }

        public UserBankDetails GetBankDetails(string UserId, string Token)
        {
            return Store.CheckToken(UserId, Token).BankDetails;
        }

        public bool AddBankDetails(string UserId, UserBankDetails BankDetails, string Token)
        {
            User user = Store.CheckToken(UserId, Token);
            if (user.BankDetails?.Status == BankStatus.Accepted)
                return false;
            BankDetails.Status = BankStatus.Pending;
            user.BankDetails = BankDetails;
            return true;
        }

        public UserIdentity GetUserIdentity(string UserId, string Token)
        {
            return Store.CheckToken(UserId, Token).Identity;
        }

        public bool AddUserIdentity(string UserId, UserIdentity Identity, string Token)
        {
            User user = Store.CheckToken(UserId, Token);
            if (user.Identity?.Status == BankStatus.Accepted)
                return false;
            Identity.Status = BankStatus.Pending;
            user.Identity = Identity;
            return true;
        }
    }
}
