/*
 * Holds the outcome of a delivery restrictions check: either permission with the allowed delivery
 * terminals and the address location, or a rejection with its cause. The constructor is private,
 * so instances come only from Allow and Reject. An allowed response therefore has no reject cause
 * and no address id, and a rejected one has an empty AllowedItems list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Data;
using Brarovo.Framework.Attributes.JetBrains;

namespace Brarovo.Common.DeliveryRestrictions.Restrictions
{
    /// <summary>
    ///     Разрешенные для заказа ограничения (терминалы доставки) или причина отказа.
    /// </summary>
    public class DeliveryRestrictionsResponse
    {
        private DeliveryRestrictionsResponse(bool isAllowed, string rejectCause, IList<AllowedItemWithDuration> allowedItems,
            string addressId, OrderLocation location)
        {
            IsAllowed = isAllowed;
            RejectCause = rejectCause;
            AllowedItems = allowedItems;
            AddressId = addressId;
            Location = location;
        }

        public bool IsAllowed { get; }

        [CanBeNull]
        public string RejectCause { get; }

        /// <summary>
        ///     Разрешенные терминалы доставки в порядке приоритета.
        /// </summary>
        [NotNull]
        public IList<AllowedItemWithDuration> AllowedItems { get; }

        /// <summary>
        ///     Внешний Id адреса доставки.
        /// </summary>
        [CanBeNull]
        public string AddressId { get; }

        /// <summary>
        /// Coordinates of the delivery address; Reject leaves them null unless the caller passes
        /// them.
        /// </summary>
        [CanBeNull]
        public OrderLocation Location { get; }

        [NotNull]
        public static DeliveryRestrictionsResponse Allow([NotNull] IEnumerable<AllowedItemWithDuration> allowedItems, [CanBeNull] OrderLocation location)
        {
            if (allowedItems == null) throw new ArgumentNullException(nameof(allowedItems));

            // The items are copied into a new list, so later changes to the caller's sequence
            // don't reach the response.
            return new DeliveryRestrictionsResponse(true, null, allowedItems.ToList(), null, location);
        }

        [NotNull]
        public static DeliveryRestrictionsResponse Reject([NotNull] string rejectCause, [CanBeNull] string addressId = null, [CanBeNull] OrderLocation location = null)
        {
            // A rejection gets an empty array, which keeps AllowedItems non-null; the array has a
            // fixed size, so adding to it through IList throws NotSupportedException.
            return new DeliveryRestrictionsResponse(false, rejectCause, new AllowedItemWithDuration[0], addressId, location);
        }
    }

    /// <summary>
    ///     Разрешенный терминал доставки с длительностью доставки.
    /// </summary>
    public class AllowedItemWithDuration
    {
        public AllowedItemWithDuration(Guid? deliveryTerminalId, Guid? departmentId, long deliveryDurationInMinutes, int priority)
        {
            DeliveryTerminalId = deliveryTerminalId;
            DepartmentId = departmentId;
            DeliveryDurationInMinutes = deliveryDurationInMinutes;
            Priority = priority;
        }

        public Guid? DeliveryTerminalId { get; }

        public Guid? DepartmentId { get; }

        public long DeliveryDurationInMinutes { get; }

        public int Priority { get; }
    }
}
