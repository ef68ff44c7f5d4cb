using System;
using Brarovo.Data;

namespace Brarovo.Common.Models
{
    /// <summary>
    /// Строка внутреннего документа (перемещения, акта производства) в интерфейсе.
    /// </summary>
    public class IncomingDocumentRecord
    {
        private readonly IncomingDocumentItem item;

        public IncomingDocumentRecord(IncomingDocumentItem item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            this.item = item;
        }

        public Product Product => item.Product;

        public ProductSize ProductSize => item.ProductSize;

        public Container Container => Product.GetContainerById(item.ContainerId.GetValueOrDefault());

        /// <summary>
        /// Количество в основных единицах измерения.
        /// </summary>
        public decimal Amount => item.Amount;

        /// <summary>
        /// Количество фасовок.
        /// </summary>
        public decimal ContainerAmount => Amount / Container.Count;

        public BarcodeRecord Barcode { get; set; }

        /// <summary>
        /// Себестоимость основной единицы измерения.
        /// </summary>
        public decimal CostForOne { get; set; }

        /// <summary>
        /// Себестоимость всего количества.
        /// </summary>
        public decimal CostWhole { get; set; }

        /// <summary>
        /// Цена фасовки по себестоимости.
        /// </summary>
        public decimal Price => CostForOne * Container.Count;

        public decimal RestInStoreFromBefore { get; set; }

        public decimal RestInStoreToBefore { get; set; }
    }
}
