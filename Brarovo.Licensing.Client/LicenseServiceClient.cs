/*
 * Keeps a client-side copy of the license, the restriction state and the module connection
 * bookkeeping, stores them through an ILicenseInformationAccessor, and hands out module
 * connections. Connection requests first look in the in-memory and persisted caches, then ask the
 * main license service. If that call throws, they fall back to a local check against the license's
 * restrictions. One recursive ReaderWriterLockSlim guards the mutable state, while the license and
 * regional feature list are volatile snapshots read without it. Remote calls go through
 * mainService, which stays null until SetMainLicenseService is called. Each license change
 * recomputes the regional feature bits and reports a change through an optional callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.Extensions.Logging;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.Log;
using Brarovo.Framework.Common.XmlSerialization;
using Brarovo.Framework.Data;
using Brarovo.Licensing.Core;
using Brarovo.Licensing.Core.Restrictions;

namespace Brarovo.Licensing.Client {
	/// <summary>
	/// Instances come only from CreateFileCached or CreateCustomCached, because the constructor is
	/// private.
	/// </summary>
	public sealed class LicenseServiceClient : ILicenseServiceClient {
		private readonly ILogger Log;

		/// <summary>
		/// Used for singular connection requests and for releases; plural requests pass no timeout
		/// to the main service.
		/// </summary>
		private static readonly TimeSpan LicenseRequestTimeout = TimeSpan.FromSeconds(15);

		private readonly ILicenseInformationAccessor informationAccessor;

		/// <summary>
		/// Called with this client whenever the computed regional feature list changes; it is null
		/// for CreateCustomCached instances, and then changes are not reported.
		/// </summary>
		private readonly Action<ILicenseServiceClient> dumpRegionalFeatures;

		/// <summary>
		/// Connections granted locally without the main service, mapping connection (client) id to
		/// module id. This class never persists them, so they last only as long as the instance.
		/// </summary>
		private readonly Dictionary<Guid, int> localObtainedConnections = new Dictionary<Guid, int>();

		/// <remarks>Блокировщик на доступ к лицензии.</remarks>
		private readonly ReaderWriterLockSlim licenseLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		/// <summary>
		/// Replaced as a whole by UpdateLicense and read without the lock; null means the license
		/// has no regional feature restriction.
		/// </summary>
		private volatile IReadOnlyList<bool> regionalFeatures;

		/// <summary>
		/// Per-module restriction values. Replaced by data set from the service, or extended by
		/// PutState when a module first expires locally.
		/// </summary>
		private RestrictionsState restrictionsState = new RestrictionsState();

		/// <summary>
		/// Holds the license and restrictions hashes and ValidTill; a ValidTill in the past makes
		/// LoadCachedInfo ignore the cached restrictions.
		/// </summary>
		private LicenseServiceClientState serviceState = new LicenseServiceClientState();

		/// <summary>
		/// Connections granted by the main service, persisted through SaveObtainedConnection, which
		/// bumps their revision on every save.
		/// </summary>
		private ObtainedConnections obtainedConnectionsFromMainService = new ObtainedConnections();

		/// <summary>
		/// Connection ids already requested per module. They are saved before the remote call and
		/// reset only after a successful response, so they stay stored when the call fails.
		/// </summary>
		private RequestedConnections requestedConnections = new RequestedConnections();

		private IMainLicenseService mainService;

		/// <summary>
		/// Starts as an empty License so readers never see null; changed only through
		/// UpdateLicense.
		/// </summary>
		private volatile License license = new License();

		/// <exception cref="ArgumentNullException">informationAccessor is <see langword="null"/>.</exception>
		private LicenseServiceClient(ILicenseInformationAccessor informationAccessor, Action<ILicenseServiceClient> dumpRegionalFeatures, ILogger<LicenseServiceClient> logger = null) {
			if (informationAccessor == null) throw new ArgumentNullException(nameof(informationAccessor));
			// Falls back to a Log4NetLogger when no logger is supplied, which only
			// CreateCustomCached can do.
			Log = logger ?? (ILogger) new Log4NetLogger(nameof(LicenseServiceClient));
			this.informationAccessor = informationAccessor;
			this.dumpRegionalFeatures = dumpRegionalFeatures;
		}

		/// <summary>Создает экземпляр, кеширующий состояние в файлах.</summary>
		/// <exception cref="ArgumentNullException">licenseFolder is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentNullException">dumpRegionalFeatures is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentNullException">logger is <see langword="null" />.</exception>
		public static ILicenseServiceClient CreateFileCached(string licenseFolder, Action<ILicenseServiceClient> dumpRegionalFeatures, ILogger<LicenseServiceClient> logger = null) {
			if (licenseFolder == null) throw new ArgumentNullException(nameof(licenseFolder));
			if (dumpRegionalFeatures == null) throw new ArgumentNullException(nameof(dumpRegionalFeatures));
			// Unlike CreateCustomCached, a logger is mandatory here.
			if (logger == null) throw new ArgumentNullException(nameof(logger));
			var client = new LicenseServiceClient(new LicenseInformationAccessor(licenseFolder), dumpRegionalFeatures, logger);
			// Only this factory loads the cache. A CreateCustomCached instance keeps default state
			// until SetLicenseAndRestrictionsState is called.
			client.LoadCachedInfo();
			return client;
		}

		/// <summary>Cоздает экземпляр с заданным способом хранения данных.</summary>
		/// <exception cref="ArgumentNullException">informationAccessor is <see langword="null"/>.</exception>
		public static ILicenseServiceClient CreateCustomCached(ILicenseInformationAccessor informationAccessor, ILogger<LicenseServiceClient> logger = null) {
			if (informationAccessor == null) throw new ArgumentNullException(nameof(informationAccessor));
			// With no callback, DumpRegionalFeatures returns at once, so regional feature changes
			// are never reported for this instance.
			return new LicenseServiceClient(informationAccessor, null, logger);
		}

		public int LicenseHash => serviceState.LicenseHash;

		/// <summary>
		/// Becomes 0 after a module's first local expiry is recorded in
		/// GetModuleExpireDateInternal.
		/// </summary>
		public int RestrictionsStateHash => serviceState.RestrictionsStateHash;

		/// <summary>
		/// Registers ConnectionsAndExpirations with EntitiesRegistryBase under a fixed name once
		/// per type, before any instance is created.
		/// </summary>
		static LicenseServiceClient() {
			EntitiesRegistryBase.AddType(typeof(ConnectionsAndExpirations), "ConnectionsAndExpirations");
		}

		public void SetMainLicenseService(IMainLicenseService svc) {
			mainService = svc;
		}

		/// <summary>
		/// Returns the volatile snapshot without locking; a later UpdateLicense replaces the
		/// reference and does not change the returned object.
		/// </summary>
		public License GetLicense() {
			return license;
		}

		/// <summary>Загружает состояние из локального кеша.</summary>
		private void LoadCachedInfo() {
			// Everything runs under the write lock. A missing requested or obtained connection set
			// falls back to an empty one. A missing license or service state ends loading early,
			// but the finally block still applies whatever was loaded. Exceptions are logged and
			// not rethrown.
			Log.LogDebug("Cached state loading started..");
			LicenseServiceClientState cachedServiceState = null;
			License newLicense = null;
			using (licenseLock.GetWriteLock())
				try {
					if (!informationAccessor.Load(out requestedConnections))
						requestedConnections = new RequestedConnections();
					Log.LogDebug($"Requested connections: {requestedConnections}");
					if (!informationAccessor.Load(out obtainedConnectionsFromMainService))
						obtainedConnectionsFromMainService = new ObtainedConnections();
					Log.LogDebug($"Obtained connections: {obtainedConnectionsFromMainService}");
					obtainedConnectionsFromMainService.InitialaizeIdAndRevisionIfDefault();
					if (!informationAccessor.Load(out newLicense)) {
						Log.LogDebug("Cached license loaded failed.");
						return;
					}
					Log.LogDebug($"License loaded: {newLicense}");
					if (!informationAccessor.Load(out cachedServiceState)) {
						Log.LogDebug("Service state loading failed.");
						return;
					}
					Log.LogDebug($"ServiceState loaded: {cachedServiceState}");
					// Cached restrictions are trusted only while ValidTill is strictly later than
					// now; otherwise restrictionsState keeps its default empty value.
					bool isCachedServiceStateValid = IsLicenseServiceStateValid(cachedServiceState);
					Log.LogDebug("ServiceState: " + (isCachedServiceStateValid ? "valid" : "expired or locked"));
					if (isCachedServiceStateValid) {
						if (!informationAccessor.Load(out restrictionsState))
							restrictionsState = new RestrictionsState();
						Log.LogDebug($"RestrictionsState: {restrictionsState}");
					}
				} catch (Exception exception) {
					Log.LogError(exception, "Unable to load cached license info.");
				} finally {
					// Done in finally so that a license loaded before a later failure still takes
					// effect. If the license failed to load, cachedServiceState is still null and
					// serviceState stays unchanged.
					if (newLicense != null)
						UpdateLicense(newLicense);
					serviceState = cachedServiceState ?? serviceState;
					Log.LogDebug("Cached state loaded.");
				}
		}

		/// <summary>Устанавливает локальное состояние лицензии и ограничений.</summary>
		public void SetLicenseAndRestrictionsState(string licenseData, int licenseHash, string stateData, int stateHash, DateTime? validTill) {
			// Empty or null licenseData or stateData leaves the current license or restrictions
			// untouched. The hashes and validTill are compared on every call, and serviceState is
			// saved at most once and only if something changed.
			using (licenseLock.GetWriteLock()) {
				if (!string.IsNullOrEmpty(licenseData)) {
					License obtainedLicense = Serializer.Deserialize<License>(licenseData, true);
					UpdateLicense(obtainedLicense);
					informationAccessor.Save(obtainedLicense);
					Log.LogDebug($"New license obtained. Hash={licenseHash} License={obtainedLicense}");
				}

				if (!string.IsNullOrEmpty(stateData)) {
					var deserializedStates = Serializer.Deserialize<Dictionary<RestrictionKey, object>>(stateData, true);
					restrictionsState = new RestrictionsState(deserializedStates);
					informationAccessor.Save(restrictionsState);
					Log.LogDebug($"New restrictions state obtained. Hash={stateHash} Restrictions={restrictionsState}");
				}

				bool needSaveState = false;
				if (licenseHash != serviceState.LicenseHash) {
					serviceState.LicenseHash = licenseHash;
					needSaveState = true;
				}
				if (stateHash != serviceState.RestrictionsStateHash) {
					serviceState.RestrictionsStateHash = stateHash;
					needSaveState = true;
				}
				// Only the date part is compared. If ValidTill is 10:00 on a day and validTill is
				// 18:00 on the same day, nothing is stored; a value on a different day replaces it
				// with the full timestamp.
				if (validTill.HasValue && validTill.Value.Date != serviceState.ValidTill.Date) {
					serviceState.ValidTill = validTill.Value;
					needSaveState = true;
				}
				if (needSaveState)
					informationAccessor.Save(serviceState);
			}
		}

		/// <summary>
		/// The old feature list is captured before the license is swapped, so DumpRegionalFeatures
		/// can compare old and new and skip the callback when they are equal.
		/// </summary>
		private void UpdateLicense(License newLicense) {
			if (newLicense == null) throw new ArgumentNullException(nameof(newLicense));
			var previousRegionalFeatures = regionalFeatures;
			license = newLicense;
			var actualRegionalFeatures = CalculateRegionalFeatures(license);
			regionalFeatures = actualRegionalFeatures;
			DumpRegionalFeatures(previousRegionalFeatures, actualRegionalFeatures);
		}

		private static bool IsLicenseServiceStateValid(LicenseServiceClientState state) {
			// Strictly later than now; a ValidTill equal to now already counts as expired.
			return state.ValidTill > DateTime.Now;
		}

		/// <summary>
		/// The threshold must hold a DateTime. The module is valid through that instant inclusive:
		/// a check exactly at the threshold returns it, and one tick later returns null.
		/// </summary>
		private static DateTime? GetExpireDateByExpiredDateRestriction(Restriction expireDateRestriction, DateTime checkOnDate) {
			DateTime expireDate = (DateTime) expireDateRestriction.Threshold;
			return checkOnDate <= expireDate ? expireDate : (DateTime?) null;
		}

		private static DateTime? GetExpireDateByConnectionsAndExpirationsRestriction(Restriction restriction, DateTime checkOnDate) {
			var list = ((ConnectionsAndExpirations) restriction.Threshold).List;
			// Takes the first entry in list order whose To is open or still within one extra day.
			// An entry ending at midnight of a day stays usable for that whole day and up to the
			// next midnight. An open-ended entry yields DateTime.MaxValue.
			var restrictionCae = list.FirstOrDefault(cae => !cae.To.HasValue || cae.To.Value.AddDays(1) >= checkOnDate);
			return restrictionCae == null ? (DateTime?) null : restrictionCae.To ?? DateTime.MaxValue;
		}

		/// <returns>Дата конца действия модуля. Либо <see langword="null"/>, либо установленная.</returns>
		private DateTime? GetModuleExpireDateLockFree(int moduleId, DateTime checkOnDate, out bool saveExpiredState) {
			var l = license;
			saveExpiredState = false;
			if (!l.IsModulePresent(moduleId))
				return null;
			var expireDateRestriction = l.TryGetRestriction(moduleId, RestrictionId.ExpireDate);
			var connectionRestriction = l.TryGetRestriction(moduleId, RestrictionId.ConnectionsAndExpirationsList);
			if (expireDateRestriction == null && connectionRestriction == null)
				return DateTime.MaxValue;
			// A recorded ExpireDate state makes expiry sticky: the module stays expired even if
			// the clock moves back, until restrictionsState is replaced.
			if (restrictionsState.IsStatePresent(moduleId, RestrictionId.ExpireDate)) {
				Log.LogDebug($"Already expired: {moduleId}");
				return null;
			}
			DateTime? moduleExpireDate = null;
			if (expireDateRestriction != null)
				moduleExpireDate = GetExpireDateByExpiredDateRestriction(expireDateRestriction, checkOnDate);
			else if (connectionRestriction != null)
				moduleExpireDate = GetExpireDateByConnectionsAndExpirationsRestriction(connectionRestriction, checkOnDate);
			saveExpiredState = !moduleExpireDate.HasValue;
			return moduleExpireDate;
		}

		/// <remarks>Если возвращает null & модуль есь в restrictionsState, значит истек.</remarks>
		private DateTime? GetModuleExpireDateInternal(int moduleId, DateTime checkOnDate) {
			const RestrictionId restrictionId = RestrictionId.ExpireDate;
			var moduleExpireDate = GetModuleExpireDateLockFree(moduleId, checkOnDate, out bool saveExpiredState);
			if (!saveExpiredState)
				return moduleExpireDate;

			// If the caller already holds an upgradeable or write lock, no other writer can have
			// changed the state, so the second check is skipped.
			bool isWriteLockHeld = licenseLock.IsUpgradeableReadLockHeld || licenseLock.IsWriteLockHeld;
			using (licenseLock.GetWriteLock()) {
				if (!isWriteLockHeld) {
					moduleExpireDate = GetModuleExpireDateLockFree(moduleId, checkOnDate, out saveExpiredState);
					if (!saveExpiredState)
						return moduleExpireDate;
				}
				Log.LogDebug($"First time expired {moduleId}={checkOnDate}");
				Log.LogDebug($"Set local restriction and reset hash. [{moduleId}, {restrictionId}]={checkOnDate}");
				// Records checkOnDate as the expiry state, so later calls return null through the
				// IsStatePresent branch. The stored restrictions hash is then reset to 0 and both
				// states are saved.
				restrictionsState = restrictionsState.PutState(moduleId, restrictionId, checkOnDate);
				informationAccessor.Save(restrictionsState);
				serviceState.RestrictionsStateHash = 0;
				informationAccessor.Save(serviceState);
				return null;
			}
		}

		public DateTime? GetModuleExpireDate(int moduleId) {
			return GetModuleExpireDateInternal(moduleId, DateTime.Now);
		}

		public T GetRestrictionStateSafe<T>(int moduleId, RestrictionId restrictionId, T defaultValue) {
			using (licenseLock.GetReadLock()) {
				// Read lock so the restrictionsState reference and its contents are read
				// consistently with writers.
				return restrictionsState.GetStateSafe(moduleId, restrictionId, defaultValue);
			}
		}

		public bool IsModulePresent(int moduleId) {
			// Lock-free because license is a volatile reference that is only replaced, never
			// modified here.
			return license.IsModulePresent(moduleId);
		}

		/// <summary>С поддержкой песочницы</summary>
		public bool IsDeveloperSandboxMode() {
			// The main service is queried before taking the read lock; this throws if
			// SetMainLicenseService was never called. The result is true if the service reports
			// sandbox mode, if HwId is "0" ignoring case, or if module 21009107 is present.
			var developerSandboxMode = mainService.GetDeveloperSandboxModeInfo();
			using (licenseLock.GetReadLock()) {
				return developerSandboxMode ||
				       string.Equals(license.HwId, "0", StringComparison.CurrentCultureIgnoreCase) ||
				       IsModulePresent(21009107);
			}
		}

		/// <summary>Запросить соединения для модулей.</summary>
		/// <remarks><paramref name="moduleIds"/> могут содержать дубликаты.</remarks>
		/// <exception cref="ArgumentNullException"><paramref name="moduleIds"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException">Empty <paramref name="moduleIds"/>.</exception>
		public GetConnectionsResponse GetSingularConnections(params int[] moduleIds) {
			if (moduleIds == null) throw new ArgumentNullException(nameof(moduleIds));
			if (moduleIds.Length == 0) throw new ArgumentException("Module ids sequence is empty.", nameof(moduleIds));
			// The upgradeable lock lets the cache check run alongside readers while excluding
			// other upgraders. It is upgraded to the write lock only when new connections are
			// needed.
			using (licenseLock.GetUpgradeableReadLock()) {
				// The join keeps duplicates. For ids [5, 5] with one connection for module 5 it
				// yields [5, 5], so the counts match and the call succeeds.
				var existingConnections = moduleIds.Join(GetObtainedConnections(), id => id, info => info.ModuleId, (id, info) => id).ToList();
				if (existingConnections.Count == moduleIds.Length) {
					Log.LogDebug("Using existing connections for modules " + JoinIds(moduleIds));
					return new GetConnectionsResponse(GetConnectionsResponse.ResponseStatus.Success);
				}
				// Except also removes duplicates, so ids [7, 7] with no connections produce a
				// single request for module 7.
				var newConnectionsForModules = moduleIds.Except(existingConnections).ToList();
				if (existingConnections.Count == 0)
					Log.LogDebug("Acquiring new connections for modules " + JoinIds(newConnectionsForModules));
				else
					Log.LogDebug("Acquiring new connections for modules " + JoinIds(newConnectionsForModules) + ", using existing connections for module " + JoinIds(existingConnections));

				using (licenseLock.GetWriteLock()) {
					// Each request pairs a connection id from requestedConnections with its module
					// id, and the ids are saved before the remote call.
					var requests = newConnectionsForModules.Select(id => Tuples.Pair(requestedConnections.GetRequestedOrRequestNew(id), id)).ToArray();
					SaveRequestedConnections();
					var responceFromMainService = TryCreateRemoteConnections(requests, LicenseRequestTimeout);
					if (responceFromMainService != null && responceFromMainService.Status == GetConnectionsResponse.ResponseStatus.Success) {
						foreach (int id in newConnectionsForModules)
							requestedConnections.ResetRequested(id);
						SaveRequestedConnections();
					}
					return responceFromMainService ?? CreateLocalConnections(requests);
				}
			}
		}

		/// <summary>
		/// clientId serves as the connection id. A local connection counts only if it is mapped to
		/// the same module; otherwise the main service cache is checked. Only after both does a new
		/// request go out. isOffline skips the remote call and goes straight to the local check.
		/// </summary>
		public GetConnectionsResponse GetPluralConnection(int moduleId, Guid clientId, bool isOffline = false) {
			using (licenseLock.GetUpgradeableReadLock()) {
				if (localObtainedConnections.TryGetValue(clientId, out int moduleIdFromCacheByConnectionId) && moduleIdFromCacheByConnectionId == moduleId) {
					Log.LogDebug($"Using existing local connection for module {moduleId} and client {clientId}");
					return new GetConnectionsResponse(GetConnectionsResponse.ResponseStatus.Success);
				}
				var obtainedConnection = obtainedConnectionsFromMainService.TryGet(moduleId, clientId);
				if (obtainedConnection != null) {
					Log.LogDebug($"Using existing connection for module {moduleId} and client {clientId}");
					return new GetConnectionsResponse(GetConnectionsResponse.ResponseStatus.Success);
				}
				Log.LogDebug($"Acquiring new connection for module {moduleId} and client {clientId}");
				using (licenseLock.GetWriteLock()) {
					var request = Tuples.Pair(clientId, moduleId);
					if (isOffline)
						return CreateLocalConnections(new[] {request});
					else
						return TryCreateRemoteConnections(new[] {request}) ?? CreateLocalConnections(new[] {request});
				}
			}
		}

		/// <summary>
		/// A successful response records every requested pair as obtained (module from Second,
		/// connection id from First) and persists them. A non-success response is returned without
		/// recording anything.
		/// </summary>
		private GetConnectionsResponse TryCreateRemoteConnections(IReadOnlyCollection<Pair<Guid, int>> requests, TimeSpan? timeout = null) {
			try {
				var createdConnections = mainService.GetConnections(requests, timeout);
				Log.LogDebug($"Connection obtained from remote service: {createdConnections}");
				if (createdConnections.Status == GetConnectionsResponse.ResponseStatus.Success) {
					obtainedConnectionsFromMainService.AddRange(requests.Select(x => new ObtainedConnection(x.Second, x.First)));
					SaveObtainedConnection();
					Log.LogDebug("Saved to local cache. New state: " + DumpConnections(GetObtainedConnections()));
				}
				return createdConnections;
			} catch (BrarovoException exception) {
				Log.LogWarning("Remote call failed (" + exception.Message + "). Try get from local.");
				return null;
			} catch (Exception exception) {
				if (exception.InnerException is WebException)
					Log.LogWarning("Remote call failed (" + exception.Message + "). Try get from local.");
				else
					Log.LogError(exception, "Remote call failed. Try get from local.");
				return null;
			}
		}

		/// <returns>Item1 = количество соединений. Если Item1 = 0, Item2 содержит причину.</returns>
		public (int ConnectonsCount, GetConnectionsResponse.ResponseStatus Status) GetMaxAllowedConnections(int moduleId, DateTime checkOnDate) {
			var connectionsRestriction = license.TryGetRestriction(moduleId, RestrictionId.ConnectionsAndExpirationsList);
			if (connectionsRestriction == null)
				return (0, GetConnectionsResponse.ResponseStatus.Unlicensed);

			var list = ((ConnectionsAndExpirations) connectionsRestriction.Threshold).List;
			var restrictions = list.Where(cae => (cae.From == null || cae.From <= checkOnDate) && (cae.To == null || cae.To >= checkOnDate)).Select(cae => cae.ConnectionsCount);
			int restriction = restrictions.Sum();
			return restriction == 0 && list.Any(cae => cae.ConnectionsCount > 0) ? (0, GetConnectionsResponse.ResponseStatus.Expired) : (restriction, GetConnectionsResponse.ResponseStatus.Success);
		}

		/// <summary>
		/// A null list means the license defines no regional features, so the caller's default
		/// applies. An index past the list returns false, and a negative index throws from the list
		/// indexer.
		/// </summary>
		public bool IsRegionalFeatureEnabled(int featureIndex, bool defaultValue) {
			var currentRegionalFeatures = regionalFeatures;
			if (currentRegionalFeatures == null)
				return defaultValue;
			if (featureIndex >= currentRegionalFeatures.Count)
				return false;
			return currentRegionalFeatures[featureIndex];
		}

		/// <returns>Список регионалок или <see langword="null"/>, если ограничение не задано.</returns>
		private static IReadOnlyList<bool> CalculateRegionalFeatures(License license) {
			if (license == null) throw new ArgumentNullException(nameof(license));
			var restriction = license.TryGetRestriction(21009110, RestrictionId.QuietLoaderRflags);
			if (restriction?.Threshold == null) return null;
			string thresholdInHex = restriction.Threshold.ToString();
			if (thresholdInHex.StartsWith("0x")) thresholdInHex = thresholdInHex.Substring(2);
			return GetReversedRegionalFeatureBits(thresholdInHex).SkipWhile(bit => !bit).Reverse().ToList();
		}

		private static IEnumerable<bool> GetReversedRegionalFeatureBits(string hexOfReversedBits) {
			foreach (char c in hexOfReversedBits) {
				// Parses one character at a time, accepting either case. A non-hex character
				// throws FormatException, which propagates through UpdateLicense.
				byte halfByte = byte.Parse(c.ToString(), System.Globalization.NumberStyles.HexNumber);
				for (int j = 3; j >= 0; j--)
					yield return (halfByte & (1 << j)) != 0;
			}
		}

		/// <summary>
		/// Reads the threshold of module 21009109 as an integer and compares its remainder modulo
		/// 2048 with the enum value; 2051 gives 3 and matches the plan whose value is 3. A missing
		/// module or restriction, or a non-integer threshold, returns false.
		/// </summary>
		public bool IsCurrentLicensePlan(LicensePlan licensePlan) {
			var license = GetLicense();
			const int licensePlanModuleId = 21009109;
			const RestrictionId restrictionId = RestrictionId.LicensingPlanModuleThreshold;
			if (!license.IsModulePresent(licensePlanModuleId)) {
				return false;
			}

			var restriction = license.TryGetRestriction(licensePlanModuleId, restrictionId);
			if (restriction == null) {
				return false;
			}

			var licensePlanIndicator = restriction.Threshold.ToString();
			bool result = int.TryParse(licensePlanIndicator, out int licensePlanMagicNumber);
			if (!result) {
				Log.LogError($"LogError converting value {licensePlanIndicator} to int. Module id {licensePlanModuleId}. RestrictionId {restrictionId}.");
				return false;
			}

			return licensePlanMagicNumber % 2048 == (int) licensePlan;
		}

		/// <summary>
		/// Checks run in three passes, and the first failing module decides the response: every
		/// module must be licensed, none may be expired, and each distinct module must be under its
		/// limit. Only when all pass are the pairs recorded in localObtainedConnections,
		/// overwriting any entry with the same connection id.
		/// </summary>
		private GetConnectionsResponse CreateLocalConnections(IReadOnlyCollection<Pair<Guid, int>> requests) {
			var currentTime = DateTime.Now;
			// Casting to int? lets FirstOrDefault return null when all modules pass, so module id
			// 0 stays distinguishable from "none found".
			var notLicensedModuleId = requests.Select(p => p.Second).Cast<int?>().FirstOrDefault(moduleId => !license.IsModulePresent(moduleId.Value));
			if (notLicensedModuleId.HasValue) {
				Log.LogWarning("Can't get connection. Module not licensed: " + notLicensedModuleId.Value);
				return new GetConnectionsResponse(GetConnectionsResponse.ResponseStatus.Unlicensed, notLicensedModuleId.Value);
			}
			// GetModuleExpireDate may record a first expiry and take the write lock; the lock's
			// recursion policy allows this inside callers that already hold it.
			var expiredModuleId = requests.Select(p => p.Second).Cast<int?>().FirstOrDefault(moduleId => !GetModuleExpireDate(moduleId.Value).HasValue);
			if (expiredModuleId.HasValue) {
				Log.LogWarning("Can't get connection. Module expired: " + expiredModuleId.Value);
				return new GetConnectionsResponse(GetConnectionsResponse.ResponseStatus.Expired, expiredModuleId.Value);
			}
			foreach (int moduleId in requests.Select(p => p.Second).Distinct()) {
				var maxConnections = GetMaxAllowedConnections(moduleId, currentTime);
				if (maxConnections.Status != GetConnectionsResponse.ResponseStatus.Success) {
					Log.LogWarning($"Can't get connection for module '{moduleId}': {maxConnections.Status}");
					return new GetConnectionsResponse(maxConnections.Status, moduleId);
				}
				// The current count comes from restrictionsState under RestrictionId.Undefined,
				// defaulting to 0; this class never writes that entry itself.
				int actualConnectionsCount = restrictionsState.GetStateSafe(moduleId, RestrictionId.Undefined, 0);
				if (actualConnectionsCount >= maxConnections.ConnectonsCount) {
					Log.LogWarning($"Can't get connection for module '{moduleId}'. Connection limit ({maxConnections.ConnectonsCount}) is exceeded.");
					return new GetConnectionsResponse(GetConnectionsResponse.ResponseStatus.Exceeded, moduleId);
				}
			}
			foreach (var p in requests)
				localObtainedConnections[p.First] = p.Second;
			return new GetConnectionsResponse(GetConnectionsResponse.ResponseStatus.Success);
		}

		/// <exception cref="BrarovoException">Проблема при вызове.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="connectionIds"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException">Empty <paramref name="connectionIds"/>.</exception>
		private void ReleaseRemoteConnections(params Guid[] connectionIds) {
			if (connectionIds == null) throw new ArgumentNullException(nameof(connectionIds));
			if (connectionIds.Length == 0) throw new ArgumentException("Connection ids is empty.", nameof(connectionIds));

			Log.LogDebug("Try release connections " + connectionIds.Select(c => c.ToString()).Join(", "));
			var releaseConnections = connectionIds.Select(obtainedConnectionsFromMainService.TryGet).Where(obtainedConnection => obtainedConnection != null).ToList();
			if (releaseConnections.Count == 0) return;   // Все соединения - локальные.

			Log.LogDebug("Existing connections: " + DumpConnections(releaseConnections));
			Log.LogDebug("Release remote..");
			mainService.ReleaseConnections(LicenseRequestTimeout, releaseConnections.Select(c => c.ConnectionId).ToArray());

			Log.LogDebug("Remove from local cache..");
			obtainedConnectionsFromMainService.RemoveRange(releaseConnections);
			SaveObtainedConnection();
			Log.LogDebug("New obtained connections state: " + DumpConnections(GetObtainedConnections()));
		}

		/// <returns>Удачно.</returns>
		public bool TryReleaseConnection(Guid connectionId) {
			using (licenseLock.GetWriteLock()) {
				if (localObtainedConnections.ContainsKey(connectionId)) {
					localObtainedConnections.Remove(connectionId);
					Log.LogDebug($"Released local connection {connectionId}");
					return true;
				}
				try {
					ReleaseRemoteConnections(connectionId);
					return true;
				} catch (BrarovoException exception) {
					Log.LogWarning("Can not release connections. " + exception.Message);
					return false;
				} catch (Exception exception) {
					if (exception.InnerException is WebException)
						Log.LogWarning("Can not release connections. " + exception.InnerException.Message);
					else if (exception.InnerException is ObjectDisposedException)
						Log.LogWarning("Can not release connections. " + exception.InnerException.Message);
					else
						Log.LogError(exception, "Can not release connections.");
					return false;
				}
			}
		}

		/// <param name="moduleIds">Модули, по которым надо освободить соединения.</param>
		/// <returns>Удачно.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="moduleIds"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException">Empty <paramref name="moduleIds"/>.</exception>
		public bool TryReleaseConnections(params int[] moduleIds) {
			if (moduleIds == null) throw new ArgumentNullException(nameof(moduleIds));
			if (moduleIds.Length == 0) throw new ArgumentException("Module ids sequence is empty.", nameof(moduleIds));
			using (licenseLock.GetWriteLock()) {
				// Duplicate module ids produce duplicate pairs; removing an already removed key
				// again does nothing.
				var locals = moduleIds.Join(localObtainedConnections, id => id, pair => pair.Value, (id, pair) => pair).ToList();
				if (locals.Count > 0) {
					foreach (var pair in locals)
						localObtainedConnections.Remove(pair.Key);
					moduleIds = moduleIds.Except(locals.Select(pair => pair.Value)).ToArray();
					Log.LogDebug("Release local connections " + locals.Select(x => x.ToString()).Join(", "));
					if (moduleIds.Length == 0)
						return true;
				}
				try {
					var releaseConnections = moduleIds.Select(obtainedConnectionsFromMainService.TryGet).Where(obtainedConnection => obtainedConnection != null).ToArray();
					if (releaseConnections.Length == 0) return true; // Все соединения - локальные.
					ReleaseRemoteConnections(releaseConnections.Select(obtainedConnection => obtainedConnection.ConnectionId).ToArray());
					return true;
				} catch (BrarovoException exception) {
					Log.LogWarning("Can not release connections. {0}", exception.Message);
					return false;
				} catch (Exception exception) {
					if (exception.InnerException is WebException)
						Log.LogWarning("Can not release connections. {0}", exception.InnerException.Message);
					else if (exception.InnerException is ObjectDisposedException)
						Log.LogWarning("Can not release connections. " + exception.InnerException.Message);
					else
						Log.LogError(exception, "Can not release connections.");
					return false;
				}
			}
		}

		/// <summary>
		/// Local connections are cleared before the remote attempt, so they are gone even when the
		/// remote release fails; a failed release keeps the cached remote connections.
		/// </summary>
		public void TryReleaseObtainedConnections() {
			using (licenseLock.GetWriteLock()) {
				localObtainedConnections.Clear();
				try {
					var obtainedConnections = obtainedConnectionsFromMainService.GetConnections().ToArray();
					if (obtainedConnections.Length == 0) return;
					ReleaseRemoteConnections(obtainedConnections.Select(info => info.ConnectionId).ToArray());
				} catch (BrarovoException exception) {
					Log.LogWarning("Can not release connections. {0}", exception.Message);
				} catch (Exception exception) {
					if (exception.InnerException is WebException)
						Log.LogWarning("Can not release connections. {0}", exception.InnerException.Message);
					else if (exception.InnerException is ObjectDisposedException)
						Log.LogWarning("Can not release connections. " + exception.InnerException.Message);
					else
						Log.LogError(exception, "Can not release connections.");
				}
			}
		}

		/// <exception cref="ArgumentNullException"><paramref name="connections"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException">Empty <paramref name="connections"/>.</exception>
		public void DeleteObtainedConnections(ConnectionInfo[] connections) {
			if (connections == null) throw new ArgumentNullException(nameof(connections));
			if (connections.Length == 0) throw new ArgumentException("Connection ids is empty.", nameof(connections));
			using (licenseLock.GetWriteLock()) {
				foreach (var connection in connections.Where(connection => connection.IsLocal))
					localObtainedConnections.Remove(connection.ConnectionId);
				var connectionsOnRemoteServer = connections.Where(connection => !connection.IsLocal);
				var existingConnections = connectionsOnRemoteServer.Select(pair => obtainedConnectionsFromMainService.TryGet(pair.ModuleId, pair.ConnectionId)).Where(existingConnection => existingConnection != null).ToList();
				if (existingConnections.Count == 0)
					return; // Все соединения - локальные.
				Log.LogDebug("Remove from local cache..");
				obtainedConnectionsFromMainService.RemoveRange(existingConnections);
				SaveObtainedConnection();
			}
		}

		/// <exception cref="ArgumentNullException"><paramref name="connections"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException">Empty <paramref name="connections"/>.</exception>
		public void AddObtainedConnections(ConnectionInfo[] connections) {
			if (connections == null) throw new ArgumentNullException(nameof(connections));
			if (connections.Length == 0) throw new ArgumentException("Connection ids is empty.", nameof(connections));
			using (licenseLock.GetWriteLock()) {
				foreach (var connection in connections.Where(connection => connection.IsLocal))
					localObtainedConnections[connection.ConnectionId] = connection.ModuleId;
				var connectionsOnRemoteServer = connections.Where(connection => !connection.IsLocal);
				var existingConnections = connectionsOnRemoteServer.Where(connection => obtainedConnectionsFromMainService.TryGet(connection.ModuleId, connection.ConnectionId) == null).Select(connection => new ObtainedConnection(connection.ModuleId, connection.ConnectionId)).ToList();
				if (existingConnections.Count == 0)
					return;
				obtainedConnectionsFromMainService.AddRange(existingConnections);
				SaveObtainedConnection();
			}
		}

		/// <summary>
		/// Any exception, including a null mainService, is logged and reported as an invalid
		/// connection.
		/// </summary>
		public bool IsValidConnectionIdForModule(int moduleId, Guid connectionId) {
			bool isValidConnectionId = false;
			try {
				Log.LogDebug($"Trying to check connection on main service. ConnectionId={connectionId} ModuleId={moduleId}");
				isValidConnectionId = mainService.IsValidConnectionIdForModule(moduleId, connectionId);
			} catch (Exception exception) {
				Log.LogError(exception, "Check failed.");
			}
			Log.LogDebug("Connection is " + (isValidConnectionId ? "VALID" : "INVALID"));
			return isValidConnectionId;
		}

		public ConnectionInfo[] GetObtainedConnections() {
			using (licenseLock.GetReadLock()) {
				// Remote connections come first and local ones after, marked by the IsLocal flag.
				// The lock's recursion policy lets callers that hold the upgradeable or write lock
				// call this.
				var result = obtainedConnectionsFromMainService.GetConnections().Select(obtainedConnection => new ConnectionInfo(obtainedConnection.ModuleId, obtainedConnection.ConnectionId, false)).Concat(localObtainedConnections.Select(x => new ConnectionInfo(x.Value, x.Key, true)));
				return result.ToArray();
			}
		}

		/// <summary>
		/// Every change this class makes to the obtained connections is followed by this call, so
		/// the revision rises with each persisted change.
		/// </summary>
		private void SaveObtainedConnection() {
			obtainedConnectionsFromMainService.IncrementRevision();
			informationAccessor.Save(obtainedConnectionsFromMainService);
			Log.LogDebug($"Saved obtained connections: {obtainedConnectionsFromMainService}");
		}

		/// <summary>
		/// Unlike SaveObtainedConnection, no revision is bumped for requested connections.
		/// </summary>
		private void SaveRequestedConnections() {
			informationAccessor.Save(requestedConnections);
		}

		private static string DumpConnections(IReadOnlyList<ObtainedConnection> connections) {
			return connections.Join("; ", c => $"({c.ModuleId}, {c.ConnectionId})");
		}

		/// <summary>
		/// Reports only real changes: null to a list, a list to null, or lists with different
		/// contents. It runs inside the caller's write lock, and the callback receives this client
		/// so it can query IsRegionalFeatureEnabled.
		/// </summary>
		private void DumpRegionalFeatures(IReadOnlyList<bool> oldRegionalFeatures, IReadOnlyList<bool> newRegionalFeatures) {
			if (dumpRegionalFeatures == null)
				return;
			if (oldRegionalFeatures == null && newRegionalFeatures == null)
				return;
			if (oldRegionalFeatures != null && newRegionalFeatures != null && oldRegionalFeatures.SequenceEqual(newRegionalFeatures))
				return;
			dumpRegionalFeatures(this);
		}

		private static string DumpConnections(IReadOnlyList<ConnectionInfo> connections) {
			return connections.Join("; ", c => $"({c.ModuleId}, {c.ConnectionId}{(c.IsLocal ? " local" : string.Empty)})");
		}

		/// <summary>
		/// Formats ids as a comma-separated list for the log messages in GetSingularConnections.
		/// </summary>
		internal static string JoinIds(IEnumerable<int> ids) => ids.Select(id => id.ToString()).Join(", ");
	}
}
