/*
 * Adds a DefineWith extension that pairs a component identity with a factory, which builds the
 * component for a given deployment, into a ComponentDefinition, and rejects a null identity or
 * factory.
 */
using System;

namespace Brarovo.Deployment
{
    internal static class ProductComponentIdentityExtension
    {
        #region Public methods

        public static ComponentDefinition DefineWith(this ProductComponentIdentity identity, Func<IProductDeployment, IProductComponent> factory)
        {
            if (identity == null) {
				throw new ArgumentNullException("identity");
			}
			
            if (factory == null) { 
				throw new ArgumentNullException("factory");
			}

			return new ComponentDefinition(identity, factory);
		}
		#endregion
    }
}
