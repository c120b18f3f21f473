/*
 * Execute sends the request on the connection thread and stores the reply in a volatile field;
 * Dispatch, on the game thread, reads that field once and returns false until it is set, so the
 * caller keeps polling. A null reply becomes an empty TResponse, so Dispatch can still finish.
 */
using System;
using JalroTo.Transport;

namespace JalroTo.Client.Transport.Commands
{
    /// <summary>
    /// A request of type TRequest answered by one TResponse, which goes to the callback.
    /// </summary>
    public class Command<TRequest, TResponse> : ICommand where TResponse : class, new()
    {
        private readonly TcpRequest requestId;
        private readonly TRequest request;
        private readonly Action<TResponse> actionOnResponse;
        private volatile TResponse response;

        /// <summary>
        /// The callback may be null.
        /// </summary>
        public Command(TcpRequest requestId, TRequest request, Action<TResponse> actionOnResponse)
        {
            this.requestId = requestId;
            this.request = request;
            this.actionOnResponse = actionOnResponse;
        }

        public void Execute(TcpTransportClient client)
        {
            // Without the ?? replacement a null reply would keep Dispatch returning false forever.
            response = client.Execute<TRequest, TResponse>(requestId, request) ?? new TResponse();
        }

        public bool Dispatch()
        {
            var r = response;
            if (r == null)
            {
                return false;
            }
            if (actionOnResponse != null)
            {
                actionOnResponse(r);
            }
            return true;
        }
    }
}
