/*
 * Declares the data contracts that the account service exchanges. Enums name the contact kind,
 * review status and setting kind, and the DataContract classes list as DataMember properties what
 * a DataContractSerializer writes and reads. The classes hold no logic. AddContact and
 * UserIdCardDetails build UserContact and UserIdentity from form input and send them through
 * AccountClient.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace ElvaTor.Services
{
    /// <summary>
    /// AddContact fills its picker from these names in declaration order and parses the choice back
    /// with Enum.Parse, so renaming or reordering a member changes what that page shows and
    /// selects.
    /// </summary>
    public enum UserContactType
    {
        Email,
        Phone,
        SmsNumber
    }

    /// <summary>
    /// Serves as the review state of both bank details and identities.
    /// </summary>
    public enum BankStatus
    {
        Pending,
        Accepted,
        Rejected
    }

    public enum SettingType
    {
        CURRENCY
    }

    [DataContract]
    public class UserContact
    {
        [DataMember] public UserContactType ContactType { get; set; }
        [DataMember] public string Contact { get; set; }
        /// <summary>
        /// AddContact leaves this null for Email contacts and otherwise sets it from the chosen
        /// country's DialCode.
        /// </summary>
        [DataMember] public string DiallingCode { get; set; }
        [DataMember] public bool Verified { get; set; }
    }

    [DataContract]
    public class UserDetails
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Country { get; set; }
        [DataMember] public string Password { get; set; }
        [DataMember] public ObservableCollection<UserContact> Contacts { get; set; }
        [DataMember] public string CreatedIp { get; set; }
        [DataMember] public string Reference { get; set; }
    }

    [DataContract]
    public class LoginResult
    {
        [DataMember] public string UserId { get; set; }
        [DataMember] public string Token { get; set; }
        [DataMember] public DateTime Validity { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Status { get; set; }
    }

    [DataContract]
    public class UserSetting
    {
        [DataMember] public string Setting { get; set; }
        [DataMember] public string Value { get; set; }
    }

    [DataContract]
    public class UserBankDetails
    {
        [DataMember] public string OwnerName { get; set; }
        [DataMember] public string BankName { get; set; }
        [DataMember] public string AccountNumber { get; set; }
        [DataMember] public string IFSCCode { get; set; }
        [DataMember] public BankStatus Status { get; set; }
    }

    [DataContract]
    public class UserIdentity
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string IdCardNumber { get; set; }
        /// <summary>
        /// UserIdCardDetails never sets this, so a new identity carries the enum default, Pending
        /// (value 0).
        /// </summary>
        [DataMember] public BankStatus Status { get; set; }
    }

    [DataContract]
    public class UserLoginDetail
    {
        [DataMember] public DateTime LoggedOn { get; set; }
        [DataMember] public string LoggedFrom { get; set; }
    }
}
