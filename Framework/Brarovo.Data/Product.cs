/*
 * Models catalogue items and the reference data they point to: products, groups, sizes, units,
 * categories, containers, barcodes and modifier bindings. Product ties these together. Its two
 * methods work out per-line details: one prefers a size's nutrition values over the product's own,
 * and the other maps a container id to a Container, with a one-unit fallback. Containers and
 * Barcodes are lists created with the product and have no setter, so they are filled in place.
 * ProductType is a ServerEnum that carries a stock-accounting flag; the remaining classes are
 * plain data holders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Common.Localization;

namespace Brarovo.Data
{
    /// <summary>
    /// Элемент номенклатуры.
    /// </summary>
    public class Product : NamedEntity
    {
        /// <summary>
        /// The parent is a ProductGroup, so products sit under groups, and groups chain upward
        /// through their own Parent.
        /// </summary>
        public ProductGroup Parent { get; set; }
        public string Num { get; set; }
        public string Code { get; set; }
        public ProductType Type { get; set; }
        public ProductCategory Category { get; set; }
        public AccountingCategory AccountingCategory { get; set; }
        public TaxCategory TaxCategory { get; set; }
        public MeasureUnit MainUnit { get; set; }
        public ProductSize DefaultSize { get; set; }
        public bool UseDefaultCookingTime { get; set; }
        public int? CookingTimeNormal { get; set; }
        public int? CookingTimePeak { get; set; }
        public CookingPlaceType PlaceType { get; set; }
        public decimal? DefaultSalePrice { get; set; }
        public decimal UnitWeight { get; set; }
        public decimal UnitCapacity { get; set; }
        public string FullName { get; set; }
        public string Description { get; set; }
        public string NameEnglish { get; set; }
        public string DescriptionEnglish { get; set; }
        public string FullNameEnglish { get; set; }
        public string NameKitchen { get; set; }
        public decimal? EstimatedPurchasePrice { get; set; }
        public int? ExpirationDate { get; set; }
        public bool IsFlyerProgram { get; set; }
        public bool PrintOnAdd { get; set; }
        public bool PrechequePrintable { get; set; }
        public bool ChequePrintable { get; set; }
        public decimal? PriceMarkupPercent { get; set; }
        public bool IsFixedPrice { get; set; }
        public bool IsDishOfDay { get; set; }
        public bool IsTimePayProduct { get; set; }
        public decimal ColdLossPercent { get; set; }
        public decimal HotLossPercent { get; set; }
        public decimal? DefaultMinimumStoreBalanceLevel { get; set; }
        public decimal? DefaultMaximumStoreBalanceLevel { get; set; }
        public ProductTypeForCooking ProductTypeForCooking { get; set; }
        public CookingType CookingType { get; set; }
        public SourceNature SourceNature { get; set; }
        public string UzFiscalCode { get; set; }
        public OuterEconomicActivityNomenclatureCode OuterEconomicActivityNomenclatureCode { get; set; }

        /// <summary>
        /// Пищевая ценность продукта (для размеров без своей).
        /// </summary>
        public NutritionValue NutritionValue { get; set; } = new NutritionValue();

        /// <summary>
        /// Created empty and filled in place. GetContainerById searches this list in order and
        /// returns the first container with a matching id.
        /// </summary>
        public List<Container> Containers { get; } = new List<Container>();

        /// <summary>
        /// Order matters here, because FirstBarCode reads only the first entry.
        /// </summary>
        public List<BarcodeContainer> Barcodes { get; } = new List<BarcodeContainer>();

        /// <summary>
        /// Null when Barcodes is empty, and also when the first entry's Barcode is null, since
        /// later entries are not consulted.
        /// </summary>
        public string FirstBarCode => Barcodes.FirstOrDefault()?.Barcode;

        /// <summary>
        /// Пищевая ценность продукта в размере: своя у размера, если задана, иначе продукта.
        /// Подразделение её не меняет: ценности хранятся по продукту и размеру.
        /// </summary>
        public NutritionValue GetNutritionValue(ProductSize productSize, DepartmentEntity department)
        {
            // Example: a size with its own values returns that object, while a null size, or a
            // size whose NutritionValue is null, returns the product's. The product's value starts
            // as a new empty object, so the result is non-null unless a caller sets it to null.
            return productSize?.NutritionValue ?? NutritionValue;
        }

        /// <summary>
        /// Фасовка продукта по идентификатору; без фасовки (или с неизвестной) — одна основная единица измерения.
        /// </summary>
        public Container GetContainerById(Guid id)
        {
            // Linear search by id. A miss returns a new Container with Count 1 named after
            // MainUnit, so multiplying an amount by Count leaves it unchanged. Example: if
            // Containers holds a box with Count 12, the box's id gives 12 and any other id gives
            // 1. The Name is null when MainUnit is null. The fallback is a new object on each call
            // and is never added to Containers.
            return Containers.FirstOrDefault(container => container.Id == id)
                ?? new Container { Id = Guid.Empty, Name = MainUnit?.NameLocal, Count = 1 };
        }
    }

    public class ProductSize : NamedEntity
    {
        /// <summary>
        /// Defaults to an empty name, as Name does in NamedEntity, so it is non-null unless a
        /// caller sets it to null.
        /// </summary>
        public LocalizableName ShortName { get; set; } = new LocalizableName(string.Empty);

        /// <summary>
        /// Null unless set; Product.GetNutritionValue then falls back to the product's own values.
        /// </summary>
        public NutritionValue NutritionValue { get; set; }
    }

    /// <summary>
    /// Группа номенклатуры.
    /// </summary>
    public class ProductGroup : NamedEntity
    {
        /// <summary>
        /// A group's parent is another group; a null parent marks a top-level group.
        /// </summary>
        public ProductGroup Parent { get; set; }
        public string Num { get; set; }
        public string Code { get; set; }
        public ProductCategory Category { get; set; }
        public AccountingCategory AccountingCategory { get; set; }
        public TaxCategory TaxCategory { get; set; }
        public AlcoholClass AlcoholClass { get; set; }
        public decimal? PriceMarkupPercent { get; set; }
        public bool IsFixedPrice { get; set; }
        public decimal? DefaultMinimumStoreBalanceLevel { get; set; }
        public decimal? DefaultMaximumStoreBalanceLevel { get; set; }

        /// <summary>
        /// Показывается ли группа в отчётах.
        /// </summary>
        public bool IncludeInReportExt { get; set; }
    }

    /// <summary>
    /// Пищевая ценность: граммы жиров, белков, углеводов и энергия в ккал.
    /// </summary>
    public class NutritionValue
    {
        /// <summary>
        /// All four are nullable, so a missing figure can be told apart from zero.
        /// </summary>
        public decimal? FatAmount { get; set; }
        public decimal? FiberAmount { get; set; }
        public decimal? CarbohydrateAmount { get; set; }
        public decimal? EnergyAmount { get; set; }
    }

    /// <summary>
    /// Фасовка: сколько основных единиц измерения в ней.
    /// </summary>
    public class Container
    {
        /// <summary>
        /// Each new container gets a fresh id; Guid.Empty is the id that Product.GetContainerById
        /// gives its one-unit fallback.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        /// <summary>
        /// The number of main units in one container; the fallback container uses 1.
        /// </summary>
        public decimal Count { get; set; }
        public decimal ContainerWeight { get; set; }
        public decimal FullContainerWeight { get; set; }
        public decimal MaxContainerWeight { get; set; }
        public decimal MinContainerWeight { get; set; }
        public bool UseInFront { get; set; }
        public string Num { get; set; }
    }

    /// <summary>
    /// Pairs a barcode string with a container of the product.
    /// </summary>
    public class BarcodeContainer
    {
        public string Barcode { get; set; }

        public Container Container { get; set; }
    }

    public class MeasureUnit : NamedEntity
    {
        public string Code { get; set; }
        public LocalizableName FullName { get; set; } = new LocalizableName(string.Empty);
        public bool MainUnit { get; set; }
        public bool System { get; set; }
        public string SystemName { get; set; }
    }

    public sealed class ProductType : ServerEnum
    {
        /// <summary>
        /// The constructor is public, so equal type names may be separate objects; compare them by
        /// _Value.
        /// </summary>
        public ProductType(string value, bool accountable)
            : base(value)
        {
            Accountable = accountable;
        }

        /// <summary>
        /// Ведётся ли складской учёт продуктов этого типа.
        /// </summary>
        public bool Accountable { get; }
    }

    public class ProductCategory : NamedEntity
    {
    }

    public class AccountingCategory : NamedEntity
    {
        public string Code { get; set; }
        public bool System { get; set; }
    }

    public class TaxCategory : NamedEntity
    {
        public decimal? VatPercent { get; set; }
    }

    public class AlcoholClass : NamedEntity
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    public class CookingType : NamedEntity
    {
        public bool Def { get; set; }
    }

    /// <summary>
    /// Default cooking times here are kept in milliseconds, as longs.
    /// </summary>
    public class CookingPlaceType : NamedEntity
    {
        public long DefaultCookingTimeMillis { get; set; }
        public long DefaultCookingTimePeakMillis { get; set; }
    }

    public class ProductTypeForCooking : NamedEntity
    {
        public bool Def { get; set; }
    }

    /// <summary>
    /// Страна происхождения.
    /// </summary>
    public class SourceNature
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string ThreeLettersCode { get; set; }
        public string TwoLettersCode { get; set; }
    }

    /// <summary>
    /// Код товарной номенклатуры внешнеэкономической деятельности.
    /// </summary>
    public class OuterEconomicActivityNomenclatureCode : NamedEntity
    {
        public string OuterEanCode { get; set; }
        public bool IsMarked { get; set; }
    }

    /// <summary>
    /// Привязка модификатора к блюду.
    /// </summary>
    public class ChoiceBinding
    {
        /// <summary>
        /// Binds a product used as a modifier to a dish, with integer minimum, maximum and default
        /// amounts and display flags.
        /// </summary>
        public Product Modifier { get; set; }
        public int MinimumAmount { get; set; }
        public int MaximumAmount { get; set; }
        public int DefaultAmount { get; set; }
        public bool Required { get; set; }
        public bool ChildModifiersHaveMinMaxRestrictions { get; set; }
        public bool HideIfDefaultAmount { get; set; }
    }
}
