/*
 * Supplies plain mutable implementations of the delivery-restriction interfaces, so the tests can
 * build settings, restriction items, zones, zone addresses and house ranges in object initializers
 * and change them between checks. The defaults let a test set only what it examines: collections
 * start as empty arrays rather than null, zones come from geocoding in MAP mode, items apply on
 * every weekday, and the default delivery duration is 30 minutes.
 */
using System;
using System.Collections.Generic;
using Brarovo.Common.Services.DeliveryServices.Restrictions;
using Brarovo.Data;

namespace Brarovo.Tests
{
    // Настройки ограничений доставки передает вызывающая программа: здесь это простые классы.
    internal sealed class DeliverySettings : IDeliveryRestrictions
    {
        /// <summary>
        /// The tests read this 30 back whenever no item's own duration applies, for example with
        /// UseSameDeliveryDuration set or when a check is rejected.
        /// </summary>
        public long DefaultDeliveryDurationInMinutes { get; set; } = 30;
        public bool UseSameDeliveryDuration { get; set; }
        public bool RejectOnGeocodingError { get; set; }
        public bool UseSameMinSum { get; set; }
        public decimal? DefaultMinSum { get; set; }
        public bool UseSameWorkTimeInterval { get; set; }
        public DayTime DefaultFrom { get; set; }
        public DayTime DefaultTo { get; set; }
        public bool UseSameRestrictionsOnAllWeek { get; set; }
        public bool AddDeliveryServiceCost { get; set; }
        public bool UseSameDeliveryServiceProduct { get; set; }
        public Guid? DefaultDeliveryServiceProductId { get; set; }
        public bool UseExternalAssignationService { get; set; }
        public IEnumerable<Guid> DeliveryCostProductIds { get; set; } = new Guid[0];
        public IEnumerable<Guid> OrderTypesToAddDeliveryServiceCost { get; set; } = new Guid[0];
        public bool TrustLastCheck { get; set; }
        public bool RequireExactAddressForGeocoding { get; set; }
        /// <summary>
        /// In MAP mode the zones of an address come from the geocoder; tests switch to
        /// MANUALLY_DEFINED to match against DeliveryZones instead.
        /// </summary>
        public DeliveryRestrictionsMode ZonesMode { get; set; } = DeliveryRestrictionsMode.MAP;
        public string DeliveryGeocodeServiceType { get; set; }
        public IEnumerable<IDeliveryZone> DeliveryZones { get; set; } = new IDeliveryZone[0];
        public IEnumerable<IDeliveryRestrictionItem> Restrictions { get; set; } = new IDeliveryRestrictionItem[0];
    }

    internal sealed class DeliveryItem : IDeliveryRestrictionItem
    {
        /// <summary>
        /// Zero sets no real minimum; null also means no minimum, as
        /// MinimumSumIsPerItemOrCommonAndOnlyForCourierDelivery checks.
        /// </summary>
        public decimal? MinSum { get; set; } = 0;
        public Guid? DeliveryTerminalId { get; set; }
        public Guid? DepartmentId { get; set; }
        public string Zone { get; set; }
        /// <summary>
        /// A bit mask of weekdays: the tests show that 1 allows Monday and 64 allows Sunday, so 127
        /// (1+2+4+8+16+32+64) allows all seven days.
        /// </summary>
        public int WeekMap { get; set; } = 127;
        public DayTime From { get; set; }
        public DayTime To { get; set; }
        public int Priority { get; set; }
        public long DeliveryDurationInMinutes { get; set; }
        public Guid? DeliveryServiceProductId { get; set; }
    }

    internal sealed class DeliveryZone : IDeliveryZone
    {
        public string Name { get; set; }
        public bool IsDeleted { get; set; }
        public IEnumerable<IDeliveryZoneAddress> Addresses { get; set; }
    }

    internal sealed class DeliveryZoneAddress : IDeliveryZoneAddress
    {
        public Guid? StreetId { get; set; }
        public string Index { get; set; }
        public IHousesRange Houses { get; set; }
    }

    internal sealed class DeliveryHouses : IHousesRange
    {
        public HousesRangeType Type { get; set; }
        public IEnumerable<string> SpecificNumbers { get; set; } = new string[0];
        public bool IsUnlimitedRange { get; set; }
        public int StartingNumber { get; set; }
        public int MaxNumber { get; set; }
    }
}
