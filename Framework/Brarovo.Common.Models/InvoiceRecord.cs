using System;
using Brarovo.Data;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.Currency;

namespace Brarovo.Common.Models
{
    /// <summary>
    /// Строка накладной в интерфейсе: товар, количества и суммы берутся из позиции документа.
    /// </summary>
    public class InvoiceRecord
    {
        private readonly AbstractInvoiceItem item;
        private readonly User supplier;

        /// <param name="item">Позиция накладной</param>
        /// <param name="supplier">Контрагент накладной</param>
        /// <param name="records">Строки накладной в интерфейсе; для значений строки не нужны</param>
        public InvoiceRecord(AbstractInvoiceItem item, User supplier, System.ComponentModel.BindingList<InvoiceRecord> records)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            this.item = item;
            this.supplier = supplier;
        }

        public Product Product => item.Product;

        public ProductSize ProductSize => item.ProductSize;

        public Store Store => item.Store;

        public Container Container => Product.GetContainerById(item.ContainerId.GetValueOrDefault());

        /// <summary>
        /// Количество в основных единицах измерения.
        /// </summary>
        public decimal InCount => item.Amount;

        /// <summary>
        /// Количество фасовок.
        /// </summary>
        public decimal PackageAmount => InCount / Container.Count;

        public decimal? ActualAmount => (item as IncomingInvoiceItem)?.ActualAmount;

        /// <summary>
        /// Цена за фасовку.
        /// </summary>
        public decimal Price => item.Price.GetValueOrDefault();

        /// <summary>
        /// Цена за фасовку без НДС.
        /// </summary>
        public decimal PriceWithoutVat => PackageAmount == decimal.Zero ? decimal.Zero : CurrencyHelper.MoneyPrecisionMoneyRound(SummWithoutNDS / PackageAmount);

        /// <summary>
        /// Сумма с НДС.
        /// </summary>
        public decimal InPrice => item.Sum.GetValueOrDefault();

        public decimal SummWithoutNDS => item.SumWithoutNds.GetValueOrDefault();

        /// <summary>
        /// Процент НДС.
        /// </summary>
        public decimal Nds => item.NdsPercent.GetValueOrDefault();

        public decimal NDSSumm => InPrice - SummWithoutNDS;

        public decimal Discount => item.DiscountSum.GetValueOrDefault();

        public string Comment => item.Comment;

        /// <summary>
        /// Товар поставщика, которым он поставляет товар строки.
        /// </summary>
        public Product SupplierProduct => supplier?.SupplierProducts.GetOrDefault(Product);

        public LocalTaxInfo LocalTax1 => item.LocalTaxInfo1;
        public LocalTaxInfo LocalTax2 => item.LocalTaxInfo2;
        public LocalTaxInfo LocalTax3 => item.LocalTaxInfo3;
        public LocalTaxInfo LocalTax4 => item.LocalTaxInfo4;
        public LocalTaxInfo LocalTax5 => item.LocalTaxInfo5;

        public BarcodeRecord Barcode { get; set; }

        /// <summary>
        /// Остаток товара на складе до документа.
        /// </summary>
        public decimal ChangeBefore { get; set; }

        /// <summary>
        /// Остаток товара на складе после документа.
        /// </summary>
        public decimal ChangeAfter { get; set; }

        public EvaluableDecimalValue CostPrice { get; set; }

        public EvaluableDecimalValue CostPriceSummary { get; set; }
    }

    /// <summary>
    /// Штрихкод, выбранный в строке документа.
    /// </summary>
    public class BarcodeRecord
    {
        public BarcodeContainer BarcodeContainer { get; set; }
    }
}
