using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Brarovo.Common.Services.DeliveryServices.Restrictions;
using Brarovo.Data;
using Brarovo.Framework.Attributes.JetBrains;

namespace Brarovo.Common.DeliveryRestrictions.Restrictions
{
    /// <summary>
    ///     Контейнер входных параметров для получения разрешенных ограничений доставки.
    /// </summary>
    public class DeliveryRestrictionsRequest
    {
        /// <summary>
        ///     Настройки ограничений доставки; null, если они еще не получены репликацией.
        /// </summary>
        [CanBeNull]
        public IDeliveryRestrictions DeliveryRestrictions { get; set; }

        /// <summary>
        ///     Настроена ли репликация.
        /// </summary>
        public bool IsReplicationConfigured { get; set; }

        public Guid DeliveryId { get; set; }

        public Guid OrderId { get; set; }

        public Guid? OrderTypeId { get; set; }

        /// <summary>
        ///     Курьерская доставка; false - самовывоз.
        /// </summary>
        public bool IsCourierDelivery { get; set; }

        /// <summary>
        ///     Дата и время, к которым заказ должен быть доставлен (местное время).
        /// </summary>
        public DateTime DeliveryDate { get; set; }

        public decimal DeliverySum { get; set; }

        public decimal DiscountSum { get; set; }

        /// <summary>
        ///     Длительность доставки, заданная вместо длительности терминала.
        /// </summary>
        public long? OverrideTerminalDeliveryDurationInMinutes { get; set; }

        /// <summary>
        ///     Длительность самовывоза.
        /// </summary>
        public long SelfServiceDeliveryDuration { get; set; }

        [CanBeNull]
        public AssignationAddress DeliveryAddress { get; set; }

        /// <summary>
        ///     Координаты адреса, если они уже известны.
        /// </summary>
        [CanBeNull]
        public OrderLocation OrderLocation { get; set; }

        [NotNull]
        public IEnumerable<AssignationOrderItem> OrderItems { get; set; } = new List<AssignationOrderItem>();

        /// <summary>
        ///     Вычисляет хэш запроса: он меняется с любым параметром, от которого зависит проверка.
        /// </summary>
        [NotNull]
        public string CalculateHash()
        {
            var check = this as DeliveryCheckRestrictionsRequest;
            var text = string.Join("|", DeliveryId, OrderId, OrderTypeId, IsCourierDelivery, IsReplicationConfigured,
                DeliveryDate.ToString("o"), DeliverySum, DiscountSum, OverrideTerminalDeliveryDurationInMinutes, SelfServiceDeliveryDuration,
                DeliveryAddress?.ToLogString(), OrderLocation?.ToLogString(), OrderItems.Select(item => item.ToLogString()).AsText(),
                DeliveryRestrictions?.ToLogString(), DeliveryRestrictions?.Restrictions.Select(item => item.ToLogString()).AsText(),
                DeliveryRestrictions?.DeliveryZones?.Select(zone => zone.Addresses?.Select(address => $"{address.StreetId} {address.Index} {address.Houses?.ToLogString()}").AsText()).AsText(),
                check?.IsCallCenter, check?.DepartmentId, check?.DeliveryTerminalId, check?.DisableCheckRestrictions);

            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
        }
    }
}
