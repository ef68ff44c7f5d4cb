/*
 * Print-template data for products and the small lookup objects they reference. ModelProduct links
 * to its group, type, categories, unit, cooking settings and origin, each a separate object that
 * stays null until assigned. Every class is a plain settable holder with no checks, so numeric
 * fields default to zero and flags to false when a source leaves them unset.
 * ModelEvaluableDecimalValue and ModelLocalTaxInfo are the value shapes that document lines use
 * for cost and local taxes.
 */
namespace Brarovo.UI.PrintTemplates.Models.Entity
{
    /// <summary>
    /// Товар в шаблоне печати, с пищевой и энергетической ценностью в размере.
    /// </summary>
    public class ModelProduct
    {
        public string Name { get; set; }
        /// <summary>
        /// Parent points to a ModelProductGroup, a different type from ModelProduct, so group-only
        /// fields such as AlcoholClass live only on the group.
        /// </summary>
        public ModelProductGroup Parent { get; set; }
        public string Num { get; set; }
        public ModelProductType Type { get; set; }
        public ModelAccountingCategory AccountingCategory { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// UseDefaultCookingTime is an independent flag; nothing here ties it to CookingTimeNormal,
        /// CookingTimePeak or the place type defaults.
        /// </summary>
        public bool UseDefaultCookingTime { get; set; }
        public int CookingTimeNormal { get; set; }
        public int CookingTimePeak { get; set; }
        public ModelCookingPlaceType PlaceType { get; set; }
        public decimal DefaultSalePrice { get; set; }
        /// <summary>
        /// This is the product's own unit; BaseModelDocumentItem has a separate MainUnit, and
        /// nothing copies one into the other.
        /// </summary>
        public ModelMeasureUnit MainUnit { get; set; }
        public decimal UnitWeight { get; set; }
        public decimal UnitCapacity { get; set; }
        public string FullName { get; set; }
        public string Description { get; set; }
        public string NameEnglish { get; set; }
        public string DescriptionEnglish { get; set; }
        public string FullNameEnglish { get; set; }
        public string NameKitchen { get; set; }
        public decimal EstimatedPurchasePrice { get; set; }
        public ModelProductCategory Category { get; set; }
        public ModelTaxCategory TaxCategory { get; set; }
        /// <summary>
        /// ExpirationDate is an int, not a DateTime.
        /// </summary>
        public int ExpirationDate { get; set; }
        public bool IsFlyerProgram { get; set; }
        public bool PrintOnAdd { get; set; }
        public bool PrechequePrintable { get; set; }
        public bool ChequePrintable { get; set; }
        public decimal PriceMarkupPercent { get; set; }
        public bool IsFixedSize { get; set; }
        public bool IsDishOfDay { get; set; }
        public bool IsTimePayProduct { get; set; }
        public decimal ColdLossPercent { get; set; }
        public decimal HotLossPercent { get; set; }
        public decimal DefaultMinimumStoreBalanceLevel { get; set; }
        public decimal DefaultMaximumStoreBalanceLevel { get; set; }
        public ModelProductTypeForCooking ProductTypeForCooking { get; set; }
        public ModelCookingType CookingType { get; set; }
        /// <summary>
        /// Each nutrition value comes as a decimal plus a parallel string with the RuGOST suffix;
        /// the two are set independently, so they can disagree.
        /// </summary>
        public decimal FatAmount { get; set; }
        public string FatAmountRuGOST { get; set; }
        public decimal FiberAmount { get; set; }
        public string FiberAmountRuGOST { get; set; }
        public decimal CarbohydrateAmount { get; set; }
        public string CarbohydrateAmountRuGOST { get; set; }
        public decimal EnergyAmount { get; set; }
        public string EnergyAmountRuGOST { get; set; }
        public decimal EnergyKJouleAmount { get; set; }
        public string EnergyKJouleAmountRuGOST { get; set; }
        public ModelSourceNature SourceNature { get; set; }
        /// <summary>
        /// Barcode here is a plain string, unlike the ModelBarcodeContainer that document lines
        /// carry.
        /// </summary>
        public string Barcode { get; set; }
        public string UzFiscalCode { get; set; }
        public ModelOuterEconomicActivityNomenclatureCode OuterEconomicActivityNomenclatureCode { get; set; }
    }

    public class ModelProductGroup
    {
        public string Name { get; set; }
        public string Num { get; set; }
        public ModelProductCategory Category { get; set; }
        public ModelAccountingCategory AccountingCategory { get; set; }
        public ModelAlcoholClass AlcoholClass { get; set; }
        public string Code { get; set; }
        public ModelTaxCategory TaxCategory { get; set; }
        public decimal PriceMarkupPercent { get; set; }
        public bool IsFixedSize { get; set; }
        public decimal DefaultMinimumStoreBalanceLevel { get; set; }
        public decimal DefaultMaximumStoreBalanceLevel { get; set; }
    }

    public class ModelProductSize
    {
        public string Name { get; set; }
        public string ShortName { get; set; }
    }

    public class ModelMeasureUnit
    {
        public string Code { get; set; }
        public string FullName { get; set; }
        public bool IsMainUnit { get; set; }
        public string Name { get; set; }
        public bool IsSystem { get; set; }
        public string SystemName { get; set; }
    }

    /// <summary>
    /// The empty, full, minimum and maximum weights are independent decimals with no ordering
    /// enforced, so MinContainerWeight may exceed MaxContainerWeight.
    /// </summary>
    public class ModelContainer
    {
        public string Name { get; set; }
        public decimal Count { get; set; }
        public decimal ContainerWeight { get; set; }
        public decimal FullContainerWeight { get; set; }
        public decimal MaxContainerWeight { get; set; }
        public decimal MinContainerWeight { get; set; }
        public bool UseInFront { get; set; }
        public string Num { get; set; }
    }

    /// <summary>
    /// A barcode value paired with the container it belongs to; Container may be null until set.
    /// </summary>
    public class ModelBarcodeContainer
    {
        public string Value { get; set; }
        public ModelContainer Container { get; set; }
    }

    public class ModelProductType
    {
        public string Value { get; set; }
        public bool Accountable { get; set; }
    }

    public class ModelProductCategory
    {
        public string Name { get; set; }
    }

    public class ModelAccountingCategory
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public bool System { get; set; }
    }

    /// <summary>
    /// VatPercent is nullable, so a missing rate stays null and can be told apart from an explicit
    /// zero.
    /// </summary>
    public class ModelTaxCategory
    {
        public string Name { get; set; }
        public decimal? VatPercent { get; set; }
    }

    public class ModelAlcoholClass
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class ModelCookingType
    {
        public string Name { get; set; }
        public bool Def { get; set; }
    }

    /// <summary>
    /// The default times are long fields, while ModelProduct keeps its cooking times as int.
    /// </summary>
    public class ModelCookingPlaceType
    {
        public string Name { get; set; }
        public long DefaultCookingTimeMs { get; set; }
        public long DefaultCookingTimePeakMs { get; set; }
    }

    public class ModelProductTypeForCooking
    {
        public string Name { get; set; }
        public bool Def { get; set; }
    }

    public class ModelSourceNature
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string ThreeLettersCode { get; set; }
        public string TwoLettersCode { get; set; }
    }

    public class ModelOuterEconomicActivityNomenclatureCode
    {
        public string Code { get; set; }
        public bool IsMarked { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// IsEvaluable is a flag beside the number, not a nullable value; Value is zero when unset,
    /// whatever the flag says.
    /// </summary>
    public class ModelEvaluableDecimalValue
    {
        public bool IsEvaluable { get; set; }
        public decimal Value { get; set; }
    }

    /// <summary>
    /// Holds only a name; ModelCorporation keeps five of these in fixed slots.
    /// </summary>
    public class ModelLocalTax
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// One local tax entry: rate and amount plus a VAT rate and VAT amount; none of the four is
    /// computed from another.
    /// </summary>
    public class ModelLocalTaxInfo
    {
        public decimal Percent { get; set; }
        public decimal Sum { get; set; }
        public decimal VatPercent { get; set; }
        public decimal VatSum { get; set; }
    }
}
