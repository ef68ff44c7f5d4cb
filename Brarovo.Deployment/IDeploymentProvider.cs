using Brarovo.Framework.Common.Office;

namespace Brarovo.Deployment
{
    /// <summary>
    /// Finds the installed product of one edition and one kind of installation.
    /// </summary>
    public interface IDeploymentProvider
    {
        BackVisualizationMode Edition { get; }

        /// <summary>
        /// The installed product, or null when it is not installed.
        /// </summary>
        IProductDeployment GetProduct();
    }
}
