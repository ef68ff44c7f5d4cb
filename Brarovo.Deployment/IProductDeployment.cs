using Brarovo.Framework.Common.Office;

namespace Brarovo.Deployment
{
    /// <summary>
    /// An installed product of one edition.
    /// </summary>
    public interface IProductDeployment
    {
        string Name { get; }

        string InstallPath { get; }

        BackVisualizationMode Edition { get; }

        /// <summary>
        /// The product's registry root, relative to HKLM.
        /// </summary>
        string RegistryRootKey { get; }

        /// <summary>
        /// The installed component of the product, or null.
        /// </summary>
        IProductComponent GetComponent(ProductComponentIdentity identity);
    }
}
