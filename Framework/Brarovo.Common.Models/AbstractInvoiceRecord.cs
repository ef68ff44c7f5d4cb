/*
 * Holds one invoice row's product, store, amounts, sums, taxes and stock figures as settable
 * properties. Product, Store and Amount are read-only aliases of InvoiceProduct, RecordStore and
 * AmountInMeasureUnit. PriceWithoutVat is the only derived value: SumWithoutNDS divided by
 * AmountInContainer, rounded to money precision. It returns zero when AmountInContainer is zero
 * instead of dividing.
 */
using Brarovo.Data;
using Brarovo.Framework.Common.Currency;

namespace Brarovo.Common.Models
{
    /// <summary>
    /// Строка возвратной накладной в интерфейсе.
    /// </summary>
    public class AbstractInvoiceRecord
    {
        public AbstractInvoiceItem Item { get; set; }

        public Product InvoiceProduct { get; set; }

        public Product Product => InvoiceProduct;

        public Store RecordStore { get; set; }

        public Store Store => RecordStore;

        public BarcodeRecord BarCode { get; set; }

        public Container ProductContainer { get; set; }

        public decimal AmountInMeasureUnit { get; set; }

        public decimal Amount => AmountInMeasureUnit;

        public decimal AmountInContainer { get; set; }

        /// <summary>
        /// Цена за фасовку.
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// Цена за фасовку без НДС.
        /// </summary>
        public decimal PriceWithoutVat => AmountInContainer == decimal.Zero ? decimal.Zero : CurrencyHelper.MoneyPrecisionMoneyRound(SumWithoutNDS / AmountInContainer);

        public decimal RecordSum { get; set; }
        /// <summary>
        /// The dividend of PriceWithoutVat: for example, 40 over an AmountInContainer of 10 gives 4
        /// before rounding.
        /// </summary>
        public decimal SumWithoutNDS { get; set; }
        public decimal NDSPercent { get; set; }
        public decimal NDSSum { get; set; }
        public decimal RecordDiscount { get; set; }
        public EvaluableDecimalValue CostPrice { get; set; }
        public decimal CostPriceSummary { get; set; }
        public decimal RemainsBefore { get; set; }
        public decimal RemainsAfter { get; set; }
        public decimal IncomePricePerUnit { get; set; }
        public decimal IncomePriceSum { get; set; }
        public string CustomsDeclarationNumber { get; set; }
        /// <summary>
        /// Five independent local-tax slots, each a separate LocalTaxInfo.
        /// </summary>
        public LocalTaxInfo LocalTax1 { get; set; }
        public LocalTaxInfo LocalTax2 { get; set; }
        public LocalTaxInfo LocalTax3 { get; set; }
        public LocalTaxInfo LocalTax4 { get; set; }
        public LocalTaxInfo LocalTax5 { get; set; }
    }
}
