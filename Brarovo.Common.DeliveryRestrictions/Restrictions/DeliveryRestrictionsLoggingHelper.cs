/*
 * Formats delivery restriction requests, check results and their nested data as single-line 'Name:
 * value' text for logs. Every label comes from nameof, so renaming a property keeps the log keys
 * in step. The request and the result each have a short and a full form; the full form starts with
 * the short one and adds the bulkier fields. Nested objects are rendered by the ToLogString
 * overloads below, and collections are joined with AsText. Null nested objects are reached through
 * ?. and print as empty text, because interpolating null yields an empty string.
 */
using System.Linq;
using Brarovo.Common.Services.DeliveryServices.Restrictions;
using Brarovo.Data;
using Brarovo.Framework.Attributes.JetBrains;
using Brarovo.Framework.Common;

namespace Brarovo.Common.DeliveryRestrictions.Restrictions
{
	public static class DeliveryRestrictionsLoggingHelper
	{
		#region Analysis disable once UnusedMember.Global

		/// <summary>
		/// Covers the identifiers and the scalar order parameters. String interpolation formats
		/// values such as DeliveryDate and DeliverySum with the current culture, so the output can
		/// differ between machines.
		/// </summary>
		[NotNull]
		public static string ToShortLogString([NotNull] this DeliveryCheckRestrictionsRequest request)
		{
			return
				$"{nameof(DeliveryCheckRestrictionsRequest.DeliveryId)} : {request.DeliveryId}, " +
				$"{nameof(DeliveryCheckRestrictionsRequest.OrderId)} : {request.OrderId}, " +
				$"{nameof(DeliveryCheckRestrictionsRequest.DeliveryTerminalId)}: {request.DeliveryTerminalId}, " +
				$"{nameof(DeliveryCheckRestrictionsRequest.DisableCheckRestrictions)}: {request.DisableCheckRestrictions}, " +
				$"{nameof(DeliveryCheckRestrictionsRequest.OverrideTerminalDeliveryDurationInMinutes)}: {request.OverrideTerminalDeliveryDurationInMinutes}, " +
				$"{nameof(DeliveryCheckRestrictionsRequest.IsCourierDelivery)}: {request.IsCourierDelivery}, " +
				$"{nameof(DeliveryCheckRestrictionsRequest.DeliveryDate)}: {request.DeliveryDate}, " +
				$"{nameof(DeliveryCheckRestrictionsRequest.DeliverySum)}: {request.DeliverySum}, " +
				$"{nameof(DeliveryCheckRestrictionsRequest.OrderTypeId)}: {request.OrderTypeId}, " +
				$"{nameof(DeliveryCheckRestrictionsRequest.DiscountSum)}: {request.DiscountSum}, " +
				$"{nameof(DeliveryCheckRestrictionsRequest.SelfServiceDeliveryDuration)}: {request.SelfServiceDeliveryDuration}, " +
				$"{nameof(DeliveryCheckRestrictionsRequest.OrderLocation)}: {request.OrderLocation?.ToLogString()}";
		}

		/// <summary>
		/// Adds the address, the order items and the full restriction settings to the short form,
		/// so this string grows large when many zones or items are present. OrderItems is
		/// dereferenced without ?., so it must not be null here, whereas DeliveryAddress and
		/// DeliveryRestrictions may be.
		/// </summary>
		[NotNull]
		public static string ToFullLogString([NotNull] this DeliveryCheckRestrictionsRequest request)
		{
			return
				$"{request.ToShortLogString()}, {nameof(DeliveryCheckRestrictionsRequest.IsCallCenter)}: {request.IsCallCenter}, " +
				$"{nameof(DeliveryCheckRestrictionsRequest.DepartmentId)}: {request.DepartmentId}, " +
				$"{nameof(DeliveryCheckRestrictionsRequest.IsReplicationConfigured)}: {request.IsReplicationConfigured}, " +
				$"{nameof(DeliveryCheckRestrictionsRequest.DeliveryAddress)}: {request.DeliveryAddress?.ToLogString()}, " +
				$"{nameof(DeliveryCheckRestrictionsRequest.OrderItems)}: {request.OrderItems.Select(item => item.ToLogString()).AsText()}, " +
				$"{nameof(DeliveryCheckRestrictionsRequest.DeliveryRestrictions)}: {request.DeliveryRestrictions?.ToLogString()}";
		}

		/// <summary>
		/// Extends the short result string with the terminal data and the complete allowed item;
		/// the short part already shows that item's zone, so the zone appears twice.
		/// </summary>
		[NotNull]
		public static string ToFullLogString([NotNull] this CheckConditionResult result)
		{
			return result.ToShortLogString() +
			       $", {nameof(CheckConditionResult.DeliveryTerminalId)}: {result.DeliveryTerminalId}, " +
			       $"{nameof(CheckConditionResult.DefaultTerminalDeliveryDurationInMinutes)}: {result.DefaultTerminalDeliveryDurationInMinutes}, " +
			       $"{nameof(CheckConditionResult.AllowedItem)}: {result.AllowedItem?.ToLogString()}";
		}
		
		/// <summary>
		/// AllowedItem is shown only by its Zone, with line feeds turned into spaces so that a
		/// multi-line zone text does not split the log entry; a result without an item prints an
		/// empty value.
		/// </summary>
		[NotNull]
		public static string ToShortLogString([NotNull] this CheckConditionResult result)
		{
			return
				$"{nameof(CheckConditionResult.Allow)}: {result.Allow}, " +
				$"{nameof(CheckConditionResult.Error)}: {result.Error}, " +
				$"{nameof(CheckConditionResult.Attention)}: {result.Attention}, " +
				$"{nameof(CheckConditionResult.AllowedItem)}: {result.AllowedItem?.Zone?.Replace('\n', ' ')}, " +
				$"{nameof(CheckConditionResult.DeliveryDurationInMinutes)}: {result.DeliveryDurationInMinutes}, " +
				$"{nameof(CheckConditionResult.Location)}: {result.Location?.ToLogString()}, " +
				$"{nameof(CheckConditionResult.DeliveryRestrictionsRequestHash)}: {result.DeliveryRestrictionsRequestHash}, " +
				$"{nameof(CheckConditionResult.AddressExternalId)}: {result.AddressExternalId}";
		}
		
		/// <summary>
		/// Dumps every restriction setting, including the zone list through the IDeliveryZone
		/// overload. ZonesMode is printed through its _Value member, and the collection fields use
		/// ?. so that a missing list prints as empty.
		/// </summary>
		public static string ToLogString([NotNull] this IDeliveryRestrictions restrictions)
		{
			return
				$"{nameof(IDeliveryRestrictions.DefaultDeliveryDurationInMinutes)}: {restrictions.DefaultDeliveryDurationInMinutes}, " +
				$"{nameof(IDeliveryRestrictions.UseSameDeliveryDuration)}: {restrictions.UseSameDeliveryDuration}, " +
				$"{nameof(IDeliveryRestrictions.RejectOnGeocodingError)}: {restrictions.RejectOnGeocodingError}, " +
				$"{nameof(IDeliveryRestrictions.UseSameMinSum)}: {restrictions.UseSameMinSum}, " +
				$"{nameof(IDeliveryRestrictions.DefaultMinSum)}: {restrictions.DefaultMinSum}, " +
				$"{nameof(IDeliveryRestrictions.DefaultFrom)}: {restrictions.DefaultFrom}, " +
				$"{nameof(IDeliveryRestrictions.UseSameWorkTimeInterval)}: {restrictions.UseSameWorkTimeInterval}, " +
				$"{nameof(IDeliveryRestrictions.DefaultTo)}: {restrictions.DefaultTo}, " +
				$"{nameof(IDeliveryRestrictions.UseSameRestrictionsOnAllWeek)}: {restrictions.UseSameRestrictionsOnAllWeek}, " +
				$"{nameof(IDeliveryRestrictions.AddDeliveryServiceCost)}: {restrictions.AddDeliveryServiceCost}, " +
				$"{nameof(IDeliveryRestrictions.UseSameDeliveryServiceProduct)}: {restrictions.UseSameDeliveryServiceProduct}, " +
				$"{nameof(IDeliveryRestrictions.DefaultDeliveryServiceProductId)}: {restrictions.DefaultDeliveryServiceProductId}, " +
				$"{nameof(IDeliveryRestrictions.UseExternalAssignationService)}: {restrictions.UseExternalAssignationService}, " +
				$"{nameof(IDeliveryRestrictions.DeliveryCostProductIds)}: {restrictions.DeliveryCostProductIds?.AsText()}, " +
				$"{nameof(IDeliveryRestrictions.OrderTypesToAddDeliveryServiceCost)}: {restrictions.OrderTypesToAddDeliveryServiceCost?.AsText()}, " +
				$"{nameof(IDeliveryRestrictions.TrustLastCheck)}: {restrictions.TrustLastCheck}, " +
				$"{nameof(IDeliveryRestrictions.RequireExactAddressForGeocoding)}: {restrictions.RequireExactAddressForGeocoding}, " +
				$"{nameof(IDeliveryRestrictions.ZonesMode)}: {restrictions.ZonesMode._Value}, " +
				$"{nameof(IDeliveryRestrictions.DeliveryGeocodeServiceType)}: {restrictions.DeliveryGeocodeServiceType}, " +
				$"{nameof(IDeliveryRestrictions.DeliveryZones)}: {restrictions.DeliveryZones?.Select(zone => zone.ToLogString()).AsText()}";
		}
		
		/// <summary>
		/// Prints the item's own fields; From and To appear through their own ToString, not as the
		/// hh:mm text used in the validator's rejection message.
		/// </summary>
		[NotNull]
		public static string ToLogString([NotNull] this IDeliveryRestrictionItem item)
		{
			return 
				$"{nameof(IDeliveryRestrictionItem.MinSum)}: {item.MinSum}, " +
				$"{nameof(IDeliveryRestrictionItem.DeliveryTerminalId)}: {item.DeliveryTerminalId}, " +
				$"{nameof(IDeliveryRestrictionItem.DepartmentId)}: {item.DepartmentId}, " +
				$"{nameof(IDeliveryRestrictionItem.Zone)}: {item.Zone}, " +
				$"{nameof(IDeliveryRestrictionItem.WeekMap)}: {item.WeekMap}, " +
				$"{nameof(IDeliveryRestrictionItem.From)}: {item.From}, " +
				$"{nameof(IDeliveryRestrictionItem.To)}: {item.To}, " +
				$"{nameof(IDeliveryRestrictionItem.Priority)}: {item.Priority}, " +
				$"{nameof(IDeliveryRestrictionItem.DeliveryDurationInMinutes)}: {item.DeliveryDurationInMinutes}, " +
				$"{nameof(IDeliveryRestrictionItem.DeliveryServiceProductId)}: {item.DeliveryServiceProductId}";
		}
		
		/// <summary>
		/// Used for the request's DeliveryAddress in the full request string; each part that is
		/// null prints as empty text.
		/// </summary>
		[NotNull]
		public static string ToLogString([NotNull] this AssignationAddress address)
		{
			return $"{nameof(AssignationAddress.Raw)}: {address.Raw}, " +
			       $"{nameof(AssignationAddress.City)}: {address.City}, " +
			       $"{nameof(AssignationAddress.Street)}: {address.Street}, " +
			       $"{nameof(AssignationAddress.StreetId)}: {address.StreetId}, " +
			       $"{nameof(AssignationAddress.House)}: {address.House}, " +
			       $"{nameof(AssignationAddress.Building)}: {address.Building}, " +
			       $"{nameof(AssignationAddress.Index)}: {address.Index}";
		}
		
		/// <summary>
		/// Each modifier is formatted with the modifier overload, and the list is joined by AsText;
		/// Modifiers is used without ?., so the item must have a non-null collection.
		/// </summary>
		[NotNull]
		public static string ToLogString([NotNull] this AssignationOrderItem orderItem)
		{
			return $"{nameof(AssignationOrderItem.Id)}: {orderItem.Id}, " +
			       $"{nameof(AssignationOrderItem.Product)}: {orderItem.Product}, " +
			       $"{nameof(AssignationOrderItem.Amount)}: {orderItem.Amount}, " +
			       $"{nameof(AssignationOrderItem.Modifiers)}: " +
			       orderItem.Modifiers.Select(modifier => modifier.ToLogString()).AsText();
		}
		
		/// <summary>
		/// Serves both the request's OrderLocation and the result's Location.
		/// </summary>
		[NotNull]
		public static string ToLogString([NotNull] this OrderLocation location)
		{
			return $"{nameof(OrderLocation.Latitude)}: {location.Latitude}, " +
			       $"{nameof(OrderLocation.Longitude)}: {location.Longitude}";
		}
		
		/// <summary>
		/// Prints only the zone's name and deletion flag; no other zone data is written.
		/// </summary>
		[NotNull]
		public static string ToLogString([NotNull] this IDeliveryZone zone)
		{
			return $"{nameof(IDeliveryZone.Name)}: {zone.Name}, " +
			       $"{nameof(IDeliveryZone.IsDeleted)}: {zone.IsDeleted}";
		}
		
		/// <summary>
		/// Formats a houses range; a null SpecificNumbers list prints as empty text.
		/// </summary>
		[NotNull]
		public static string ToLogString([NotNull] this IHousesRange houseRange)
		{
			return $"{nameof(IHousesRange.Type)}: {houseRange.Type}, " +
			       $"{nameof(IHousesRange.SpecificNumbers)}: {houseRange.SpecificNumbers?.AsText()}, " +
			       $"{nameof(IHousesRange.StartingNumber)}: {houseRange.StartingNumber}, " +
			       $"{nameof(IHousesRange.MaxNumber)}: {houseRange.MaxNumber}, " +
			       $"{nameof(IHousesRange.IsUnlimitedRange)}: {houseRange.IsUnlimitedRange}, " +
			       $"{nameof(IHousesRange.SpecificNumbers)}: {houseRange.SpecificNumbers?.AsText()}";
		}
		
		/// <summary>
		/// The innermost overload, used by the order item formatter for each modifier.
		/// </summary>
		[NotNull]
		public static string ToLogString([NotNull] this AssignationOrderItemModifier modifier)
		{
			return $"{nameof(AssignationOrderItemModifier.Id)}: {modifier.Id}, " +
			       $"{nameof(AssignationOrderItemModifier.Product)}: {modifier.Product}, " +
			       $"{nameof(AssignationOrderItemModifier.Amount)}: {modifier.Amount}";
		}

		#endregion
	}
}
