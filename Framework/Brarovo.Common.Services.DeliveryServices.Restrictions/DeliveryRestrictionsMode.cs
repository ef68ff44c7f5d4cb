using Brarovo.Data;

namespace Brarovo.Common.Services.DeliveryServices.Restrictions
{
    /// <summary>
    /// Как определяются зоны доставки.
    /// </summary>
    public sealed class DeliveryRestrictionsMode : ServerEnum
    {
        /// <summary>
        /// Зоны не используются.
        /// </summary>
        public static readonly DeliveryRestrictionsMode DO_NOT_USE = new DeliveryRestrictionsMode("DO_NOT_USE");

        /// <summary>
        /// Зоны заданы списками улиц и домов.
        /// </summary>
        public static readonly DeliveryRestrictionsMode MANUALLY_DEFINED = new DeliveryRestrictionsMode("MANUALLY_DEFINED");

        /// <summary>
        /// Зоны заданы на карте: адрес геокодируется сервером.
        /// </summary>
        public static readonly DeliveryRestrictionsMode MAP = new DeliveryRestrictionsMode("MAP");

        private DeliveryRestrictionsMode(string value)
            : base(value)
        {
        }
    }
}
