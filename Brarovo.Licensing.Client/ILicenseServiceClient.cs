/*
 * Declares the client side of licensing. It reads the license and restriction states along with
 * their hashes, and checks modules and regional features. It also obtains and releases connections
 * per module through the main license service that SetMainLicenseService supplies.
 */
using System;

using Brarovo.Licensing.Core;

namespace Brarovo.Licensing.Client
{
	/// <summary>
	/// Клиент лицензирования.
	/// </summary>
	public interface ILicenseServiceClient
	{
		int LicenseHash { get; }

		int RestrictionsStateHash { get; }

		void SetMainLicenseService(IMainLicenseService svc);

		License GetLicense();

		void SetLicenseAndRestrictionsState(string licenseData, int licenseHash, string stateData, int stateHash, DateTime? validTill);

		DateTime? GetModuleExpireDate(int moduleId);

		T GetRestrictionStateSafe<T>(int moduleId, RestrictionId restrictionId, T defaultValue);

		bool IsModulePresent(int moduleId);

		bool IsDeveloperSandboxMode();

		/// <summary>
		/// The params array lets a caller ask for several modules in one call, and a single
		/// GetConnectionsResponse answers for all of them.
		/// </summary>
		GetConnectionsResponse GetSingularConnections(params int[] moduleIds);

		GetConnectionsResponse GetPluralConnection(int moduleId, Guid clientId, bool isOffline = false);

		(int ConnectonsCount, GetConnectionsResponse.ResponseStatus Status) GetMaxAllowedConnections(int moduleId, DateTime checkOnDate);

		bool IsRegionalFeatureEnabled(int featureIndex, bool defaultValue);

		bool IsCurrentLicensePlan(LicensePlan licensePlan);

		bool TryReleaseConnection(Guid connectionId);

		bool TryReleaseConnections(params int[] moduleIds);

		void TryReleaseObtainedConnections();

		void DeleteObtainedConnections(ConnectionInfo[] connections);

		void AddObtainedConnections(ConnectionInfo[] connections);

		bool IsValidConnectionIdForModule(int moduleId, Guid connectionId);

		ConnectionInfo[] GetObtainedConnections();
	}
}
