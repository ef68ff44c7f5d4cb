using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Brarovo.Deployment.Update
{
    /// <summary>
    /// Источник информации о релизах, доступных для обновления.
    /// </summary>
    public interface IReleaseInfoProvider
    {
        Task<IEnumerable<ReleaseInfo>> GetReleasesAsync(DeploymentUpdateContext context, DownloadManager manager, CancellationToken token);
    }
}
