/*
 * Runs the delivery-restriction service against two hand-made terminal restrictions and a primed
 * geocoder, then prints the check result for three orders and the allowed restriction items for
 * the first. Run first builds the Settings and Item objects and registers each address with the
 * geocoder under its zones. Only then does it initialize the service and issue checks. Order wraps
 * each case in a request that shares the same settings and department. The terminals dictionary
 * doubles as the label lookup for the terminal ids that results return.
 */
using System;
using System.Collections.Generic;
using Brarovo.Common.DeliveryRestrictions.Restrictions;
using Brarovo.Common.Services.DeliveryServices.Restrictions;
using Brarovo.Data;

namespace Brarovo.Example
{
    internal static class DeliveryExample
    {
        public static void Run(string[] args)
        {
            var department = new Guid("0b9a3f7e-5c1d-4e2a-9f60-1a2b3c4d5e6f");
            // Keyed by terminal id. Each label repeats its item's time window and minimum sum, so
            // printed results can be read against them.
            var terminals = new Dictionary<Guid?, string>
            {
                [new Guid("11111111-2222-3333-4444-555555555555")] = "North terminal (10:00-22:00, min. 500)",
                [new Guid("66666666-7777-8888-9999-aaaaaaaaaaaa")] = "Night terminal (17:00-04:00, min. 1000)",
            };
            // ids[0] and ids[1] tie each Item below to a dictionary key, so a DeliveryTerminalId
            // coming back from the service resolves to its label when printing.
            var ids = new List<Guid?>(terminals.Keys);
            // Map mode with two items for one department. North runs 10:00-22:00 with a minimum
            // sum of 500. Center runs 17:00-04:00, a window that passes midnight, with a minimum
            // of 1000. Times are written as hours times 60 to line up with the labels, and
            // Priority 1 and 2 give the items an order.
            var settings = new Settings
            {
                ZonesMode = DeliveryRestrictionsMode.MAP,
                Restrictions = new[]
                {
                    new Item { DepartmentId = department, DeliveryTerminalId = ids[0], Zone = "North", From = new DayTime(10 * 60), To = new DayTime(22 * 60), MinSum = 500, DeliveryDurationInMinutes = 60, Priority = 1 },
                    new Item { DepartmentId = department, DeliveryTerminalId = ids[1], Zone = "Center", From = new DayTime(17 * 60), To = new DayTime(4 * 60), MinSum = 1000, DeliveryDurationInMinutes = 45, Priority = 2 },
                },
            };

            // Заглушка сервера геокодирует адреса в зоны доставки.
            var tverskaya = CommonDeliveryRestrictionService.GetAddressForGeocoding("Moscow", "Tverskaya", "1", null, "125009", null);
            // Both addresses are built with the service's own helper, so the raw text in each
            // order is the same string registered with the geocoder.
            var lenina = CommonDeliveryRestrictionService.GetAddressForGeocoding("Moscow", "Lenina", "5", "2", "119049", null);
            // With these coordinates Tverskaya falls in both the North and Center zones, while
            // Lenina below falls only in Center.
            ServiceClientFactory.DeliveryGeocodeService.SetAddress(tverskaya, 55.757m, 37.613m, "North", "Center");
            ServiceClientFactory.DeliveryGeocodeService.SetAddress(lenina, 55.700m, 37.580m, "Center");
            // Called after the addresses are registered and before any check. Availability is
            // passed as a lambda over ServiceClientFactory.IsServerAvailable, not as a value taken
            // now.
            CommonDeliveryRestrictionService.InitializeCustom(() => ServiceClientFactory.IsServerAvailable);

            // A fixed day keeps the output repeatable; AddHours(20) and AddHours(12) give order
            // times of 20:00 and 12:00.
            var monday = new DateTime(2026, 3, 2);
            // Each order changes one input against the items. Tverskaya with 1500 at 20:00 lies
            // inside both windows and above both minimums. Lenina with 600 at 20:00 is inside
            // Center's window but below its 1000 minimum. Lenina with 1500 at 12:00 meets the
            // minimum but lies outside 17:00-04:00.
            var orders = new[]
            {
                Order(settings, department, tverskaya, 1500, monday.AddHours(20)),
                Order(settings, department, lenina, 600, monday.AddHours(20)),
                Order(settings, department, lenina, 1500, monday.AddHours(12)),
            };
            foreach (var order in orders)
            {
                // Each order is checked on its own; the result carries Allow, the chosen terminal
                // id, the duration and an Error text.
                var result = CommonDeliveryRestrictionService.CheckIfDeliveryAllowed(order);
                // The conditional operator evaluates only the chosen branch, so the terminal
                // lookup runs only for allowed results.
                Console.WriteLine("Order to {0}, sum {1}, at {2:HH:mm}: {3}", order.DeliveryAddress, order.DeliverySum, order.DeliveryDate,
                    result.Allow ? "allowed, " + terminals[result.DeliveryTerminalId] + ", " + result.DeliveryDurationInMinutes + " min" : "rejected: " + result.Error);
            }

            // Lists every restriction item that admits the first order, together with the geocoded
            // location; Location may be null, hence the ?. before ToLogString.
            var allowed = CommonDeliveryRestrictionService.GetAllowedRestrictions(orders[0]);
            Console.WriteLine("Allowed terminals for the order to {0} (location {1}):", orders[0].DeliveryAddress, allowed.Location?.ToLogString());
            foreach (var item in allowed.AllowedItems)
                Console.WriteLine("  priority {0}: {1}, {2} min", item.Priority, terminals[item.DeliveryTerminalId], item.DeliveryDurationInMinutes);
        }

        /// <summary>
        /// Builds a courier request whose address is only the raw string, so the service must
        /// geocode it; every order gets the same settings and department.
        /// </summary>
        private static DeliveryCheckRestrictionsRequest Order(IDeliveryRestrictions settings, Guid department, string address, decimal sum, DateTime date)
        {
            return new DeliveryCheckRestrictionsRequest
            {
                DeliveryRestrictions = settings,
                DepartmentId = department,
                IsCourierDelivery = true,
                DeliveryAddress = new AssignationAddress { Raw = address },
                DeliverySum = sum,
                DeliveryDate = date,
            };
        }

        /// <summary>
        /// Implements the restriction settings with defaults: a 60-minute duration and the same
        /// restrictions on all weekdays. Zones and product-id collections default to empty arrays
        /// rather than null. Run sets ZonesMode and Restrictions.
        /// </summary>
        private sealed class Settings : IDeliveryRestrictions
        {
            public long DefaultDeliveryDurationInMinutes { get; set; } = 60;
            public bool UseSameDeliveryDuration { get; set; }
            public bool RejectOnGeocodingError { get; set; }
            public bool UseSameMinSum { get; set; }
            public decimal? DefaultMinSum { get; set; }
            public bool UseSameWorkTimeInterval { get; set; }
            public DayTime DefaultFrom { get; set; }
            public DayTime DefaultTo { get; set; }
            public bool UseSameRestrictionsOnAllWeek { get; set; } = true;
            public bool AddDeliveryServiceCost { get; set; }
            public bool UseSameDeliveryServiceProduct { get; set; }
            public Guid? DefaultDeliveryServiceProductId { get; set; }
            public bool UseExternalAssignationService { get; set; }
            public IEnumerable<Guid> DeliveryCostProductIds { get; set; } = new Guid[0];
            public IEnumerable<Guid> OrderTypesToAddDeliveryServiceCost { get; set; } = new Guid[0];
            public bool TrustLastCheck { get; set; }
            public bool RequireExactAddressForGeocoding { get; set; }
            public DeliveryRestrictionsMode ZonesMode { get; set; }
            public string DeliveryGeocodeServiceType { get; set; }
            public IEnumerable<IDeliveryZone> DeliveryZones { get; set; } = new IDeliveryZone[0];
            public IEnumerable<IDeliveryRestrictionItem> Restrictions { get; set; }
        }

        /// <summary>
        /// One restriction row; WeekMap starts at 127 for every item built here.
        /// </summary>
        private sealed class Item : IDeliveryRestrictionItem
        {
            public decimal? MinSum { get; set; }
            public Guid? DeliveryTerminalId { get; set; }
            public Guid? DepartmentId { get; set; }
            public string Zone { get; set; }
            public int WeekMap { get; set; } = 127;
            public DayTime From { get; set; }
            public DayTime To { get; set; }
            public int Priority { get; set; }
            public long DeliveryDurationInMinutes { get; set; }
            public Guid? DeliveryServiceProductId { get; set; }
        }
    }
}
