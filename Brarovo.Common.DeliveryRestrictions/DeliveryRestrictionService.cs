/*
 * Decides whether a delivery order can be accepted and which delivery terminals can serve it. It
 * combines restriction settings carried in the request with local address-to-zone matching, a
 * geocoding service and an optional external assignation service. GetAllowedRestrictions returns
 * all terminals that pass, sorted by priority. CheckIfDeliveryAllowed verifies a single order and
 * stamps the result with the request hash. Both paths first hand off to the external service when
 * the restrictions ask for it, then run restriction-wide minimum-sum and date checks, then find
 * items by zone and test each item through the shared validator, using durations from
 * CalculateDeliveryDuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Common.DeliveryRestrictions.Models.Exceptions;
using Brarovo.Common.DeliveryRestrictions.Restrictions;
using Brarovo.Common.Services.DeliveryServices.Restrictions;
using Brarovo.Data;
using Brarovo.Framework.Attributes.JetBrains;
using Brarovo.Framework.Common;
using log4net;
using Brarovo.Common.DeliveryRestrictions.Properties;

namespace Brarovo.Common.DeliveryRestrictions
{
	/// <summary>
	/// Holds no per-request state; the only mutable field caches whether external assignation is
	/// enabled.
	/// </summary>
	internal class DeliveryRestrictionService
	{
		[NotNull] private readonly IDeliveryExternalAssignationService deliveryExternalAssignationService;
		[NotNull] private readonly IDeliveryOrderGeocodeService deliveryOrderGeocodeService;
		[NotNull] private readonly DeliveryRestrictionsValidator validator;
		[NotNull] private readonly ILog log = LogFactory.Instance.GetLogger(typeof(DeliveryRestrictionService));

		/// <summary>
		/// Stays null until IsEnabled succeeds, so a failed lookup is retried on the next call
		/// rather than being cached.
		/// </summary>
		private bool? isExternalAssignationEnabled;

		internal DeliveryRestrictionService([NotNull] IDeliveryExternalAssignationService deliveryExternalAssignationService, [NotNull] IDeliveryOrderGeocodeService deliveryOrderGeocodeService)
		{
			this.deliveryExternalAssignationService = deliveryExternalAssignationService ?? throw new ArgumentNullException(nameof(deliveryExternalAssignationService));
			this.deliveryOrderGeocodeService = deliveryOrderGeocodeService ?? throw new ArgumentNullException(nameof(deliveryOrderGeocodeService));

			// The validator is created here rather than passed in, and it performs all per-item
			// date, minimum-sum and zone-to-item checks.
			validator = new DeliveryRestrictionsValidator();
		}

		[NotNull]
		internal string GetAddressForGeocoding([NotNull] string cityName, [NotNull] string streetName, [NotNull] string house,
			[CanBeNull] string building, [NotNull] string index, [CanBeNull] string geocodeFormat)
		{
			// A custom format receives city, street, house, building and index as placeholders 0
			// to 4. A malformed format, or one that uses a placeholder above 4, throws
			// FormatException; the error is logged and the built-in formats are used instead.
			if (!String.IsNullOrEmpty(geocodeFormat))
			{
				try
				{
					return String.Format(geocodeFormat, cityName, streetName, house, building, index);
				}
				catch (FormatException exception)
				{
					log.Error(geocodeFormat, exception);
				}
			}

			// A null, empty or whitespace building selects the three-argument format, so the
			// address contains no empty building part.
			return
				String.IsNullOrWhiteSpace(building)
					? String.Format(Resources.DeliveryRegionsMapAddressWithoutBuildingGeocodingFormat, cityName, streetName, house)
					: String.Format(Resources.DeliveryRegionsMapAddressWithBuildingGeocodingFormat, cityName, streetName, house, building);
		}

		[NotNull]
		internal CheckConditionResult CheckIfDeliveryAllowed([NotNull] DeliveryCheckRestrictionsRequest request)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));

			var result = CheckIfDeliveryAllowedInternal(request);
			// The hash is computed from the request after the check, so a caller can tell later
			// which request this result belongs to.
			result.DeliveryRestrictionsRequestHash = request.CalculateHash();

			return result;
		}

		internal bool IsExternalAssignationEnabled()
		{
			if (isExternalAssignationEnabled.HasValue)
				return isExternalAssignationEnabled.Value;

			try
			{
				// The assignment expression stores the service answer in the cache and returns it
				// in one step.
				return (bool) (isExternalAssignationEnabled = deliveryExternalAssignationService.IsEnabled()) ;
			}
			catch (ServiceConnectionException exception)
			{
				log.Debug("Couldn't get whether delivery assignation service is available: " + exception);
			}
			// Only connection failures are caught and reported as disabled; other exceptions from
			// the service propagate to the caller.
			return false;
		}

		internal IEnumerable<IDeliveryRestrictionItem> Restrict(Guid departmentId, Guid? deliveryTerminalId,
			[NotNull] IEnumerable<IDeliveryRestrictionItem> items)
		{
			if (items == null)
				throw new ArgumentNullException("items");

			// Deferred: each item's own Restrict decides, given the department and optional
			// terminal, and it runs again every time the sequence is enumerated.
			return items.Where(i => i.Restrict(departmentId, deliveryTerminalId));
		}

		[NotNull]
		internal DeliveryRestrictionsResponse GetAllowedRestrictions([NotNull] DeliveryRestrictionsRequest request)
		{
			if (request == null)
				throw new ArgumentNullException("request");

			var deliveryRestrictions = request.DeliveryRestrictions;

			// With replication configured, missing restrictions are a recoverable state reported
			// to the user. Without replication they throw below.
			if (deliveryRestrictions == null && request.IsReplicationConfigured)
			{
				return DeliveryRestrictionsResponse.Reject(Resources.MakeReplicationForGettingDeliveryRestrictions);
			}

			if (deliveryRestrictions == null)
				throw new NullReferenceException(@"Delivery restrictions is required.");

			// The external service replaces all of the local zone, sum and date checks.
			if (deliveryRestrictions.UseExternalAssignationService)
			{
				return GetAllowedRestrictionsExternally(request);
			}

			// All returns true on an empty list, so zone mode with no restriction items also
			// throws here, as the message says.
			if (deliveryRestrictions.ZonesMode != DeliveryRestrictionsMode.DO_NOT_USE &&
				deliveryRestrictions.Restrictions.All(r => String.IsNullOrEmpty(r.Zone)))
			{
				throw new BrarovoException("Cannot find deliveryTerminal by address - restrictions list is empty or all items have empty zone");
			}

			// Passing no item applies the restriction-wide thresholds before any terminal lookup,
			// so an order that fails them never reaches geocoding.
			var commonRestrictionsCheckResult = CheckCommonRestrictions(request);
			if (!commonRestrictionsCheckResult.Allow)
			{
				return DeliveryRestrictionsResponse.Reject(commonRestrictionsCheckResult.Error, location: commonRestrictionsCheckResult.Location);
			}

			var found = GetAllowedRestrictionsInternal(request);
			// When geocoding fails and RejectOnGeocodingError is off, the result has no items and
			// falls through to the generic reject at the end with the terminal-not-found cause.
			if (found.GeocodeServiceError && deliveryRestrictions.RejectOnGeocodingError)
			{
				return DeliveryRestrictionsResponse.Reject(
					String.Format(Resources.GeocodingError, request.DeliveryAddress), location: found.Location);
			}

			if (found.AddressNotFoundError)
			{
				return DeliveryRestrictionsResponse.Reject(
					String.Format(Resources.AddressIsIncorrect, request.DeliveryAddress), location: found.Location);
			}

			if (found.Found.Any())
			{
				// Sorting is ascending, so the lowest Priority value comes first. Each item gets
				// its own duration, which may differ per terminal.
				return DeliveryRestrictionsResponse.Allow(found.Found.OrderBy(x => x.Priority)
					.Select(x => new AllowedItemWithDuration(x.DeliveryTerminalId, x.DepartmentId, CalculateDeliveryDuration(request, x), x.Priority))
					.ToArray(), found.Location);
			}

			// A lost connection gets its own message so it is not mistaken for an address outside
			// every zone.
			var rejectCause = found.ConnectionError ? Resources.CommunicationWithServerLostAttention : Resources.CannotFindDeliveryTerminalByDeliveryZone;
			return DeliveryRestrictionsResponse.Reject(rejectCause, location: found.Location);
		}

		/// <summary>
		/// Decides whether a house falls inside a zone's house range. For specific numbers it
		/// compares exact strings, so "12A" does not match "12a". Otherwise only the leading digits
		/// count: "12A" parses as 12, and "A12" or a digit run too long for Int32 fails to parse
		/// and returns false.
		/// </summary>
		internal bool HousesRangeIncludes(HousesRangeType type, [NotNull] IEnumerable<String> specificNumbers, bool isUnlimitedRange, int startingNumber, int maxNumber, [NotNull] string houseNumber)
		{
			if (specificNumbers == null) throw new ArgumentNullException("specificNumbers");
			if (houseNumber == null) throw new ArgumentNullException("houseNumber");

			if (type == HousesRangeType.SPECIFIC_NUMBERS)
				return specificNumbers.Any(sn => sn.Equals(houseNumber));

			if (type == HousesRangeType.ALL && isUnlimitedRange)
				return true;

			int actualNumber;

			if (!Int32.TryParse(new String(houseNumber.TakeWhile(Char.IsDigit).ToArray()), out actualNumber))
				return false;

			// Bounds are inclusive: with start 10 and max 20, both 10 and 20 pass, and 21 fails.
			if (!isUnlimitedRange && (actualNumber < startingNumber || actualNumber > maxNumber))
				return false;

			if (type == HousesRangeType.EVEN)
				return actualNumber % 2 == 0;

			// Any type other than EVEN or ODD, such as ALL with a limited range, is already
			// settled by the range check above and passes here.
			return type != HousesRangeType.ODD || actualNumber % 2 == 1;
		}

		/// <summary>
		/// Priority order: an explicit override wins. A courier order without restrictions gets 0.
		/// A pickup order gets the self-service duration. A courier order uses the item's own
		/// minutes unless UseSameDeliveryDuration is set or no item is given, and otherwise uses
		/// the default. Example: courier, per-item durations, item 45 gives 45; with no item it
		/// gives the default.
		/// </summary>
		private long CalculateDeliveryDuration(
			[NotNull] DeliveryRestrictionsRequest request,
			[CanBeNull] IDeliveryRestrictionItem allowedItem)
		{
			if (request.OverrideTerminalDeliveryDurationInMinutes.HasValue)
			{
				return request.OverrideTerminalDeliveryDurationInMinutes.Value;
			}

			// This check must come before the courier branch below, which dereferences
			// DeliveryRestrictions.
			if (request.DeliveryRestrictions == null && request.IsCourierDelivery)
				return 0;

			if (!request.IsCourierDelivery)
			{
				return request.SelfServiceDeliveryDuration;
			}

			if (allowedItem != null && !request.DeliveryRestrictions.UseSameDeliveryDuration)
				return allowedItem.DeliveryDurationInMinutes;

			return request.DeliveryRestrictions.DefaultDeliveryDurationInMinutes;
		}

		[NotNull]
		private CheckConditionResult CheckDeliveryByZones(
			[NotNull] DeliveryCheckRestrictionsRequest request,
			[CanBeNull] FindRestrictionItemsByAddressResult foundRestrictions)
		{
			if (request == null)
				throw new ArgumentNullException("request");

			var restrictions = new List<IDeliveryRestrictionItem>();
			OrderLocation orderLocation = null;
			// Courier orders need the zone lookup result. Pickup orders draw their candidates from
			// the full restriction list.
			if (request.IsCourierDelivery)
			{
				if (foundRestrictions == null)
					throw new ArgumentNullException("foundRestrictions");

				orderLocation = foundRestrictions.Location;

				// Computed without an item, so it reflects the override or default duration used
				// for the early results below.
				long duration = CalculateDeliveryDuration(request, null);

				// An address that cannot be geocoded blocks the order only when
				// RejectOnGeocodingError is set; otherwise the order is allowed with the default
				// duration.
				if (foundRestrictions.GeocodeServiceError )
				{
					var deliveryRestrictions = request.DeliveryRestrictions;

					return deliveryRestrictions != null && deliveryRestrictions.RejectOnGeocodingError
						? CheckConditionResult.Reject(String.Format(Resources.GeocodingError, request.DeliveryAddress), duration)
						: CheckConditionResult.CreateAllow(duration);
				}

				// Geocoding succeeded but no zone covers the address. The rejection still carries
				// the location and, where it applies, the delivery-cost note.
				if (!foundRestrictions.Found.Any())
				{
					var message = String.Format(Resources.AddressIsNotCoveredByZone, request.DeliveryAddress);
					message = AppendDeliveryCostMessage(request, message);
					return CheckConditionResult.Reject(message, duration) 
						.With(d => d.Location = foundRestrictions.Location);
				}

				// Zone matches are narrowed further to the requested department and terminal.
				restrictions.AddRange(Restrict(request.DepartmentId, request.DeliveryTerminalId, 
					foundRestrictions.Found));
			}
			else if (request.DeliveryRestrictions != null)
			{
				restrictions.AddRange(Restrict(request.DepartmentId, request.DeliveryTerminalId,
					request.DeliveryRestrictions.Restrictions));
			}

			// The location is attached last so that any outcome of the suitability check carries
			// it; it stays null for pickup orders.
			return CheckSuitableRestrictions(request, restrictions)
				.With(d => d.Location = orderLocation);
		}

		[NotNull]
		private CheckConditionResult CheckSuitableRestrictions([NotNull] DeliveryCheckRestrictionsRequest request, [NotNull] ICollection<IDeliveryRestrictionItem> allowed)
		{
			if (request == null) throw new ArgumentNullException("request");
			if (allowed == null) throw new ArgumentNullException("allowed");

			// With a single candidate, its specific date or minimum-sum rejection is returned
			// instead of the generic message, so the caller sees the real reason.
			bool checkUnique = allowed.Count == 1;

			// The first item by ascending priority that passes both the date and minimum-sum
			// checks wins. Failing items are skipped when there are several candidates.
			foreach (var restrictionItem in allowed.OrderBy(ri => ri.Priority))
			{
				long deliveryDuration = CalculateDeliveryDuration(request, restrictionItem);

				if (request.DeliveryRestrictions != null)
				{
					var deliveryDateResult =
						validator.FitToDate(request.DeliveryRestrictions, restrictionItem, request.DeliveryDate,
							deliveryDuration);
					if (!deliveryDateResult.Allow)
					{
						if (checkUnique)
							return deliveryDateResult;

						continue;
					}
				}

				if (request.DeliveryRestrictions == null)
				{
					return CheckConditionResult.CreateAllow(restrictionItem, deliveryDuration);
				}

				var minSumResult = validator.CheckMinSum(request.DeliveryRestrictions, restrictionItem,
							request.DeliverySum, request.IsCourierDelivery, deliveryDuration);
				if (minSumResult.Allow)
				{
					return CheckConditionResult.CreateAllow(restrictionItem, deliveryDuration);
				}

				if (checkUnique)
					return minSumResult;
			}

			// Reached when the list is empty or no candidate passed. The duration is computed
			// without an item.
			var message = AppendDeliveryCostMessage(request, Resources.CannotFindSuitableDeliveryTerminal);
			return CheckConditionResult.Reject(message, CalculateDeliveryDuration(request, null));
		}

		[NotNull]
		private CheckConditionResult CheckCommonRestrictions([NotNull] DeliveryRestrictionsRequest request)
		{
			if (request == null)
				throw new ArgumentNullException("request");

			IDeliveryRestrictions deliveryRestrictions = request.DeliveryRestrictions ?? throw new ArgumentNullException(nameof(DeliveryRestrictionsRequest.DeliveryRestrictions));
			long deliveryDuration = CalculateDeliveryDuration(request, null);

			// The sum is checked before the date, and the first failure is returned as it is.
			var minSumCheckResult = validator.CheckMinSum(deliveryRestrictions, null, request.DeliverySum, request.IsCourierDelivery, deliveryDuration);
			if (!minSumCheckResult.Allow)
			{
				return minSumCheckResult;
			}

			return validator.FitToDate(deliveryRestrictions, null, request.DeliveryDate, deliveryDuration);
		}

		[NotNull]
		private FindRestrictionItemsByAddressResult GetAllowedRestrictionsInternal(
			[NotNull] DeliveryRestrictionsRequest request)
		{
			if (request == null) throw new ArgumentNullException("request");

			var deliveryRestrictions = request.DeliveryRestrictions ?? throw new ArgumentNullException(nameof(DeliveryRestrictionsRequest.DeliveryRestrictions));

			// The zone lookup is used only for courier orders that have at least one restriction
			// item with a zone.
			if (request.IsCourierDelivery)
			{
				if (deliveryRestrictions.Restrictions.Any(r => !String.IsNullOrEmpty(r.Zone)))
				{
					var found = GetRestrictions(request, deliveryRestrictions);
					// Error flags and location are copied, but the found items are not. Each item
					// is added back only if it passes both the date and minimum-sum checks.
					var result = new FindRestrictionItemsByAddressResult(found.GeocodeServiceError, found.ConnectionError,
						found.AddressNotFoundError) { Location = found.Location };
					foreach (var restrictionItem in found.Found)
					{
						long deliveryDuration = CalculateDeliveryDuration(request, restrictionItem);
						var deliveryDateResult = validator.FitToDate(deliveryRestrictions, restrictionItem, request.DeliveryDate, deliveryDuration);
						var minSumCheckResult = validator.CheckMinSum(deliveryRestrictions, restrictionItem, request.DeliverySum, request.IsCourierDelivery, deliveryDuration);
						if (deliveryDateResult.Allow && minSumCheckResult.Allow)
						{
							result.Found.Add(restrictionItem);
						}
					}
					return result;
				}
			}

			//Ограничений по зонам нет или заказ самовывоз - используем все ограничения из списка.
			var allRestrictionsResult = new FindRestrictionItemsByAddressResult();
			foreach (var restrictionItem in deliveryRestrictions.Restrictions)
			{
				long deliveryDuration = CalculateDeliveryDuration(request, restrictionItem);
				var deliveryDateResult = validator.FitToDate(deliveryRestrictions, restrictionItem, request.DeliveryDate, deliveryDuration);
				var minSumCheckResult = validator.CheckMinSum(deliveryRestrictions, restrictionItem, request.DeliverySum,
					request.IsCourierDelivery, deliveryDuration);
				// Both checks run for every item; an item is kept only when both allow it.
				if (deliveryDateResult.Allow && minSumCheckResult.Allow)
				{
					allRestrictionsResult.Found.Add(restrictionItem);
				}
			}
			return allRestrictionsResult;
		}

		[NotNull]
		private FindRestrictionItemsByAddressResult GetRestrictions([NotNull] DeliveryRestrictionsRequest request,
			[NotNull] IDeliveryRestrictions deliveryRestrictions)
		{
			// A null result means no local answer is possible, so the geocoding service is asked.
			// An empty list from manual matching is not null and does not fall back.
			var found = GetRestrictionsByAddress(deliveryRestrictions, request.DeliveryAddress);
			if (found != null)
				return new FindRestrictionItemsByAddressResult(found, null);

			return GetRestrictionsForMap(request, deliveryRestrictions);
		}

		[CanBeNull]
		private IEnumerable<IDeliveryRestrictionItem> GetRestrictionsByAddress([NotNull] IDeliveryRestrictions deliveryRestrictions, [CanBeNull] AssignationAddress address)
		{
			// When zones are not used, every restriction item qualifies whatever its zone.
			if (deliveryRestrictions.ZonesMode == DeliveryRestrictionsMode.DO_NOT_USE)
				return deliveryRestrictions.Restrictions.ToList();

			if (deliveryRestrictions.ZonesMode == DeliveryRestrictionsMode.MANUALLY_DEFINED && address != null)
			{
				// A zone matches when any of its addresses has the same street, the same index
				// (compared only when both sides are non-blank), and a house range that includes
				// the order's house.
				var zones = deliveryRestrictions.DeliveryZones.Where(dz => dz.Addresses.Any(a =>
				{
					var houses = a.Houses;
					if (a.StreetId != address.StreetId)
						return false;

					if ((!String.IsNullOrWhiteSpace(a.Index) && !String.IsNullOrWhiteSpace(address.Index)) && a.Index != address.Index)
						return false;

					// A missing house becomes an empty string. It matches only an unlimited ALL
					// range or an empty specific number, because digit parsing of an empty string
					// fails.
					return HousesRangeIncludes(houses.Type, houses.SpecificNumbers, houses.IsUnlimitedRange, houses.StartingNumber, houses.MaxNumber, address.House ?? String.Empty);
				})).Select(dz => dz.Name).ToArray();

				// Items are matched to zones by name, so an item is kept if its zone name belongs
				// to any matching zone.
				return deliveryRestrictions.Restrictions.Where(r => zones.Contains(r.Zone)).ToArray();
			}

			return null;
		}

		[NotNull]
		private FindRestrictionItemsByAddressResult GetRestrictionsForMap([NotNull] DeliveryRestrictionsRequest request,
			[NotNull] IDeliveryRestrictions deliveryRestrictions)
		{
			DeliveryGeocodeResponse response;
			try
			{
				// The service receives the raw address text, plus the order coordinates as a
				// decimal point when the request already has them.
				response = deliveryOrderGeocodeService.FindDeliveryZones(
					request.DeliveryAddress?.Raw,
					request.OrderLocation != null
						? new DeliveryZonePoint(Convert.ToDecimal(request.OrderLocation.Latitude), Convert.ToDecimal(request.OrderLocation.Longitude))
						: null,
					request.DeliveryId,
					request.OrderId);
			}
			catch (ServiceConnectionException)
			{
				// A connection failure is reported separately from a geocoding failure so that
				// callers can allow the order with a warning.
				return new FindRestrictionItemsByAddressResult(geocodeServiceError: false, connectionError: true);
			}
			catch (ServiceException exception)
			{
				// All other service exceptions are logged and treated as a geocoding error.
				log.Error(exception.ToString());
				return new FindRestrictionItemsByAddressResult(geocodeServiceError: true);
			}

			// Errors reported by the service come back with no items and no location.
			if (response.Error || response.AddressNotFoundError)
				return new FindRestrictionItemsByAddressResult(response.Error, connectionError: false, response.AddressNotFoundError);

			// The validator maps the returned zone names to restriction items. A location is built
			// only when the service returned a latitude.
			return new FindRestrictionItemsByAddressResult(validator.FindItemsByZones(deliveryRestrictions, response.Zones),
				response.Latitude.HasValue ? new OrderLocation(Convert.ToDouble(response.Latitude.GetValueOrDefault()), Convert.ToDouble(response.Longitude.GetValueOrDefault())) : null);
		}

		[NotNull]
		private string AppendDeliveryCostMessage([NotNull] DeliveryCheckRestrictionsRequest request, [NotNull] string errorMessage)
		{
			if (request == null) throw new ArgumentNullException("request");
			if (errorMessage == null) throw new ArgumentNullException(nameof(errorMessage));

			var deliveryRestrictions = request.DeliveryRestrictions;
			// The note is added only for courier orders where the delivery cost would be added
			// through a per-terminal product, since a failed terminal choice means that cost
			// cannot be applied.
			if (deliveryRestrictions != null &&
				deliveryRestrictions.AddDeliveryServiceCost &&
				!deliveryRestrictions.UseSameDeliveryServiceProduct &&
				request.IsCourierDelivery)
			{
				errorMessage += "." + Environment.NewLine + Resources.DeliveryCostCannotBeApplied;
			}

			return errorMessage;
		}

		[NotNull]
		private DeliveryRestrictionsResponse GetAllowedRestrictionsExternally([NotNull] DeliveryRestrictionsRequest request)
		{
			if (request == null)
				throw new ArgumentNullException("request");

			// False marks the call as assignment (choosing a terminal) rather than verifying one
			// already chosen.
			var assignationRequest = ConvertRequest(request, false);

			AssignationResponse response;
			try
			{
				response = deliveryExternalAssignationService.AssignDeliveryToTerminal(assignationRequest);
			}
			catch (ServiceConnectionException)
			{
				return DeliveryRestrictionsResponse.Reject(Resources.CommunicationWithServerLostAttention);
			}
			catch (ServiceException)
			{
				return DeliveryRestrictionsResponse.Reject(Resources.DeliveryExternalAssignationServiceError);
			}

			// A response without a terminal is turned into a rejection. The default cause fills in
			// only when the service gave none.
			if (response.DeliveryTerminalId == null)
			{
				response.IsAllowed = false;
				if (String.IsNullOrEmpty(response.RejectCause))
					response.RejectCause = Resources.CannotFindDeliveryTerminalByDeliveryZone;
			}

			var orderLocation = new OrderLocation(Convert.ToDouble(response.Latitude), Convert.ToDouble(response.Longitude));
			if (response.IsAllowed)
			{
				// The single assigned terminal is returned with no department and priority 0,
				// using the service's duration.
				return DeliveryRestrictionsResponse.Allow(
					new List<AllowedItemWithDuration>
						{
							new AllowedItemWithDuration(response.DeliveryTerminalId, null,
								response.DeliveryDurationInMinutes, 0)
						},
					orderLocation);
			}
			else
			{
				// The generic text and the service's own cause are shown on separate lines, and
				// the service's AddressId is passed along.
				return DeliveryRestrictionsResponse.Reject(
					Resources.CannotFindDeliveryTerminalByDeliveryZone + Environment.NewLine + response.RejectCause,
					response.AddressId,
					orderLocation);
			}
		}

		[NotNull]
		private CheckConditionResult CheckRestrictionsExternally([NotNull] DeliveryCheckRestrictionsRequest request)
		{
			if (request == null)
				throw new ArgumentNullException("request");

			// True asks the service to verify the terminal already chosen in the request.
			var assignationRequest = ConvertRequest(request, true);

			// With no terminal chosen there is nothing to verify, so the order is allowed without
			// calling the service.
			if (assignationRequest.SelectedDeliveryTerminalId == null)
				return CheckConditionResult.CreateAllow(CalculateDeliveryDuration(request, null));
			
			AssignationResponse response;
			try
			{
				response = deliveryExternalAssignationService.AssignDeliveryToTerminal(assignationRequest);
			}
			catch (ServiceConnectionException)
			{
				// Unlike GetAllowedRestrictionsExternally, service failures here allow the order
				// and only attach a warning message.
				return CheckConditionResult.CreateAllow(CalculateDeliveryDuration(request, null), Resources.CommunicationWithServerLostAttention);
			}
			catch (ServiceException)
			{
				return CheckConditionResult.CreateAllow(CalculateDeliveryDuration(request, null), Resources.DeliveryExternalAssignationServiceError);
			}

			var orderLocation = new OrderLocation(Convert.ToDouble(response.Latitude),
				Convert.ToDouble(response.Longitude));
			return response.IsAllowed ? CheckConditionResult.CreateAllow(response.DeliveryTerminalId, response.DeliveryDurationInMinutes, response.AddressId, orderLocation)
				: CheckConditionResult.Reject(response.RejectCause, response.DeliveryDurationInMinutes, response.AddressId, orderLocation);
		}

		[NotNull]
		private AssignationRequest ConvertRequest([NotNull] DeliveryRestrictionsRequest request, bool forVerifying)
		{
			if (request == null)
				throw new ArgumentNullException("request");

			Guid? terminalId = null;

			// Only check requests carry a chosen terminal; plain restriction requests send null.
			if (request is DeliveryCheckRestrictionsRequest checkRequest)
				terminalId = checkRequest.DeliveryTerminalId;

			// The escaped slashes and colon are emitted literally, so the date reads as
			// year/month/day, 24-hour time and UTC offset regardless of the current culture's
			// separators.
			return new AssignationRequest(request.IsCourierDelivery,
				request.DeliveryDate.ToString(@"yyyy\/MM\/dd HH\:mm zzz"), request.DeliverySum,
				request.DiscountSum, forVerifying, request.DeliveryAddress, request.OrderItems, terminalId);
		}

		[NotNull]
		private CheckConditionResult CheckIfDeliveryAllowedInternal([NotNull] DeliveryCheckRestrictionsRequest request)
		{
			if (request == null)
				throw new ArgumentNullException(nameof(request));

			var deliveryRestrictions = request.DeliveryRestrictions;

			// && binds tighter than ||, so DisableCheckRestrictions alone is enough to allow the
			// order.
			if (deliveryRestrictions == null && request.IsReplicationConfigured || request.DisableCheckRestrictions)
			{
				return CheckConditionResult.CreateAllow(CalculateDeliveryDuration(request, null));
			}

			if (deliveryRestrictions == null)
				throw new NullReferenceException(@"Delivery restrictions is required.");

			if (deliveryRestrictions.UseExternalAssignationService)
			{
				return CheckRestrictionsExternally(request);
			}

			var commonRestrictionCheckResult = CheckCommonRestrictions(request);
			if (!commonRestrictionCheckResult.Allow)
			{
				return commonRestrictionCheckResult;
			}

			// The address is resolved only for courier orders; pickup orders leave found null.
			var found = request.IsCourierDelivery ? GetRestrictions(request, deliveryRestrictions) : null;
			var connectionError = found != null && found.ConnectionError;
			// With no restriction items, or with the geocoding service unreachable, the order is
			// allowed with the default duration. A connection loss adds a warning, and any known
			// location is kept.
			if (!deliveryRestrictions.Restrictions.Any() || connectionError)
			{
				var commonResult = CheckConditionResult.CreateAllow(CalculateDeliveryDuration(request, null), connectionError ? Resources.CommunicationWithServerLostAttention : null);
				if (found != null)
				{
					commonResult.Location = found.Location;
				}
				return commonResult;
			}

			// An address the geocoder could not resolve is rejected before any item checks.
			if (found != null && found.AddressNotFoundError)
			{
				return CheckConditionResult.Reject(String.Format(Resources.AddressIsIncorrect, request.DeliveryAddress),
					CalculateDeliveryDuration(request, null));
			}

			// When no item has a zone, all items filtered by department and terminal are checked
			// by priority. Otherwise the zone path uses the lookup result obtained above.
			return deliveryRestrictions.Restrictions.All(r => String.IsNullOrEmpty(r.Zone))
				? CheckSuitableRestrictions(request, Restrict(request.DepartmentId, request.DeliveryTerminalId, deliveryRestrictions.Restrictions).ToList())
				: CheckDeliveryByZones(request, found);
		}

		/// <summary>
		/// Carries the outcome of a terminal lookup. One constructor takes matched items and a
		/// location, one takes error flags with no items, and the parameterless one starts empty so
		/// callers can fill Found.
		/// </summary>
		private sealed class FindRestrictionItemsByAddressResult
		{
			[NotNull]
			internal IList<IDeliveryRestrictionItem> Found => found;

			internal bool GeocodeServiceError { get; }

			internal bool AddressNotFoundError { get; }

			[CanBeNull]
			internal OrderLocation Location { get; set; }

			internal bool ConnectionError { get; }

			/// <summary>
			/// Found exposes this list directly so callers can add items after construction.
			/// </summary>
			[NotNull]
			private readonly List<IDeliveryRestrictionItem> found = new List<IDeliveryRestrictionItem>();

			internal FindRestrictionItemsByAddressResult([NotNull] IEnumerable<IDeliveryRestrictionItem> items, [CanBeNull] OrderLocation orderLocation)
			{
				found.AddRange(items);
				Location = orderLocation;
			}

			internal FindRestrictionItemsByAddressResult(bool geocodeServiceError, bool connectionError = false, bool addressNotFoundError = false)
			{
				GeocodeServiceError = geocodeServiceError;
				ConnectionError = connectionError;
				AddressNotFoundError = addressNotFoundError;
			}

			internal FindRestrictionItemsByAddressResult()
			{
			}
		}
	}
}
