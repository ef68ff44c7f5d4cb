using System;
using Brarovo.Data;
using Brarovo.Framework.Attributes.JetBrains;

namespace Brarovo.Common.DeliveryRestrictions.Restrictions
{
    /// <summary>
    /// Сервис геокодирования адреса доставки.
    /// </summary>
    public interface IDeliveryOrderGeocodeService
    {
        /// <summary>
        /// Находит зоны доставки и координаты адреса.
        /// </summary>
        /// <exception cref="Models.Exceptions.ServiceConnectionException">Нет связи с сервером.</exception>
        /// <exception cref="Models.Exceptions.ServiceException">Сервер ответил ошибкой.</exception>
        [NotNull]
        DeliveryGeocodeResponse FindDeliveryZones([CanBeNull] string rawAddress, [CanBeNull] DeliveryZonePoint point, Guid deliveryId, Guid orderId);
    }
}
