/*
 * Referral records and paging options exchanged with the Referral API area. Commission values are
 * float, unlike the decimal amounts used for orders and wallets.
 */
using System;

namespace ElvaTor.OrdersApi
{
    public class ReferralId
    {
        public string Id { get; set; }
        public string Note { get; set; }
        public float Commission { get; set; }
        public float FriendCommission { get; set; }
    }

    public class ReferenceUser
    {
        public string Name { get; set; }
        public string ReferenceId { get; set; }
        public DateTime CreatedOn { get; set; }
    }

    public class ReferenceUserOptions
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
    }
}
