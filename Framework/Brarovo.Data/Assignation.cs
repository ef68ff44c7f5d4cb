using System;
using System.Collections.Generic;

namespace Brarovo.Data
{
    /// <summary>
    /// Адрес доставки.
    /// </summary>
    public class AssignationAddress
    {
        /// <summary>
        /// Адрес одной строкой.
        /// </summary>
        public string Raw { get; set; }

        public string City { get; set; }

        public string Street { get; set; }

        public Guid? StreetId { get; set; }

        public string House { get; set; }

        public string Building { get; set; }

        public string Index { get; set; }

        public override string ToString()
        {
            return Raw;
        }
    }

    /// <summary>
    /// Позиция заказа.
    /// </summary>
    public class AssignationOrderItem
    {
        public Guid Id { get; set; }

        /// <summary>
        /// Id продукта.
        /// </summary>
        public Guid Product { get; set; }

        public decimal Amount { get; set; }

        public IEnumerable<AssignationOrderItemModifier> Modifiers { get; set; } = new AssignationOrderItemModifier[0];
    }

    /// <summary>
    /// Модификатор позиции заказа.
    /// </summary>
    public class AssignationOrderItemModifier
    {
        public Guid Id { get; set; }

        /// <summary>
        /// Id продукта.
        /// </summary>
        public Guid Product { get; set; }

        public decimal Amount { get; set; }
    }

    /// <summary>
    /// Запрос к сервису назначения доставок на терминалы.
    /// </summary>
    public class AssignationRequest
    {
        public AssignationRequest(bool isCourierDelivery, string deliveryDate, decimal deliverySum, decimal discountSum,
            bool forVerifying, AssignationAddress address, IEnumerable<AssignationOrderItem> orderItems, Guid? selectedDeliveryTerminalId)
        {
            IsCourierDelivery = isCourierDelivery;
            DeliveryDate = deliveryDate;
            DeliverySum = deliverySum;
            DiscountSum = discountSum;
            ForVerifying = forVerifying;
            Address = address;
            OrderItems = orderItems;
            SelectedDeliveryTerminalId = selectedDeliveryTerminalId;
        }

        public bool IsCourierDelivery { get; }

        /// <summary>
        /// Дата доставки в виде "yyyy/MM/dd HH:mm zzz".
        /// </summary>
        public string DeliveryDate { get; }

        public decimal DeliverySum { get; }

        public decimal DiscountSum { get; }

        /// <summary>
        /// Проверка уже выбранного терминала, а не поиск терминала.
        /// </summary>
        public bool ForVerifying { get; }

        public AssignationAddress Address { get; }

        public IEnumerable<AssignationOrderItem> OrderItems { get; }

        public Guid? SelectedDeliveryTerminalId { get; }
    }

    /// <summary>
    /// Ответ сервиса назначения доставок на терминалы.
    /// </summary>
    public class AssignationResponse
    {
        public AssignationResponse(bool isAllowed, string rejectCause)
        {
            IsAllowed = isAllowed;
            RejectCause = rejectCause;
        }

        public bool IsAllowed { get; set; }

        public string RejectCause { get; set; }

        public Guid? DeliveryTerminalId { get; set; }

        public long DeliveryDurationInMinutes { get; set; }

        /// <summary>
        /// Внешний Id адреса доставки.
        /// </summary>
        public string AddressId { get; set; }

        public decimal Latitude { get; set; }

        public decimal Longitude { get; set; }
    }
}
