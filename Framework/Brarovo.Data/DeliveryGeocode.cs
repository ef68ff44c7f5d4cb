using System.Collections.Generic;

namespace Brarovo.Data
{
    /// <summary>
    /// Точка на карте зон доставки.
    /// </summary>
    public class DeliveryZonePoint
    {
        public DeliveryZonePoint(decimal latitude, decimal longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public decimal Latitude { get; }

        public decimal Longitude { get; }
    }

    /// <summary>
    /// Ответ сервиса геокодирования: зоны доставки и координаты адреса.
    /// </summary>
    public class DeliveryGeocodeResponse
    {
        /// <summary>
        /// Геокодирование завершилось ошибкой.
        /// </summary>
        public bool Error { get; set; }

        /// <summary>
        /// Адрес не найден.
        /// </summary>
        public bool AddressNotFoundError { get; set; }

        /// <summary>
        /// Имена зон доставки, в которые попадает адрес.
        /// </summary>
        public ICollection<string> Zones { get; set; } = new string[0];

        public decimal? Latitude { get; set; }

        public decimal? Longitude { get; set; }
    }
}
