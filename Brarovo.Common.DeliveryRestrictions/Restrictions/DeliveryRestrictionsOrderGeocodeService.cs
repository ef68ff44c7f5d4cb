/*
 * Geocodes a delivery address on the server and finds its delivery zones, turning failures into
 * the exceptions that IDeliveryOrderGeocodeService declares. The availability check runs first, so
 * an unreachable server gives ServiceConnectionException without any service call. A service error
 * during the call is wrapped in ServiceException.
 */
using System;
using Brarovo.Common.DeliveryRestrictions.Models.Exceptions;
using Brarovo.Data;
using Brarovo.Framework.Attributes.JetBrains;

namespace Brarovo.Common.DeliveryRestrictions.Restrictions
{
    /// <summary>
    /// Сервис геокодирования адреса доставки на сервере.
    /// </summary>
    public class DeliveryRestrictionsOrderGeocodeService : IDeliveryOrderGeocodeService
    {
        [NotNull]
        private readonly Func<bool> isServerAvailable;

        private readonly TimeSpan geocodingTimeout;

        public DeliveryRestrictionsOrderGeocodeService(TimeSpan geocodingTimeout, [NotNull] Func<bool> isServerAvailable)
        {
            this.geocodingTimeout = geocodingTimeout;
            this.isServerAvailable = isServerAvailable ?? throw new ArgumentNullException(nameof(isServerAvailable));
        }

        /// <summary>
        /// Находит зоны доставки и координаты адреса.
        /// </summary>
        public DeliveryGeocodeResponse FindDeliveryZones(string rawAddress, DeliveryZonePoint point, Guid deliveryId, Guid orderId)
        {
            // The delegate is asked again on every call, so availability can change from one call
            // to the next.
            if (!isServerAvailable())
                throw new ServiceConnectionException("Couldn't geocode the delivery address: server is not available.");

            try
            {
                // geocodingTimeout from the constructor is passed to CallSync on every request.
                return ServiceClientFactory.DeliveryGeocodeService.FindDeliveryZones(rawAddress, point, deliveryId, orderId).CallSync(geocodingTimeout);
            }
            catch (BrarovoServiceException e)
            {
                // Only BrarovoServiceException is wrapped; any other exception reaches the caller
                // unchanged.
                throw new ServiceException("Couldn't geocode the delivery address.", e);
            }
        }
    }
}
