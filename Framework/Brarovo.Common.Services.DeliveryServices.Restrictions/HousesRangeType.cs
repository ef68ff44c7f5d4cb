/*
 * Closed set of server enum values that say which house numbers a delivery-zone street range
 * covers: listed numbers, every house, or only even or only odd ones.
 */
using Brarovo.Data;

namespace Brarovo.Common.Services.DeliveryServices.Restrictions
{
    /// <summary>
    /// Какие дома входят в промежуток.
    /// </summary>
    public sealed class HousesRangeType : ServerEnum
    {
        /// <summary>
        /// Конкретные номера.
        /// </summary>
        public static readonly HousesRangeType SPECIFIC_NUMBERS = new HousesRangeType("SPECIFIC_NUMBERS");

        public static readonly HousesRangeType ALL = new HousesRangeType("ALL");

        public static readonly HousesRangeType EVEN = new HousesRangeType("EVEN");

        public static readonly HousesRangeType ODD = new HousesRangeType("ODD");

        /// <summary>
        /// The constructor is private, so the four static fields are the only instances.
        /// </summary>
        private HousesRangeType(string value)
            : base(value)
        {
        }
    }
}
