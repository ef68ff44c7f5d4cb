/*
 * Holds the fixed latitude and longitude of an order address as doubles; the constructor sets them
 * once.
 */
namespace Brarovo.Data
{
    /// <summary>
    /// Координаты адреса заказа.
    /// </summary>
    public class OrderLocation
    {
        public OrderLocation(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }
}
