// Stand-in for CryptoExchange.Net: the call results and the subscription handle that Binance.Net returns.
namespace CryptoExchange.Net.Objects
{
    public class Error
    {
        public Error(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public override string ToString() => Message;
    }

    public class CallResult<T>
    {
        public CallResult(T data, Error error)
        {
            Data = data;
            Error = error;
        }

        public T Data { get; }
        public Error Error { get; }
        public bool Success => Error == null;
    }

    public class WebCallResult<T> : CallResult<T>
    {
        public WebCallResult(T data, Error error) : base(data, error)
        {
        }
    }
}

namespace CryptoExchange.Net.Sockets
{
    /// <summary>
    /// Only wraps the polling timer here; the CryptoExchange.Net subscription also has events and
    /// CloseAsync.
    /// </summary>
    public class UpdateSubscription
    {
        internal UpdateSubscription(System.Threading.Timer timer)
        {
            Timer = timer;
        }

        internal System.Threading.Timer Timer { get; }
    }
}
