/*
 * Wraps a request's data with the client that sends it: the request forwards the data to
 * Owner.AppComSecuredAsync.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorraRo
{
    /// <summary>The licence/instance request of ClientLorraRo.GetDataAsync, sent by AppComSecuredAsync.</summary>
    internal sealed class AppComSecuredRequest
    {
        public ClientLorraRo Owner;
        public List<string> _Data;

        public Task<List<string>> SendRequestAsync()
        {
            // Owner must be set before this call, or it throws a NullReferenceException.
            return Owner.AppComSecuredAsync(_Data);
        }
    }
}
