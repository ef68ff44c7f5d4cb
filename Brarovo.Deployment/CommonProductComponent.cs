/*
 * Resolves where one component of an installed product lives on disk and in the registry, relative
 * to its parent product deployment. Both locations are computed once in the constructor.
 */
using System;
using System.IO;

namespace Brarovo.Deployment
{
    public class CommonProductComponent : IProductComponent
    {
        private readonly IProductDeployment parent;
        
        public CommonProductComponent(IProductDeployment parent, string subfolder = null, string subkey = null) {
            if (parent == null) {
                throw new ArgumentNullException(nameof(parent));
            }
            this.parent = parent;
            // A null subfolder gives the parent's install path itself, while an absolute subfolder
            // replaces it entirely, as Path.Combine does.
            InstallPath = Path.Combine(parent.InstallPath, subfolder ?? string.Empty);
            // A subkey such as "Software\Vendor\Engine" is taken as already rooted under the hive.
            // "Engine" is appended to the parent's registry root, and null or empty yields the
            // root itself.
            RegistryKey = !string.IsNullOrEmpty(subkey) && subkey.StartsWith(@"Software\", StringComparison.InvariantCultureIgnoreCase)
                ? subkey
                : Path.Combine(parent.RegistryRootKey, subkey ?? string.Empty);
        }

        public virtual string InstallPath { get; private set; }

        public string RegistryKey { get; private set; }
    }
}
