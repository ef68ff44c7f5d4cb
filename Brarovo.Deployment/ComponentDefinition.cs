/*
 * Pairs a component identity with a factory that builds that component for a given product
 * deployment. DeploymentBase stores these by Id and calls Create only after the product reports
 * the component as installed.
 */
using System;

namespace Brarovo.Deployment
{
    sealed class ComponentDefinition
    {
        readonly Func<IProductDeployment,IProductComponent> factory;

        public ComponentDefinition(ProductComponentIdentity id, Func<IProductDeployment,IProductComponent> factory) {
            if (id == null) throw new ArgumentNullException("id");
            if (factory == null) throw new ArgumentNullException("factory");
            Id = id;
            this.factory = factory;
        }

        public ProductComponentIdentity Id { get; private set; }

        public object Metadata { get; set; }

        /// <summary>
        /// The product passes straight to the factory, and any exception it throws reaches the
        /// caller unchanged.
        /// </summary>
        public IProductComponent Create(IProductDeployment product) {
            return factory(product);
        }
    }
}
