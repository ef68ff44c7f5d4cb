/*
 * Aggregates registered deployment providers and answers product and component queries across all
 * of them. Each query calls GetProduct on the providers, so results reflect whatever each provider
 * has cached or can load at that moment. Providers whose product fails to load are silently
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Framework.Common.Office;

namespace Brarovo.Deployment
{
    public sealed class DeploymentManager
    {
        /// <summary>
        /// Duplicate registration is rejected explicitly in RegisterDeployment, not left to the
        /// set.
        /// </summary>
        readonly ICollection<IDeploymentProvider> productDefinitions = new HashSet<IDeploymentProvider>();

        public IEnumerable<IProductDeployment> GetProducts() {
            // The enumeration is lazy, so each iteration calls GetProduct on every provider again.
            return productDefinitions.Select(context => context.GetProduct()).Where(deployment => deployment != null);
        }

        public IEnumerable<IProductDeployment> GetProducts(BackVisualizationMode edition) {
            return productDefinitions.Select(context => context.GetProduct())
                                     .Where(deployment => deployment != null && deployment.Edition == edition);
        }

        public void RegisterDeployment<T>(T provider) where T : class, IDeploymentProvider {
            if (provider == null) {
                throw new ArgumentNullException(nameof(provider));
            }
            // Duplicates are detected by the provider's equality, which is reference equality
            // unless the provider overrides it.
            if (productDefinitions.Contains(provider)) {
                throw new InvalidOperationException("Product definition is already registered");
            }
            productDefinitions.Add(provider);
        }

        public IProductComponent GetComponent(BackVisualizationMode edition, ProductComponentIdentity identity) {
            // Filters on the provider's edition before loading, so providers for other editions
            // never load their product.
            List<IProductDeployment> products = productDefinitions
                .Select(context => context.Edition == edition ? context.GetProduct() : null)
                .Where(deployment => deployment != null).ToList();
            if (!products.Any()) {
                return null;
            }
            // Returns the first product that actually has the component installed. With several
            // matches, the winner depends on HashSet enumeration order.
            return products.Select(deployment => deployment.GetComponent(identity))
                           .FirstOrDefault(comp => comp != null);
        }
        
        public bool IsComponentInstalled(BackVisualizationMode edition, ProductComponentIdentity identity) {
            return GetComponent(edition, identity) != null;
        }

        /// <summary>
        /// Unlike the edition overload, null entries are kept for products lacking the component,
        /// so the result has one item per loaded product.
        /// </summary>
        public IEnumerable<IProductComponent> GetComponent(ProductComponentIdentity identity) {
            return GetProducts().Select(deployment => deployment.GetComponent(identity));
        }
    }
}
