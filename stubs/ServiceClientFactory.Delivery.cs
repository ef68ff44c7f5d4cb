// Stand-in for the back-office server's delivery services: the external assignation of deliveries to
// delivery terminals and the geocoding of delivery addresses into delivery zones. The server can't be had
// on this machine: both services answer from the data that the caller puts in, per address.
using System;
using System.Collections.Generic;

namespace Brarovo.Data
{
    public static partial class ServiceClientFactory
    {
        public static DeliveryExternalAssignationService DeliveryExternalAssignationService { get; } = new DeliveryExternalAssignationService();

        public static DeliveryGeocodeService DeliveryGeocodeService { get; } = new DeliveryGeocodeService();
    }

    /// <summary>
    /// Сервис сервера, назначающий доставки на терминалы доставки.
    /// </summary>
    public sealed class DeliveryExternalAssignationService
    {
        private readonly Dictionary<string, AssignationResponse> assignations = new Dictionary<string, AssignationResponse>();

        /// <summary>
        /// Включен ли сервис на сервере.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Доставки по адресу (адрес одной строкой) назначаются на терминал с данной длительностью доставки.
        /// </summary>
        public void SetAssignation(string rawAddress, Guid deliveryTerminalId, long deliveryDurationInMinutes)
        {
            assignations[rawAddress] = new AssignationResponse(true, null) { DeliveryTerminalId = deliveryTerminalId, DeliveryDurationInMinutes = deliveryDurationInMinutes };
        }

        public ServiceCall<bool> IsEnabled()
        {
            return new ServiceCall<bool>(() => Enabled);
        }

        public ServiceCall<AssignationResponse> AssignDeliveryToTerminal(AssignationRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            return new ServiceCall<AssignationResponse>(() =>
            {
                if (request.Address?.Raw == null || !assignations.TryGetValue(request.Address.Raw, out var assigned))
                    return new AssignationResponse(false, "No delivery terminal serves the address.");

                var response = new AssignationResponse(true, null) { DeliveryTerminalId = assigned.DeliveryTerminalId, DeliveryDurationInMinutes = assigned.DeliveryDurationInMinutes };
                if (request.ForVerifying && request.SelectedDeliveryTerminalId != null && request.SelectedDeliveryTerminalId != assigned.DeliveryTerminalId)
                {
                    response.IsAllowed = false;
                    response.RejectCause = "The address is served by another delivery terminal.";
                }
                return response;
            });
        }
    }

    /// <summary>
    /// Сервис сервера, геокодирующий адрес доставки: зоны доставки и координаты адреса.
    /// </summary>
    public sealed class DeliveryGeocodeService
    {
        private readonly Dictionary<string, DeliveryGeocodeResponse> addresses = new Dictionary<string, DeliveryGeocodeResponse>();

        /// <summary>
        /// Адрес (одной строкой) находится в данных координатах и входит в данные зоны доставки.
        /// </summary>
        public void SetAddress(string rawAddress, decimal latitude, decimal longitude, params string[] zones)
        {
            addresses[rawAddress] = new DeliveryGeocodeResponse { Latitude = latitude, Longitude = longitude, Zones = zones };
        }

        public ServiceCall<DeliveryGeocodeResponse> FindDeliveryZones(string rawAddress, DeliveryZonePoint point, Guid deliveryId, Guid orderId)
        {
            return new ServiceCall<DeliveryGeocodeResponse>(() =>
                rawAddress != null && addresses.TryGetValue(rawAddress, out var found)
                    ? found
                    : new DeliveryGeocodeResponse { AddressNotFoundError = true });
        }
    }
}
