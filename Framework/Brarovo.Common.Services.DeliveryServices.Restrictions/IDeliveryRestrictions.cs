using System;
using System.Collections.Generic;
using Brarovo.Data;

namespace Brarovo.Common.Services.DeliveryServices.Restrictions
{
    /// <summary>
    /// Настройки ограничений доставки.
    /// </summary>
    public interface IDeliveryRestrictions
    {
        long DefaultDeliveryDurationInMinutes { get; }

        /// <summary>
        /// Одна длительность доставки для всех ограничений.
        /// </summary>
        bool UseSameDeliveryDuration { get; }

        /// <summary>
        /// Отказывать в доставке при ошибке геокодирования.
        /// </summary>
        bool RejectOnGeocodingError { get; }

        /// <summary>
        /// Одна минимальная сумма для всех ограничений.
        /// </summary>
        bool UseSameMinSum { get; }

        decimal? DefaultMinSum { get; }

        /// <summary>
        /// Одно время работы для всех ограничений.
        /// </summary>
        bool UseSameWorkTimeInterval { get; }

        DayTime DefaultFrom { get; }

        DayTime DefaultTo { get; }

        /// <summary>
        /// Доставка во все дни недели, без учета карты дней ограничений.
        /// </summary>
        bool UseSameRestrictionsOnAllWeek { get; }

        bool AddDeliveryServiceCost { get; }

        bool UseSameDeliveryServiceProduct { get; }

        Guid? DefaultDeliveryServiceProductId { get; }

        /// <summary>
        /// Назначать доставки на терминалы внешним сервисом сервера.
        /// </summary>
        bool UseExternalAssignationService { get; }

        IEnumerable<Guid> DeliveryCostProductIds { get; }

        IEnumerable<Guid> OrderTypesToAddDeliveryServiceCost { get; }

        bool TrustLastCheck { get; }

        bool RequireExactAddressForGeocoding { get; }

        DeliveryRestrictionsMode ZonesMode { get; }

        string DeliveryGeocodeServiceType { get; }

        IEnumerable<IDeliveryZone> DeliveryZones { get; }

        IEnumerable<IDeliveryRestrictionItem> Restrictions { get; }
    }

    /// <summary>
    /// Ограничение доставки для терминала (подразделения) и зоны.
    /// </summary>
    public interface IDeliveryRestrictionItem
    {
        decimal? MinSum { get; }

        Guid? DeliveryTerminalId { get; }

        Guid? DepartmentId { get; }

        /// <summary>
        /// Имя зоны доставки.
        /// </summary>
        string Zone { get; }

        /// <summary>
        /// Дни недели: бит 0 понедельник, ..., бит 6 воскресенье.
        /// </summary>
        int WeekMap { get; }

        DayTime From { get; }

        DayTime To { get; }

        int Priority { get; }

        long DeliveryDurationInMinutes { get; }

        Guid? DeliveryServiceProductId { get; }
    }

    /// <summary>
    /// Зона доставки.
    /// </summary>
    public interface IDeliveryZone
    {
        string Name { get; }

        bool IsDeleted { get; }

        IEnumerable<IDeliveryZoneAddress> Addresses { get; }
    }

    /// <summary>
    /// Улица (дома улицы) в зоне доставки.
    /// </summary>
    public interface IDeliveryZoneAddress
    {
        Guid? StreetId { get; }

        string Index { get; }

        IHousesRange Houses { get; }
    }

    /// <summary>
    /// Промежуток домов.
    /// </summary>
    public interface IHousesRange
    {
        HousesRangeType Type { get; }

        IEnumerable<string> SpecificNumbers { get; }

        bool IsUnlimitedRange { get; }

        int StartingNumber { get; }

        int MaxNumber { get; }
    }
}
