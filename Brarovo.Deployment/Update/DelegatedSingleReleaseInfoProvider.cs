/*
 * Adapts a delegate that builds at most one ReleaseInfo to IReleaseInfoProvider. The delegate runs
 * on a thread-pool task, and its result comes back as a sequence of zero or one release.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Brarovo.Deployment.Update
{
    public class DelegatedSingleReleaseInfoProvider: IReleaseInfoProvider
    {
        private readonly Func<DeploymentUpdateContext, DownloadManager, ReleaseInfo> factory;

        public DelegatedSingleReleaseInfoProvider(Func<DeploymentUpdateContext, DownloadManager, ReleaseInfo> factory)
        {
            this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }
        public async Task<IEnumerable<ReleaseInfo>> GetReleasesAsync(DeploymentUpdateContext context, DownloadManager manager, CancellationToken token)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (manager == null) throw new ArgumentNullException(nameof(manager));

            // The token only keeps the task from starting once it is cancelled; the delegate
            // itself never receives it.
            var info = await Task.Run(() => factory(context, manager), token);
            // A null result gives an empty array rather than a null sequence.
            return info != null ? new[] { info } : new ReleaseInfo[0];
        }
    }
}
