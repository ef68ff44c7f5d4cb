// Stand-in for the main licence service (IMainLicenseService) that the licensing client asks first:
// the licence server can't be had on this machine. It always refuses: no connection is granted,
// every connection id is invalid, every release is refused and there is no developer sandbox.
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Framework.Common;
using Brarovo.Licensing.Client;

namespace Brarovo.Stubs
{
    public sealed class LicenseServer : IMainLicenseService
    {
        public GetConnectionsResponse GetConnections(IReadOnlyCollection<Pair<Guid, int>> requests, TimeSpan? timeout)
        {
            if (requests == null) throw new ArgumentNullException(nameof(requests));
            return new GetConnectionsResponse(GetConnectionsResponse.ResponseStatus.Unlicensed, requests.First().Second);
        }

        public void ReleaseConnections(TimeSpan timeout, Guid[] connectionIds)
        {
            throw new BrarovoException("The licence server refuses to release connections.");
        }

        public bool IsValidConnectionIdForModule(int moduleId, Guid connectionId)
        {
            return false;
        }

        public bool GetDeveloperSandboxModeInfo()
        {
            return false;
        }
    }
}
