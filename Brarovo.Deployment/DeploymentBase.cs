/*
 * Describes one installable product and lazily loads its deployment from the registry. Component
 * definitions are registered first, through chained WithComponent calls. A nested product
 * deployment then resolves components through them. Derived classes read the actual properties and
 * the installed state. Lookup failures are logged through Trace and reported as null instead of
 * thrown, so callers treat errors as "not installed".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Brarovo.Framework.Common.Office;

namespace Brarovo.Deployment
{
    abstract class DeploymentBase : IDeploymentProvider
    {
        #region Product Management

        /// <summary>
        /// Holds the deployment once it loads successfully. It stays null after a failed load, so
        /// the next GetProduct call tries again.
        /// </summary>
        IProductDeployment product;

        protected abstract IProductDeployment InternalGetProduct();

        public BackVisualizationMode Edition { get; protected set; }

        public string ManufacturerRegistryRootKey { get; protected set; }
        
        public string ProductRegistrySubkey { get; protected set; }

        public abstract class ProductDeploymentBase<T> : IProductDeployment where T : DeploymentBase
        {
            protected ProductDeploymentBase(T context) {
                if (context == null) {
                    throw new ArgumentNullException(nameof(context));
                }
                // The manufacturer root must be set before the deployment is constructed, because
                // RegistryRootKey is fixed here and never recomputed.
                if (string.IsNullOrEmpty(context.ManufacturerRegistryRootKey)) {
                    throw new InvalidOperationException("Manufacturer registry root is not defined in product context");
                }
                Context = context;
                // For example, root "Software\Maker" with subkey "Viewer" gives
                // "Software\Maker\Viewer". A null subkey leaves just the manufacturer root.
                RegistryRootKey = Path.Combine(Context.ManufacturerRegistryRootKey, Context.ProductRegistrySubkey ?? string.Empty);
            }

            protected T Context { get; private set; }

            string name;
            public virtual string Name {
                // Only a non-null value is cached. If the read fails or returns null, every later
                // access queries the derived class again.
                get { return name ?? (name = GetProductProperty(ProductProperty.Name)); }
            }

            Version version;
            public virtual Version Version {
                // Version parsing happens outside GetProductProperty's try block, so a malformed
                // string throws from this getter.
                get { return version ?? (version = new Version(GetProductProperty(ProductProperty.Version))); }
            }

            string installPath;
            public virtual string InstallPath {
                get { return installPath ?? (installPath = GetProductProperty(ProductProperty.InstallPath)); }
            }

            public virtual BackVisualizationMode Edition {
                get { return Context.Edition; }
            }

            public string RegistryRootKey { get; private set; }

            protected enum ProductProperty
            {
                Name,
                Version,
                InstallPath
            }

            /// <summary>
            /// Funnels every property read through one place that logs any exception and converts
            /// it to null.
            /// </summary>
            protected string GetProductProperty(ProductProperty property) {
                try {
                    return InternalGetProductProperty(property);
                } catch (Exception ex) {
                    Trace.TraceError("Unexpected error reading product component property: {0}", property, ex);
                    return null;
                }
            }

            protected abstract string InternalGetProductProperty(ProductProperty property);

            /// <summary>
            /// Reads a value under HKLM beneath this product's registry root. A missing key throws
            /// rather than returning null. A null valueName reads the key's default value.
            /// </summary>
            public object GetProductRegistryValue(string hklmProductSubKey = null, string valueName = null) {
                string subkey = Path.Combine(RegistryRootKey, hklmProductSubKey ?? string.Empty);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subkey)) {
                    if (key == null) {
                        throw new InvalidOperationException("Registry key not found: HKLM\\" + subkey);
                    }
                    return key.GetValue(valueName);
                }
            }

            /// <summary>
            /// Returns null in three cases: the identity has no registered definition, the
            /// component is not installed, or the installed check or the factory throws.
            /// IsComponentInstalled is not called when no definition exists.
            /// </summary>
            public virtual IProductComponent GetComponent(ProductComponentIdentity identity) {
                ComponentDefinition definition = Context.GetComponentDefinition(identity);
                try {
                    return definition != null && IsComponentInstalled(identity) ? definition.Create(this) : null;
                } catch (Exception ex) {
                    Trace.TraceError("Error loading installed product component state.", ex);
                    Trace.TraceWarning("Assume component {0} ({1}) is not installed.", Edition, identity.Name);
                    return null;
                }
            }

            protected abstract bool IsComponentInstalled(ProductComponentIdentity identity);
        }

        /// <summary>
        /// A provider whose product cannot be loaded yields null, which DeploymentManager filters
        /// out of its results.
        /// </summary>
        public virtual IProductDeployment GetProduct() {
            try {
                return product ?? (product = InternalGetProduct());
            } catch (Exception ex) {
                Trace.TraceError("Unexpected error while loading product information.", ex);
                Trace.TraceWarning("Assuming product not installed: {0} ({1}).", Edition, string.Join(",", relatedComponents.Keys.Select(identity => identity.Name)));
                return null;
            }
        }

        readonly IDictionary<ProductComponentIdentity, ComponentDefinition> relatedComponents = new Dictionary<ProductComponentIdentity, ComponentDefinition>();

        /// <summary>
        /// Returns this so that definitions can be chained. Registering an Id twice throws from
        /// Dictionary.Add.
        /// </summary>
        public DeploymentBase WithComponent(ComponentDefinition definition) {
            if (definition == null) {
                throw new ArgumentNullException(nameof(definition));
            }
            relatedComponents.Add(definition.Id, definition);
            return this;
        }

        /// <summary>
        /// Returns null for an identity that was never registered. It does not throw.
        /// </summary>
        protected ComponentDefinition GetComponentDefinition(ProductComponentIdentity id) {
            if (id == null) {
                throw new ArgumentNullException(nameof(id));
            }
            ComponentDefinition definition;
            relatedComponents.TryGetValue(id, out definition);
            return definition;
        }

        #endregion
    }
}
