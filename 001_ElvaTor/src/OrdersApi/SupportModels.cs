/*
 * Support chat records and paging options. SupportMessageSide names only User, which is 0 and so
 * also the default, making a new message user-side; the chat template selector shows any other
 * value on the support side.
 */
using System;

namespace ElvaTor.OrdersApi
{
    public enum SupportMessageSide
    {
        User = 0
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
}
