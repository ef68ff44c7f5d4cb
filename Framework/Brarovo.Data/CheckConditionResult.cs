/*
 * Delivery-check result that can only be built through its static factories, since the constructor
 * is private. The factories cover a plain pass, a pass by a restriction item, a pass with
 * terminal, address id and location, and a rejection with a reason. Allow, Error, Attention and
 * the duration are fixed at creation. Location and the request hash stay publicly settable, and
 * With lets a caller adjust them in a fluent chain after a factory call.
 */
using System;
using Brarovo.Common.Services.DeliveryServices.Restrictions;

namespace Brarovo.Data
{
    /// <summary>
    /// Результат проверки условий доставки: разрешена ли она, и если нет, то почему.
    /// </summary>
    public class CheckConditionResult
    {
        private CheckConditionResult(bool allow, string error, string attention, long deliveryDurationInMinutes)
        {
            Allow = allow;
            Error = error;
            Attention = attention;
            DeliveryDurationInMinutes = deliveryDurationInMinutes;
        }

        public bool Allow { get; }

        /// <summary>
        /// Причина отказа.
        /// </summary>
        public string Error { get; }

        /// <summary>
        /// Предупреждение при разрешенной доставке (например, потеряна связь с сервером).
        /// </summary>
        public string Attention { get; }

        public long DeliveryDurationInMinutes { get; }

        /// <summary>
        /// Ограничение, по которому доставка разрешена.
        /// </summary>
        public IDeliveryRestrictionItem AllowedItem { get; private set; }

        public Guid? DeliveryTerminalId { get; private set; }

        /// <summary>
        /// Длительность доставки, заданная для терминала разрешившего ограничения.
        /// </summary>
        public long? DefaultTerminalDeliveryDurationInMinutes => AllowedItem?.DeliveryDurationInMinutes;

        public string AddressExternalId { get; private set; }

        public OrderLocation Location { get; set; }

        public string DeliveryRestrictionsRequestHash { get; set; }

        /// <summary>
        /// Allows delivery with no terminal or restriction item. The duration defaults to 0, and
        /// attention can carry a warning that accompanies the allowed delivery.
        /// </summary>
        public static CheckConditionResult CreateAllow(long deliveryDurationInMinutes = 0, string attention = null)
        {
            return new CheckConditionResult(true, null, attention, deliveryDurationInMinutes);
        }

        public static CheckConditionResult CreateAllow(IDeliveryRestrictionItem allowedItem, long deliveryDurationInMinutes)
        {
            // The item is required because both DeliveryTerminalId and
            // DefaultTerminalDeliveryDurationInMinutes are read from it.
            if (allowedItem == null) throw new ArgumentNullException(nameof(allowedItem));

            // Private setters can be filled in this object initializer because the factory is
            // inside the class.
            return new CheckConditionResult(true, null, null, deliveryDurationInMinutes)
            {
                AllowedItem = allowedItem,
                DeliveryTerminalId = allowedItem.DeliveryTerminalId
            };
        }

        public static CheckConditionResult CreateAllow(Guid? deliveryTerminalId, long deliveryDurationInMinutes, string addressExternalId, OrderLocation location)
        {
            return new CheckConditionResult(true, null, null, deliveryDurationInMinutes)
            {
                DeliveryTerminalId = deliveryTerminalId,
                AddressExternalId = addressExternalId,
                Location = location
            };
        }

        /// <summary>
        /// A rejection still carries a duration and can carry the address id and location, so that
        /// data is returned together with the refusal.
        /// </summary>
        public static CheckConditionResult Reject(string error, long deliveryDurationInMinutes, string addressExternalId = null, OrderLocation location = null)
        {
            return new CheckConditionResult(false, error, null, deliveryDurationInMinutes)
            {
                AddressExternalId = addressExternalId,
                Location = location
            };
        }

        /// <summary>
        /// Дополняет результат и возвращает его же.
        /// </summary>
        public CheckConditionResult With(Action<CheckConditionResult> action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            // Runs the action on this same instance and returns it, so a call like With(r =>
            // r.Location = loc) can follow a factory call. From outside the class, only the public
            // setters (Location and DeliveryRestrictionsRequestHash) can be changed this way.
            action(this);
            return this;
        }
    }
}
