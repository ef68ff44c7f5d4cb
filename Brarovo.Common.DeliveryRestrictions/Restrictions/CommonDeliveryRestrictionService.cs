using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Common.DeliveryRestrictions.Properties;
using Brarovo.Common.Services.DeliveryServices.Restrictions;
using Brarovo.Data;
using Brarovo.Framework.Attributes.JetBrains;
using Brarovo.Framework.Common;
using log4net;

namespace Brarovo.Common.DeliveryRestrictions.Restrictions
{
	/// <summary>
	///     Контейнер входных параметров для расчета ограничений для доставки.
	/// </summary>
	public class DeliveryCheckRestrictionsRequest : DeliveryRestrictionsRequest
	{
		/// <summary>
		///     Колл центр ли запрашивает ограничения.
		///     false - иначе.
		/// </summary>
		public bool IsCallCenter { get; set; }

		/// <summary>
		/// Id подразделения
		/// </summary>
		public Guid DepartmentId { get; set; }

		/// <summary>
		/// Id терминала доставки
		/// </summary>
		public Guid? DeliveryTerminalId { get; set; }

		/// <summary>
		/// Флаг отключения проверки ограничений. Если установлен в true, то будет возвращен успешный результат без проверки.
		/// Если установлен в false, то проверка будет выполнена.
		/// </summary>
		public bool DisableCheckRestrictions { get; set; }

		/// <summary>
		///     Применяет ограничения.
		/// </summary>
		/// <param name="items">Список зон доставки.</param>
		/// <returns>Возвращает список ограничений к применению в соответствии с параметрами входного контейнера.</returns>
		public IEnumerable<IDeliveryRestrictionItem> Restrict([NotNull] IEnumerable<IDeliveryRestrictionItem> items)
		{
			return items.Where(i => i.Restrict(DepartmentId, DeliveryTerminalId));
		}
	}

    /// <summary>
    ///     Вспомогательный класс для работы с ограничениями доставки.
    /// </summary>
    public static class CommonDeliveryRestrictionService
    {
        /// <summary>
        ///     Таймаут для запроса геокодирования.
        /// </summary>
        public static readonly TimeSpan GeocodingTimeout = TimeSpan.FromSeconds(10);

        private static Lazy<DeliveryRestrictionService> deliveryRestrictionServiceInstance;

        private static DeliveryRestrictionService Instance => deliveryRestrictionServiceInstance.Value;

        static CommonDeliveryRestrictionService()
        {
            InitializeCustom(null);
        }

        /// <summary>
        /// Запускает инициализацию сервиса
        /// </summary>
        /// <param name="isServerAvailable">Опциональная функция, определяющая, доступен ли сервер.</param>
        public static void InitializeCustom([CanBeNull] Func<bool> isServerAvailable)
        {
            deliveryRestrictionServiceInstance =
                new Lazy<DeliveryRestrictionService>(() => CreateInstance(isServerAvailable ?? (() => true)));
        }

        /// <summary>
        ///     Конфигурирует адрес для передачи на геокодирование.
        ///     Геокодирование происходит только для адреса доставки ограниченного приложения.
        /// </summary>
        /// <param name="cityName">Имя города.</param>
        /// <param name="streetName">Имя улицы.</param>
        /// <param name="house">Номер дома.</param>
        /// <param name="building">Номер корпуса.</param>
        /// <param name="index">Почтовый индекс.</param>
        /// <param name="geocodeFormat">Шаблон для геокодирования.</param>
        /// <returns>Возвращает конфигурированную строку адреса для геокодирования.</returns>
        [NotNull]
        public static string GetAddressForGeocoding([NotNull] string cityName, [NotNull] string streetName, [NotNull] string house, [CanBeNull] string building, [NotNull] string index, [CanBeNull] string geocodeFormat)
        {
            return Instance.GetAddressForGeocoding(cityName, streetName, house, building, index, geocodeFormat);
        }

        /// <summary>
        /// Включен ли сервис назначения доставок на терминалы?
        /// </summary>
        /// <returns>Возвращает true, если сервис назначения доставок на терминалы включен, в противном случае false.</returns>
        public static bool IsExternalAssignationEnabled()
        {
            return Instance.IsExternalAssignationEnabled();
        }
	    
        /// <summary>
        /// Проверяет ограниченную доставку на допустимость.
        /// </summary>
        /// <param name="request">Контейнер, содержащий входные параметры.</param>
        /// <returns>Результат проверки.</returns>
        public static CheckConditionResult CheckIfDeliveryAllowed(DeliveryCheckRestrictionsRequest request)
        {
            return Instance.CheckIfDeliveryAllowed(request);
        }

        /// <summary>
        /// Получает разрешенные, в случае если не проходит невалидная зона - любое ограничение по первому проходящему условию согласно сортировке.
        /// </summary>
        /// <param name="request">Контейнер, содержащий входные параметры.</param>
        /// <returns>Содержит ограничения, которые разрешены для применения к заказу а также некоторую дополнительную информацию.</returns>
        /// <remarks>
        /// Разрешенный метод использовать только при расчете стоимости доставки. В других случаях использовать <see cref="CheckIfDeliveryAllowed"/>
        /// </remarks>
        public static DeliveryRestrictionsResponse GetAllowedRestrictions(DeliveryRestrictionsRequest request)
        {
            return Instance.GetAllowedRestrictions(request);
        }

        /// <summary>
        /// Определяет содержится ли адрес в промежутке домов.
        /// </summary>
        /// <param name="type">Тип.</param>
        /// <param name="specificNumbers">
        ///     Конкретные номера, к примеру '2, 7'.
        /// </param>
        /// <param name="isUnlimitedRange">Бесконечные ли.</param>
        /// <param name="startingNumber">Начальный номер.</param>
        /// <param name="maxNumber">Максимальный номер.</param>
        /// <param name="houseNumber">Номер дома.</param>
        /// <returns>Возвращает true, если номер дома входит в промежуток, в противном случае false.</returns>
        public static bool HousesRangeIncludes(
            HousesRangeType type, IEnumerable<string> specificNumbers, bool isUnlimitedRange, int startingNumber, int maxNumber,
            string houseNumber)
        {
            return Instance.HousesRangeIncludes(type, specificNumbers, isUnlimitedRange, startingNumber, maxNumber, houseNumber);
        }

        private static DeliveryRestrictionService CreateInstance(Func<bool> isServerAvailable)
        {
            var externalAssignationService = new DeliveryRestrictionsExternalAssignationService(GeocodingTimeout, isServerAvailable);
            var orderGeocodeService = new DeliveryRestrictionsOrderGeocodeService(GeocodingTimeout, isServerAvailable);
            return new DeliveryRestrictionService(externalAssignationService, orderGeocodeService);
        }
	}
}
