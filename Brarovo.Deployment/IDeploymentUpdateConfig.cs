using System;

namespace Brarovo.Deployment
{
    /// <summary>
    /// Where the updates lie on the server.
    /// </summary>
    public interface IDeploymentUpdateConfig
    {
        /// <summary>
        /// The update path, relative to the server's URI, or absolute.
        /// </summary>
        Uri UpdateUri { get; }
    }
}
