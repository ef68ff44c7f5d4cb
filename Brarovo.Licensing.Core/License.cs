using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Brarovo.Framework.Common;
using Brarovo.Licensing.Core.Properties;
using Brarovo.Licensing.Core.Restrictions;

namespace Brarovo.Licensing.Core
{
    [DataContract(Namespace = "")]
    [KnownType(typeof(HashSet<int>))]
    public sealed class License
    {
        [DataMember] private readonly int version = 4;
        [DataMember] private readonly Guid id = Guid.NewGuid();

        [DataMember] private readonly string hwId;
        [DataMember] private readonly string description;
        [DataMember] private readonly string companyName;
        [DataMember] private readonly Guid organizationId;
        [DataMember] private readonly int? crmOrganizationId;
        [DataMember] private readonly string serialNumber;
        [DataMember] private readonly DateTime generated;
        [DataMember] private readonly DateTime expiration;

        [DataMember]
        private readonly Dictionary<int, string> moduleNames = new Dictionary<int, string>();

        [DataMember] private readonly RestrictionsByModules restrictionsByModule = new RestrictionsByModules();

        public License()
        {
        }

        public int Version
        {
            get { return version; }
        }

        public Guid Id
        {
            get { return id; }
        }

        public string HwId
        {
            get { return hwId; }
        }

        public string Description
        {
            get { return description; }
        }

        public string CompanyName
        {
            get { return companyName; }
        }

        public Guid OrganizationId
        {
            get { return organizationId; }
        }

        public int? CrmOrganizationId
        {
            get { return crmOrganizationId; }
        }

        public string SerialNumber
        {
            get { return serialNumber; }
        }

        public DateTime Generated
        {
            get { return generated; }
        }

        public DateTime Expiration
        {
            get { return expiration; }
        }

        public IReadOnlyDictionary<int, string> ModuleNames
        {
            get { return moduleNames; }
        }

        /// <summary>
        /// Получение имени модуля лицензии в виде, который следует показывать пользователю
        /// </summary>
        /// <param name="moduleId">Id модуля лицензии</param>
        public string GetOrDefaultModuleName(int moduleId)
        {
            return moduleNames.GetOrDefault(moduleId, moduleId.ToString());
        }

        public IReadOnlyCollection<int> GetModuleIds()
        {
            return restrictionsByModule.Keys;
        }

        public IReadOnlyDictionary<RestrictionId, Restriction> GetModuleRestrictions(int moduleId)
        {
            return restrictionsByModule[moduleId];
        }

        public bool IsModulePresent(int moduleId)
        {
            return restrictionsByModule.ContainsKey(moduleId);
        }

        public HashSet<string> GetModuleTagsAllowed(int moduleId)
        {
            var restriction = TryGetRestriction(moduleId, RestrictionId.ConnectionsAndExpirations);
            if (restriction == null)
                return null;

            var connEx = (ConnectionsAndExpirations)restriction.Threshold;
            var result = new HashSet<string>();
            foreach (var pair in connEx.List)
            {
                if (!pair.IsValidForDate(DateTime.Now))
                    continue;

                var pairTags = pair.GetTagsCollection();
                if (pairTags == null)
                    return null;

                result.AddRange(pairTags);
            }
            return result;
        }

        public bool IsModuleTagAllowed(int moduleId, string tag)
        {
            var tags = GetModuleTagsAllowed(moduleId);
            return tags == null || tags.Contains(tag);
        }

        public Restriction TryGetRestriction(int moduleId, RestrictionId restrictionId)
        {
            var moduleRestrictions = restrictionsByModule.GetOrDefault(moduleId);
            return moduleRestrictions == null ? null : moduleRestrictions.GetOrDefault(restrictionId);
        }

        public IEnumerable<Pair<int, Restriction>> GetAllRestrictions()
        {
            return restrictionsByModule.SelectMany(pair => pair.Value.Select(restrictionPair => new Pair<int, Restriction>(pair.Key, restrictionPair.Value)));
        }

        private static string ObjectToString(object threshold)
        {
            if (threshold == null)
                return string.Empty;
            if (threshold is DateTime)
                return ((DateTime) threshold).ToShortDateString();
            var connectionsAndExpirations = threshold as ConnectionsAndExpirations;
            if (connectionsAndExpirations == null)
                return threshold.ToString();
            var builder = new StringBuilder();
            foreach (var item in connectionsAndExpirations.List)
            {
                if (builder.Length > 0)
                    builder.Append(' ', 28);

                builder.AppendFormat(
                    "{0, 4} ({1} {2} {3} {4}){5}",
                    item.ConnectionsCount,
                    Resources.RestrictionConnectionsAndExpirations_From,
                    item.From.HasValue ? item.From.Value.ToString("d") : "...",
                    Resources.RestrictionConnectionsAndExpirations_To,
                    item.To.HasValue ? item.To.Value.ToString("d") : "...",
                    Environment.NewLine);
            }
            return builder.Remove(builder.Length - 2, 2).ToString();
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.AppendLine(string.Format(Resources.LicenseTextHeader, Version, "braratro"));
            builder.AppendFormat("{0,-26}: {1}\r\n", Resources.LicenseTextCompany, CompanyName);
            builder.AppendFormat("{0,-26}: {1}\r\n", Resources.LicenseTextHardwareId, HwId);
            builder.AppendFormat("{0,-26}: {1}\r\n", Resources.LicenseOrganizationId, CrmOrganizationId);
            if (!string.IsNullOrEmpty(Description))
                builder.AppendFormat("{0,-26}: {1}\r\n", Resources.LicenseTextDescription, Description);
            builder.AppendFormat("{0,-26}: {1}\r\n", Resources.LicenseTextGenerated, ObjectToString(Generated));
            builder.AppendLine();
            foreach (var pair in restrictionsByModule)
            {
                var moduleName = moduleNames != null && moduleNames.ContainsKey(pair.Key)
                    ? moduleNames[pair.Key]
                    : ModuleId.GetName(pair.Key);
                var moduleCaption = string.Format("{0} ({1})", moduleName, pair.Key);
                var primaryThreshold =
                    pair.Value.Select(x => x.Value.Threshold).OfType<ConnectionsAndExpirations>().FirstOrDefault();
                if (primaryThreshold != null)
                    builder.AppendFormat("{0,-100}: {1}", moduleCaption, ObjectToString(primaryThreshold)).AppendLine();
                else
                    builder.AppendLine(moduleCaption);
                foreach (var restrictionPair in pair.Value.Where(restriction => restriction.Value.Threshold != primaryThreshold))
                {
                    builder.AppendFormat("  {0,-24}: {1}\r\n", restrictionPair.Key.GetName(), ObjectToString(restrictionPair.Value.Threshold));
                }
            }
            return builder.ToString();
        }
    }

    public static class ModuleId
    {
        /// <summary>
        /// Ядро (оно же сервер) системы braratro
        /// </summary>
        public const int Server = 0;
        /// <summary>
        /// Полная редакция
        /// </summary>
        public const int FullEdition = 10;
        /// <summary>
        /// Быстрая подача блюд (FastFood)
        /// </summary>
        public const int FrontOfficeFastFood = 100;
        /// <summary>
        /// Обслуживание за столиками (TableService)
        /// </summary>
        public const int FrontOfficeTableService = 101;
        /// <summary>
        /// Бэк-офис
        /// </summary>
        public const int BackOffice = 200;
        /// <summary>
        /// Интеграция с внешними системами (Integration)
        /// </summary>
        public const int Integration = 300;
        /// <summary>
        /// Модуль доставки и E-Menu
        /// </summary>
        public const int Delivery = 400;
        /// <summary>
        /// Модуль обслуживания АЗС
        /// </summary>
        public const int GasDispenser = 500;
        /// <summary>
        /// Модуль финансов
        /// </summary>
        public const int Finance = 600;
        /// <summary>
        /// Модуль персонала
        /// </summary>
        public const int Personnel = 700;
        /// <summary>
        /// Модуль обслуживания кухонь
        /// </summary>
        public const int Kitchen = 800;
        /// <summary>
        /// Модуль видеонаблюдения
        /// </summary>
        public const int VideoSecurity = 900;
        /// <summary>
        /// Мобильные отчеты
        /// </summary>
        public const int MobileReport = 1000;
        /// <summary>
        /// Модуль кухня Шеф-повара SousChef
        /// </summary>
        public const int SousChef = 1200;
        /// <summary>
        /// RmsChainConnector
        /// </summary>
        public const int RmsChainConnector = 1300;
        /// <summary>
        /// Callcenter
        /// </summary>
        public const int CallCenter = 1400;
        /// <summary>
        /// PBX — Панель управления Call-center
        /// </summary>
        public const int PbxCallCenter = 1500;
        /// <summary>
        /// PBX-FRONT — Проект-приложение для кассовой станции
        /// </summary>
        public const int PbxFront = 1501;
        /// <summary>
        /// Касса официанта — CheckOut
        /// </summary>
        public const int CheckOut = 1600;
        /// <summary>
        /// Склад, Поставка и Инвентаризация — Logistics
        /// </summary>
        public const int Logistics = 1700;
        /// <summary>
        /// Расчет ассортимента и планограмм — Shelf Manager
        /// </summary>
        public const int ShelfManager = 1800;
        /// <summary>
        /// REST API — модуль, обеспечивающий доступ сторонних приложений к данным braratro посредством API.
        /// </summary>
        public const int RestApi = 2000;
        /// <summary>
        /// Модуль braratroModules.Personnel.ApiEmployees — модуль применяется в случае, если необходимо разрешить или запретить
        /// доступ к данным системы на основе правовления группами или отдельными сотрудниками
        /// </summary>
        public const int ApiEmployees = 2100;
        /// <summary>
        /// Модуль braratroServer.Api.EventSource — модуль разработан для обеспечения удобства работы с событиями, 
        /// возникающими в геренарии кассовых приложений (создание заказа, печать чека, открытие чека, добавление блюда в чек и т.д.),
        /// с целью дальнейшего анализа действий кассира.Модуль обеспечивает сбор событий 
        /// с удобным их структурированием и последующей фильтрацией 
        /// по BackOffice ID сущностей 
        /// </summary>
        public const int ApiEvents = 2200;
        /// <summary>
        /// DeliveryMobile
        /// </summary>
        public const int DeliveryMobile = 2300;
        /// <summary>
        /// Печать фискальных чеков с телефонов DeliveryMobile
        /// </summary>
        public const int DeliveryMobileFiscal = 2301;
        /// <summary>
        /// braratroCard (smartcard)
        /// </summary>
        public const int BraratroCardOld = 7001;
        /// <summary>
        /// Модуль оперативного управления сетью
        /// </summary>
        public const int ChainOperation = 9001;
        /// <summary>
        /// Режим "Песочница" для разработчиков
        /// </summary>
        public const int DeveloperSandboxMode = 21009107;
        /// <summary>
        /// Создание плагинов для front/backoffice
        /// </summary>
        public const int PluginDeveloper = 21009108;
        /// <summary>
        /// braratroCard 5 front
        /// </summary>
        public const int BraratroCard5Front = 21011218;
        /// <summary>
        /// braratroCard 5 CallCenter
        /// </summary>
        public const int BraratroCard5CallCenter = 21011219;
        /// <summary>
        /// Модуль учёта остатков алкоголя в ЕГАИС
        /// </summary>
        public const int EgaisUtmSupport = 21013307;
        /// <summary>
        /// Карта курьеров для braratro.DELIVERY
        /// </summary>
        public const int DeliveryCouriersMap = 29006004;
        /// <summary>
        /// Evotor
        /// </summary>
        public const int Evotor = 21009111;
        /// <summary>
        /// Модуль поддержки расширенной информации
        /// </summary>
        public const int AdditionalInfo = 21009109;
        /// <summary>
        /// Модуль поддержки расширенной информации для сторонних систем через апи
        /// </summary>
        public const int RegionalFeatures = 21009110;
        /// <summary>
        /// Модуль мобильной работы с картами
        /// </summary>
        public const int braratroCardMobile = 21026301;
        /// <summary>
        /// Модуль ограничений доставки
        /// </summary>
        public const int DeliveryRestrictions = 21029902;
        /// <summary>
        /// Ведение учета продуктов на хранении
        /// </summary>
        public const int StoreHouseIntegration = 21034302;
        /// <summary>
        /// Техническая поддержка (если клиент не платит, этот модуль отключаем)
        /// </summary>
        public const int TechSupport = 21039501;
        /// <summary>
        /// Добавление в адрес Международные адреса
        /// </summary>
        public const int AddressInternational = 21045802;
        /// <summary>
        /// Международный адрес без индекса
        /// </summary>
        public const int AddressIntNoPostCode = 21045902;
        /// <summary>
        /// Справочник адресов - lookup.dadata.ru
        /// </summary>
        public const int AddressLookupDadata = 21047601;
        /// <summary>
        /// Справочник адресов - getaddress.com
        /// </summary>
        public const int AddressUkGetaddress = 21047701;
        /// <summary>
        /// Разрешение фискализировать нулевой чек и слать событие в checkFiscalResult
        /// </summary>
        public const int FiscalizeZeroBill = 21051401;
        /// <summary>
        /// Независимые кассовые смены
        /// </summary>
        public const int IndependentCashRegisterSessions = 21052601;
        /// <summary>
        /// Учитывать налоговую категорию в приказе на изменение цены
        /// </summary>
        public const int TaxCategoryInPriceChangeOrder = 21052802;
        /// <summary>
        /// Возможность приостанавливать парсер терминальных заказов в front
        /// </summary>
        public const int StandbyTerminals = 21053302;
        /// <summary>
        /// Модуль Polish eInvoice
        /// </summary>
        public const int PlEInvoice = 21057109;
        /// <summary>
        /// Разрешить аутентификацию клиента через апи без пина
        /// </summary>
        public const int AuthenticateUserWithoutPinViaFrontApi = 21057201;


        /// <summary>
        /// "Гостевой счет"
        /// </summary>
        public const int GuestBill = 21058401;

        /// <summary>
        /// "Печать чеков только на фискальных принтерах"
        /// </summary>
        public const int OnlyFiscalBillPrinters = 21058802;

        /// <summary>
        /// Плагин "Расчёт остатков маркированной алкогольной продукции"
        /// </summary>
        public const int AlcoholMarkingPlugin = 21059501;

        /// <summary>
        /// Возможность в front переносить напечатанные блюда из одного порядка печати в другой
        /// </summary>
        public const int ChangePrintedDishCourse = 21066901;

        /// <summary>
        /// "SpEInvoice"
        /// </summary>
        public const int SpEInvoice = 21070401;

        /// <summary>
        /// "Статус согласия пользователя обработку персональных данных"
        /// </summary>
        public const int UserPersonalDataConsentStatus = 21074802;

        /// <summary>
        /// "Нумерация заказов в фискальном секретном номере чека"
        /// </summary>
        public const int OrderNumerationInFiscalChequeNumber = 21058901;

        /// <summary>
        /// "Упрощенное удаление гостя"
        /// </summary>
        public const int SimpleGuestDeletion = 21067001;

        /// <summary>
        /// "Применять округление к суммам, относящихся к чеку";
        /// </summary>
        public const int ApplyRoundingToChequeTask = 21067501;

        /// <summary>
        /// "Bulgarian eInvoice";
        /// </summary>
        public const int BgEInvoice = 21071101;

        /// <summary>
        /// "Функционал для работы с накладными в Португалии";
        /// </summary>
        public const int PtInvoice = 21091101;
        /// <summary>
        /// "Добавлять город в адрес доставки (Россия) ";
        /// </summary>
        public const int AddressCity = 21071702;
        /// <summary>
        /// "печатные формы для складских документов"
        /// </summary>
        public const int PrintedFormsOfWarehouseDocuments = 21073802;
        /// <summary>
        /// "расчетные карты"
        /// </summary>
        public const int CalculationCards = 21073902;
        /// <summary>
        /// "приходно-расходный кассовый ордер"
        /// </summary>
        public const int IncomingAndOutgoingCashOrder = 21074002;

        /// <summary>
        /// "разделять счет по гостям"
        /// </summary>
        public const int SplitBillBetweenGuests = 21075501;

        /// <summary>
        /// "документы вебменю"
        /// </summary>
        public const int WebMenuChangeDocuments = 21077209;

        /// <summary>
        /// "Настройки Windows-БО" 
        /// </summary>
        public const int WinBackOfficeSettings = 21083702;

        /// <summary>
        /// "Отображение в BackOffice необработанных заказов в текущих кафе-сменах" 
        /// </summary>
        public const int CurrentCafeSessionOrdersScreen = 21082001;

        /// <summary>
        /// "Задать вид баркода на дисплее клиента"
        /// </summary>
        public const int DisplayBarcodeKind = 21100502;

        /// <summary>
        /// "Доп. информация о пользователе в чеке"
        /// </summary>
        public const int AdditionalUserDataInCheque = 42055101;

        public const int VitLicenseModule = 21099401;
        /// <summary>
        /// Выключить индикацию опоздания при открытии чека
        /// </summary>
        public const int DisableLatenessIndication = 21081901;


        /// <summary>
        /// Печатать сводный отчет о закрытии кафе смены
        /// </summary>
        public const int PrintCafeSessionClosingSummaryReport = 21096301;

        /// <summary>
        /// Фискализация всего функционально на braratroOffice. Нельзя использовать удаленную фискализацию
        /// </summary>
        public const int RemoteFiscalize = 95095201;

        /// <summary>
        /// Задание правил округления для суммы к оплате
        /// </summary>
        public const int NondiscountRounding = 21097101;

        /// <summary>
        /// Можно ли изменять у закрытых заказов множественные оплаты материального рода
        /// </summary>
        public const int CanChangeClosedOrderMultiplePayments = 21106001;

        /// <summary>
        /// Модуль отправки телеметрии
        /// </summary>
        public const int TelemetryService = 21101201;

        /// <summary>
        /// Покидание заведения без печати
        /// </summary>
        public const int ExitNoPrint = 21107301;

        /// <summary>
        /// Альфатест. Множественное маркирование акцизных товаров
        /// </summary>
        public const int MultiQtyMarks = 21100901;

        #region Поиск имени модуля по его Id

        public static string GetName(int moduleId)
        {
            switch (moduleId)
            {
                case Server:
                    return Resources.ModuleServer;
                case FrontOfficeFastFood:
                    return Resources.ModuleFrontOfficeFastFood;
                case FrontOfficeTableService:
                    return Resources.ModuleFrontOfficeTableService;
                case BackOffice:
                    return Resources.ModuleBackOffice;
                case Integration:
                    return Resources.ModuleIntegration;
                case Delivery:
                    return Resources.ModuleDelivery;
                case GasDispenser:
                    return Resources.ModuleGasDispenser;
                case Finance:
                    return Resources.ModuleFinance;
                case Personnel:
                    return Resources.ModulePersonnel;
                case Kitchen:
                    return Resources.ModuleKitchen;
                case VideoSecurity:
                    return Resources.ModuleVideoSecurity;
                case MobileReport:
                    return Resources.ModuleMobileReport;
                case SousChef:
                    return Resources.ModuleSousChef;
                case RmsChainConnector:
                    return Resources.ModuleRmsChainConnector;
                case CallCenter:
                    return Resources.ModuleCallCenter;
                case PbxCallCenter:
                    return Resources.ModulePbxCallCenter;
                case PbxFront:
                    return Resources.ModulePbxFront;
                case CheckOut:
                    return Resources.ModuleCheckOut;
                case Logistics:
                    return Resources.ModuleLogistics;
                case ShelfManager:
                    return Resources.ModuleShelfManager;
                case RestApi:
                    return Resources.ModuleRestApi;
                case ApiEmployees:
                    return Resources.ModuleApiEmployees;
                case ApiEvents:
                    return Resources.ModuleApiEvents;
                case DeliveryMobile:
                    return Resources.ModuleDeliveryMobile;
                case DeliveryMobileFiscal:
                    return Resources.ModuleDeliveryMobileFiscal;
                case ChainOperation:
                    return Resources.ModuleChainOperation;
                case DeveloperSandboxMode:
                    return Resources.ModuleDeveloperSandboxMode;
                case PluginDeveloper:
                    return Resources.ModulePluginDeveloper;
                case BraratroCard5Front:
                    return Resources.ModuleBraratroCard5Front;
                case BraratroCard5CallCenter:
                    return Resources.ModuleBraratroCard5CallCenter;
                case EgaisUtmSupport:
                    return Resources.ModuleEgaisUtmSupport;
                case DeliveryCouriersMap:
                    return Resources.ModuleDeliveryCouriersMap;
                case DeliveryRestrictions:
                    return Resources.ModuleDeliveryRestrictions;
                case PrintedFormsOfWarehouseDocuments:
                    return Resources.ModulePrintedFormsOfWarehouseDocuments;
                case CalculationCards:
                    return Resources.ModuleCalculationCards;
                case IncomingAndOutgoingCashOrder:
                    return Resources.ModuleIncomingAndOutgoingCashOrder;
                case Evotor:
                    return Resources.Evotor;
                case RegionalFeatures:
                    return Resources.ModuleRegionalFeatures;
                case AdditionalInfo:
                    return Resources.ModuleAdditionalInfo;
                case TechSupport:
                    return Resources.ModuleTechSupport;
                case AddressCity:
                    return Resources.AddressCity;
                case UserPersonalDataConsentStatus:
                    return Resources.UserPersonalDataConsentStatus;
                case AddressInternational:
                    return Resources.AddressInternational;
                case AddressIntNoPostCode:
                    return Resources.AddressIntNoPostCode;
                case FiscalizeZeroBill:
                    return Resources.ModuleFiscalizeZeroBill;
                case IndependentCashRegisterSessions:
                    return Resources.ModuleIndependentCashRegisterSessions;
                case StandbyTerminals:
                    return Resources.ModuleStandbyTerminals;
                case AddressLookupDadata:
                    return Resources.AddressLookupDadata;
                case AddressUkGetaddress:
                    return Resources.AddressUkGetaddress;
                case AdditionalUserDataInCheque:
                    return Resources.ModuleAdditionalUserDataInCheque;
                case PlEInvoice:
                    return Resources.ModulePlEInvoice;
                case GuestBill:
                    return Resources.GuestBill;
                case OnlyFiscalBillPrinters:
                    return Resources.OnlyFiscalBillPrinters;
                case ChangePrintedDishCourse:
                    return Resources.ChangePrintedDishCourse;
                case WinBackOfficeSettings:
                    return Resources.ModuleWinBackOfficeSettings;
                case WebMenuChangeDocuments:
                    return Resources.ModuleWebMenuChangeDocuments;
                case BgEInvoice:
                    return Resources.ModuleBgEInvoice;
                case DisplayBarcodeKind:
                    return Resources.DisplayBarcodeKind;
                case VitLicenseModule:
                    return Resources.VitLicenseModule;
                case PrintCafeSessionClosingSummaryReport:
                    return Resources.ModulePrintCafeSessionClosingSummaryReport;
                case TelemetryService:
                    return Resources.ModuleTelemetryService;
            }
            return Resources.ModuleUnknown;
        }

        #endregion
    }
}
