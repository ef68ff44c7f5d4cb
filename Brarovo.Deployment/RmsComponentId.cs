namespace Brarovo.Deployment {
	/// <summary>
	/// Collection of name identifiers for RMS components.
	/// </summary>
	/// <remarks>
	/// Product could have a surplus of identifiers. For example, RMS.Enterprise has KitchenAgent component.
	/// This component cannot be referenced from RMS deployment instance.
	/// </remarks>
	public class RmsComponentId : ProductComponentIdentity {
		/// <summary>
		/// The constructor is private, so the static fields below are the only instances of this
		/// type.
		/// </summary>
		private RmsComponentId(string name) : base(name) { }

		#region Well-known identities

		/// <summary>
		/// Demand for <see cref="IServerComponent"/>.
		/// </summary>
		public static readonly RmsComponentId Server = new RmsComponentId("Server");

		/// <summary>
		/// Demand for <see cref="IBackOfficeComponent"/>. 
		/// </summary>
		public static readonly RmsComponentId BackOffice = new RmsComponentId("Office");

		/// <summary>
		/// Demand for <see cref="IFrontComponent"/>.
		/// </summary>
		public static readonly RmsComponentId Front = new RmsComponentId("Front");

		/// <summary>
		/// Demand for <see cref="IComponent"/> of promo kitchen agent.
		/// </summary>
		public static readonly RmsComponentId Agent = new RmsComponentId("Agent");

		#endregion
	}
}
