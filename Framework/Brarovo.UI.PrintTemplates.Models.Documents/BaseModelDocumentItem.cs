/*
 * Base for document line models such as ModelSalesInvoiceItem, holding the product, packaging,
 * quantities and cost. CostPrice and CostPriceSum are objects that stay null until set, and the
 * transfer and production lines turn a null CostPriceSum into a zero SumTotal.
 */
using Brarovo.UI.PrintTemplates.Models.Entity;

namespace Brarovo.UI.PrintTemplates.Models.Documents
{
    /// <summary>
    /// Позиция документа в шаблоне печати: товар, фасовка, количества, цена фасовки и себестоимость.
    /// </summary>
    public abstract class BaseModelDocumentItem
    {
        public ModelProduct Product { get; set; }
        public ModelBarcodeContainer Barcode { get; set; }
        public ModelContainer Container { get; set; }
        public ModelMeasureUnit MainUnit { get; set; }
        public decimal Amount { get; set; }
        public decimal ContainerCount { get; set; }
        public decimal SumContainer { get; set; }
        public ModelEvaluableDecimalValue CostPrice { get; set; }
        public ModelEvaluableDecimalValue CostPriceSum { get; set; }
    }
}
