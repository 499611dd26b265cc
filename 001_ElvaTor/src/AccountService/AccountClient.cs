/*
 * Exposes the account web service to the app as fire-and-forget calls whose outcomes arrive as
 * events. IAccount is the WCF contract that ClientBase turns into a channel. Each public method on
 * AccountClient hands Invoke two lambdas: one calls the matching contract operation, and the other
 * wraps the outcome in that operation's own event-args type and raises its Completed event. Invoke
 * runs the call on the thread pool and reports the result, the error and the cancel flag back on
 * the caller's synchronization context when there is one. The per-operation event-args classes
 * only copy a ResultCompletedEventArgs<T>, so all of them expose Result, Error and Cancelled in
 * the same way.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using ElvaTor.Services;

namespace ElvaTor.AccountService
{
    /// <summary>
    /// WCF builds each SOAP action and message name from this namespace, the interface name and the
    /// operation name, so these have to match the service's own contract. For these Task-returning
    /// methods WCF drops the Async suffix when naming the operation on the wire.
    /// </summary>
    [ServiceContract(Namespace = "http://tempuri.org/")]
    public interface IAccount
    {
        /// <summary>
        /// Parameter names such as Details and ApiKey become the element names in the request body,
        /// so renaming one here changes what the service receives even though every C# caller still
        /// compiles.
        /// </summary>
        [OperationContract] Task<string> CreateAccountAsync(UserDetails Details, string ApiKey);
        [OperationContract] Task<LoginResult> LoginAccountAsync(string UserName, string Password, string IpAddress, string ApiKey);
        [OperationContract] Task<LoginResult> DoVerifiedLoginAsync(string UserId, UserContact Contact, string Otp, string ApiKey);
        [OperationContract] Task<bool> SendOTPOnContactAsync(UserContact Contact, string ApiKey);
        [OperationContract] Task<bool> VerifyContactAsync(string UserId, UserContact Contact, string Otp, string ApiKey);
        [OperationContract] Task<bool> CreatePasswordAsync(UserContact Contact, string Otp, string NewPassword, string ApiKey);
        [OperationContract] Task<bool> ChangePasswordAsync(string UserId, string OldPassword, string NewPassword, string Token);
        [OperationContract] Task<ObservableCollection<UserContact>> GetUserContactsAsync(string UserId, string ApiKey);
        [OperationContract] Task<bool> AddUserContactAsync(string UserId, UserContact Contact, string Token);
        [OperationContract] Task<bool> UpdateUserContactAsync(string UserId, UserContact OldContact, UserContact NewContact, string Token);
        [OperationContract] Task<bool> RemoveUserContactAsync(string UserId, UserContact Contact, string Token);
        [OperationContract] Task<bool> CheckUserContactsIfVerifiedAsync(string UserId, string Token, string ApiKey);
        [OperationContract] Task<UserDetails> GetUserDetailsAsync(string UserId, string Token);
        [OperationContract] Task<ObservableCollection<UserLoginDetail>> GetUserLoginsAsync(string UserId, int PageNumber, string Token);
        [OperationContract] Task<ObservableCollection<UserSetting>> GetUserSettingsAsync(string UserId, string Token);
        [OperationContract] Task<bool> UpdateSettingAsync(string UserId, UserSetting Setting, string Token);
        [OperationContract] Task<UserBankDetails> GetBankDetailsAsync(string UserId, string Token);
        [OperationContract] Task<bool> AddBankDetailsAsync(string UserId, UserBankDetails BankDetails, string Token);
        [OperationContract] Task<UserIdentity> GetUserIdentityAsync(string UserId, string Token);
        [OperationContract] Task<bool> AddUserIdentityAsync(string UserId, UserIdentity Identity, string Token);
    }
}

namespace ElvaTor.Services
{
    /// <summary>
    /// The binding and address given to the constructor decide the transport and the server, and
    /// each call reaches the IAccount channel through the inherited Channel property.
    /// </summary>
    public class AccountClient : ClientBase<AccountService.IAccount>
    {
        /// <summary>
        /// No endpoint configuration is looked up here, so whoever constructs the client must pass
        /// a binding that matches the service.
        /// </summary>
        public AccountClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Starts call on a pool thread and returns at once, so the caller never waits and gets no
        /// task to await. Whether the call succeeds, faults or is cancelled, the outcome always
        /// reaches raise: a fault puts its exception in Error and leaves Result at default(T), and
        /// a cancellation sets Cancelled with no Error.
        /// </summary>
        void Invoke<T>(Func<AccountService.IAccount, Task<T>> call, Action<ResultCompletedEventArgs<T>> raise)
        {
            // This is captured on the calling thread before anything runs, so a call started from
            // the UI thread reports back on that thread. A call started from a thread with no
            // context, such as a pool thread or a console, captures null.
            SynchronizationContext context = SynchronizationContext.Current;
            // Channel is read inside the lambda on the pool thread. A failure while the channel is
            // obtained, or an exception thrown before the operation returns its task, therefore
            // faults the task and lands in Error instead of escaping to the caller. Task.Run
            // unwraps the returned Task<T>. The continuation is pinned to the default scheduler so
            // that it does not inherit whatever task scheduler is current at the call.
            Task.Run(() => call(Channel)).ContinueWith(task =>
            {
                // task.Result is read only after a success, because reading it after a fault or a
                // cancellation would throw. task.Exception is an AggregateException, so its
                // InnerException is taken to report the exception the call itself threw. For
                // example, a failed LoginAccount gives Result null with Error set, and a failed
                // bool call gives Result false.
                var args = new ResultCompletedEventArgs<T>(task.IsCompletedSuccessfully ? task.Result : default(T), task.Exception?.InnerException, task.IsCanceled);
                // With no captured context, the event is raised directly on the pool thread
                // running this continuation, so handlers that touch the UI must marshal to it
                // themselves. With a context, Post queues the event and the continuation ends
                // without waiting for the handlers.
                if (context == null)
                    raise(args);
                else
                    context.Post(state => raise(args), null);
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// Every operation follows this pattern of a Completed event plus a void method named after
        /// the contract call. Overlapping calls to the same method each raise the event separately,
        /// in completion order, and carry no user state, so a handler cannot tell from the
        /// arguments which call an event answers. If nothing is subscribed when a call completes,
        /// its outcome is dropped.
        /// </summary>
        public event EventHandler<CreateAccountCompletedEventArgs> CreateAccountCompleted;
        /// <summary>
        /// The lambda captures the arguments, and they are serialized only when the pool thread
        /// sends the call. Changes the caller makes to Details after this method returns may or may
        /// not reach the service.
        /// </summary>
        public void CreateAccountAsync(UserDetails Details, string ApiKey) =>
            Invoke(c => c.CreateAccountAsync(Details, ApiKey), a => CreateAccountCompleted?.Invoke(this, new CreateAccountCompletedEventArgs(a)));

        public event EventHandler<LoginAccountCompletedEventArgs> LoginAccountCompleted;
        public void LoginAccountAsync(string UserName, string Password, string IpAddress, string ApiKey) =>
            Invoke(c => c.LoginAccountAsync(UserName, Password, IpAddress, ApiKey), a => LoginAccountCompleted?.Invoke(this, new LoginAccountCompletedEventArgs(a)));

        public event EventHandler<DoVerifiedLoginCompletedEventArgs> DoVerifiedLoginCompleted;
        public void DoVerifiedLoginAsync(string UserId, UserContact Contact, string Otp, string ApiKey) =>
            Invoke(c => c.DoVerifiedLoginAsync(UserId, Contact, Otp, ApiKey), a => DoVerifiedLoginCompleted?.Invoke(this, new DoVerifiedLoginCompletedEventArgs(a)));

        public event EventHandler<SendOTPOnContactCompletedEventArgs> SendOTPOnContactCompleted;
        public void SendOTPOnContactAsync(UserContact Contact, string ApiKey) =>
            Invoke(c => c.SendOTPOnContactAsync(Contact, ApiKey), a => SendOTPOnContactCompleted?.Invoke(this, new SendOTPOnContactCompletedEventArgs(a)));

        public event EventHandler<VerifyContactCompletedEventArgs> VerifyContactCompleted;
        public void VerifyContactAsync(string UserId, UserContact Contact, string Otp, string ApiKey) =>
            Invoke(c => c.VerifyContactAsync(UserId, Contact, Otp, ApiKey), a => VerifyContactCompleted?.Invoke(this, new VerifyContactCompletedEventArgs(a)));

        public event EventHandler<CreatePasswordCompletedEventArgs> CreatePasswordCompleted;
        public void CreatePasswordAsync(UserContact Contact, string Otp, string NewPassword, string ApiKey) =>
            Invoke(c => c.CreatePasswordAsync(Contact, Otp, NewPassword, ApiKey), a => CreatePasswordCompleted?.Invoke(this, new CreatePasswordCompletedEventArgs(a)));

        public event EventHandler<ChangePasswordCompletedEventArgs> ChangePasswordCompleted;
        public void ChangePasswordAsync(string UserId, string OldPassword, string NewPassword, string Token) =>
            Invoke(c => c.ChangePasswordAsync(UserId, OldPassword, NewPassword, Token), a => ChangePasswordCompleted?.Invoke(this, new ChangePasswordCompletedEventArgs(a)));

        public event EventHandler<GetUserContactsCompletedEventArgs> GetUserContactsCompleted;
        public void GetUserContactsAsync(string UserId, string ApiKey) =>
            Invoke(c => c.GetUserContactsAsync(UserId, ApiKey), a => GetUserContactsCompleted?.Invoke(this, new GetUserContactsCompletedEventArgs(a)));

        public event EventHandler<AddUserContactCompletedEventArgs> AddUserContactCompleted;
        public void AddUserContactAsync(string UserId, UserContact Contact, string Token) =>
            Invoke(c => c.AddUserContactAsync(UserId, Contact, Token), a => AddUserContactCompleted?.Invoke(this, new AddUserContactCompletedEventArgs(a)));

        public event EventHandler<UpdateUserContactCompletedEventArgs> UpdateUserContactCompleted;
        public void UpdateUserContactAsync(string UserId, UserContact OldContact, UserContact NewContact, string Token) =>
            Invoke(c => c.UpdateUserContactAsync(UserId, OldContact, NewContact, Token), a => UpdateUserContactCompleted?.Invoke(this, new UpdateUserContactCompletedEventArgs(a)));

        public event EventHandler<RemoveUserContactCompletedEventArgs> RemoveUserContactCompleted;
        public void RemoveUserContactAsync(string UserId, UserContact Contact, string Token) =>
            Invoke(c => c.RemoveUserContactAsync(UserId, Contact, Token), a => RemoveUserContactCompleted?.Invoke(this, new RemoveUserContactCompletedEventArgs(a)));

        public event EventHandler<CheckUserContactsIfVerifiedCompletedEventArgs> CheckUserContactsIfVerifiedCompleted;
        public void CheckUserContactsIfVerifiedAsync(string UserId, string Token, string ApiKey) =>
            Invoke(c => c.CheckUserContactsIfVerifiedAsync(UserId, Token, ApiKey), a => CheckUserContactsIfVerifiedCompleted?.Invoke(this, new CheckUserContactsIfVerifiedCompletedEventArgs(a)));

        public event EventHandler<GetUserDetailsCompletedEventArgs> GetUserDetailsCompleted;
        public void GetUserDetailsAsync(string UserId, string Token) =>
            Invoke(c => c.GetUserDetailsAsync(UserId, Token), a => GetUserDetailsCompleted?.Invoke(this, new GetUserDetailsCompletedEventArgs(a)));

        public event EventHandler<GetUserLoginsCompletedEventArgs> GetUserLoginsCompleted;
        public void GetUserLoginsAsync(string UserId, int PageNumber, string Token) =>
            Invoke(c => c.GetUserLoginsAsync(UserId, PageNumber, Token), a => GetUserLoginsCompleted?.Invoke(this, new GetUserLoginsCompletedEventArgs(a)));

        public event EventHandler<GetUserSettingsCompletedEventArgs> GetUserSettingsCompleted;
        public void GetUserSettingsAsync(string UserId, string Token) =>
            Invoke(c => c.GetUserSettingsAsync(UserId, Token), a => GetUserSettingsCompleted?.Invoke(this, new GetUserSettingsCompletedEventArgs(a)));

        public event EventHandler<UpdateSettingCompletedEventArgs> UpdateSettingCompleted;
        public void UpdateSettingAsync(string UserId, UserSetting Setting, string Token) =>
            Invoke(c => c.UpdateSettingAsync(UserId, Setting, Token), a => UpdateSettingCompleted?.Invoke(this, new UpdateSettingCompletedEventArgs(a)));

        public event EventHandler<GetBankDetailsCompletedEventArgs> GetBankDetailsCompleted;
        public void GetBankDetailsAsync(string UserId, string Token) =>
            Invoke(c => c.GetBankDetailsAsync(UserId, Token), a => GetBankDetailsCompleted?.Invoke(this, new GetBankDetailsCompletedEventArgs(a)));

        public event EventHandler<AddBankDetailsCompletedEventArgs> AddBankDetailsCompleted;
        public void AddBankDetailsAsync(string UserId, UserBankDetails BankDetails, string Token) =>
            Invoke(c => c.AddBankDetailsAsync(UserId, BankDetails, Token), a => AddBankDetailsCompleted?.Invoke(this, new AddBankDetailsCompletedEventArgs(a)));

        public event EventHandler<GetUserIdentityCompletedEventArgs> GetUserIdentityCompleted;
        public void GetUserIdentityAsync(string UserId, string Token) =>
            Invoke(c => c.GetUserIdentityAsync(UserId, Token), a => GetUserIdentityCompleted?.Invoke(this, new GetUserIdentityCompletedEventArgs(a)));

        public event EventHandler<AddUserIdentityCompletedEventArgs> AddUserIdentityCompleted;
        public void AddUserIdentityAsync(string UserId, UserIdentity Identity, string Token) =>
            Invoke(c => c.AddUserIdentityAsync(UserId, Identity, Token), a => AddUserIdentityCompleted?.Invoke(this, new AddUserIdentityCompletedEventArgs(a)));
    }

    /// <summary>
    /// Common base of all completion args: it adds the operation's typed result to the Error and
    /// Cancelled values of AsyncCompletedEventArgs.
    /// </summary>
    public class ResultCompletedEventArgs<T> : AsyncCompletedEventArgs
    {
        /// <summary>
        /// The user state passed to the base is always null, so UserState is null on every
        /// completion event raised by this client.
        /// </summary>
        public ResultCompletedEventArgs(T result, Exception error, bool cancelled) : base(error, cancelled, null) { Result = result; }
        /// <summary>
        /// Copies an existing instance value by value. The per-operation classes below use it to
        /// turn the generic args built in Invoke into their own type.
        /// </summary>
        protected ResultCompletedEventArgs(ResultCompletedEventArgs<T> args) : this(args.Result, args.Error, args.Cancelled) { }
        /// <summary>
        /// This getter never throws. After a failure or a cancellation it gives default(T), which
        /// is null, or false for the bool operations, so check Error and Cancelled first to tell a
        /// genuine false answer from a failed call.
        /// </summary>
        public T Result { get; }
    }

    /// <summary>
    /// Each of these classes adds only a name and fixes T. T must equal the return type of the
    /// matching IAccount operation, or the raise lambda in AccountClient will not compile.
    /// </summary>
    public class CreateAccountCompletedEventArgs : ResultCompletedEventArgs<string> { public CreateAccountCompletedEventArgs(ResultCompletedEventArgs<string> a) : base(a) { } }
    public class LoginAccountCompletedEventArgs : ResultCompletedEventArgs<LoginResult> { public LoginAccountCompletedEventArgs(ResultCompletedEventArgs<LoginResult> a) : base(a) { } }
    public class DoVerifiedLoginCompletedEventArgs : ResultCompletedEventArgs<LoginResult> { public DoVerifiedLoginCompletedEventArgs(ResultCompletedEventArgs<LoginResult> a) : base(a) { } }
    public class SendOTPOnContactCompletedEventArgs : ResultCompletedEventArgs<bool> { public SendOTPOnContactCompletedEventArgs(ResultCompletedEventArgs<bool> a) : base(a) { } }
    public class VerifyContactCompletedEventArgs : ResultCompletedEventArgs<bool> { public VerifyContactCompletedEventArgs(ResultCompletedEventArgs<bool> a) : base(a) { } }
    public class CreatePasswordCompletedEventArgs : ResultCompletedEventArgs<bool> { public CreatePasswordCompletedEventArgs(ResultCompletedEventArgs<bool> a) : base(a) { } }
    public class ChangePasswordCompletedEventArgs : ResultCompletedEventArgs<bool> { public ChangePasswordCompletedEventArgs(ResultCompletedEventArgs<bool> a) : base(a) { } }
    public class GetUserContactsCompletedEventArgs : ResultCompletedEventArgs<ObservableCollection<UserContact>> { public GetUserContactsCompletedEventArgs(ResultCompletedEventArgs<ObservableCollection<UserContact>> a) : base(a) { } }
    public class AddUserContactCompletedEventArgs : ResultCompletedEventArgs<bool> { public AddUserContactCompletedEventArgs(ResultCompletedEventArgs<bool> a) : base(a) { } }
    public class UpdateUserContactCompletedEventArgs : ResultCompletedEventArgs<bool> { public UpdateUserContactCompletedEventArgs(ResultCompletedEventArgs<bool> a) : base(a) { } }
    public class RemoveUserContactCompletedEventArgs : ResultCompletedEventArgs<bool> { public RemoveUserContactCompletedEventArgs(ResultCompletedEventArgs<bool> a) : base(a) { } }
    public class CheckUserContactsIfVerifiedCompletedEventArgs : ResultCompletedEventArgs<bool> { public CheckUserContactsIfVerifiedCompletedEventArgs(ResultCompletedEventArgs<bool> a) : base(a) { } }
    public class GetUserDetailsCompletedEventArgs : ResultCompletedEventArgs<UserDetails> { public GetUserDetailsCompletedEventArgs(ResultCompletedEventArgs<UserDetails> a) : base(a) { } }
    public class GetUserLoginsCompletedEventArgs : ResultCompletedEventArgs<ObservableCollection<UserLoginDetail>> { public GetUserLoginsCompletedEventArgs(ResultCompletedEventArgs<ObservableCollection<UserLoginDetail>> a) : base(a) { } }
    public class GetUserSettingsCompletedEventArgs : ResultCompletedEventArgs<ObservableCollection<UserSetting>> { public GetUserSettingsCompletedEventArgs(ResultCompletedEventArgs<ObservableCollection<UserSetting>> a) : base(a) { } }
    public class UpdateSettingCompletedEventArgs : ResultCompletedEventArgs<bool> { public UpdateSettingCompletedEventArgs(ResultCompletedEventArgs<bool> a) : base(a) { } }
    public class GetBankDetailsCompletedEventArgs : ResultCompletedEventArgs<UserBankDetails> { public GetBankDetailsCompletedEventArgs(ResultCompletedEventArgs<UserBankDetails> a) : base(a) { } }
    public class AddBankDetailsCompletedEventArgs : ResultCompletedEventArgs<bool> { public AddBankDetailsCompletedEventArgs(ResultCompletedEventArgs<bool> a) : base(a) { } }
    public class GetUserIdentityCompletedEventArgs : ResultCompletedEventArgs<UserIdentity> { public GetUserIdentityCompletedEventArgs(ResultCompletedEventArgs<UserIdentity> a) : base(a) { } }
    public class AddUserIdentityCompletedEventArgs : ResultCompletedEventArgs<bool> { public AddUserIdentityCompletedEventArgs(ResultCompletedEventArgs<bool> a) : base(a) { } }
}
