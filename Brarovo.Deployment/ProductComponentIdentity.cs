using System;

namespace Brarovo.Deployment {
	/// <summary>
	/// Product component identity.
	/// </summary>
	public class ProductComponentIdentity {
		#region Public properties

		/// <summary>
		/// Unique name of component within product.
		/// </summary>
		public string Name { get; private set; }

		#endregion

		/// <summary>
		/// Initializes instance of <see cref="ProductComponentIdentity"/> type.
		/// </summary>
		/// <param name="name">Unique name of component within product.</param>
		public ProductComponentIdentity(string name) {
			// A null name is rejected; an empty string is accepted as a name.
			if (name == null) {
				throw new ArgumentNullException("name");
			}

			Name = name;
		}
	}
}
