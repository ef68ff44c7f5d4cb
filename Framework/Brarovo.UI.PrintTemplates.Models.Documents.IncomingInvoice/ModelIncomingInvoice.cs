/*
 * Print-template data for an incoming invoice: a header object plus an ordered list of line items,
 * each extending BaseModelDocumentItem with store, price, Nds, before/after amount and discount
 * fields. Both are created together with the model and their properties have no setter, so they
 * are never null; callers fill them in place.
 */
using System;
using System.Collections.Generic;
using Brarovo.UI.PrintTemplates.Models.Common;
using Brarovo.UI.PrintTemplates.Models.Entity;

namespace Brarovo.UI.PrintTemplates.Models.Documents.IncomingInvoice
{
    /// <summary>
    /// Приходная накладная в шаблоне печати.
    /// </summary>
    public class ModelIncomingInvoice : IModelTemplate
    {
        public ModelIncomingInvoiceProperties Properties { get; } = new ModelIncomingInvoiceProperties();

        public List<ModelIncomingInvoiceItem> Items { get; } = new List<ModelIncomingInvoiceItem>();
    }

    /// <summary>
    /// Header values are plain settable fields with no checks: unset references stay null, unset
    /// dates stay DateTime.MinValue and unset decimals stay zero.
    /// </summary>
    public class ModelIncomingInvoiceProperties
    {
        public string Number { get; set; }
        public DateTime Date { get; set; }
        public ModelConception Conception { get; set; }
        public string IncomingNumber { get; set; }
        public string Comment { get; set; }
        public ModelUser Supplier { get; set; }
        public ModelStore DefaultStore { get; set; }
        public string ListOfStores { get; set; }
        public ModelUser Employee { get; set; }
        public string InvoiceText { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateDue { get; set; }
        public string TransportInvoiceNumber { get; set; }
        public string Iban { get; set; }
        public string SwiftBic { get; set; }
        public string RegistrationNumber { get; set; }
        /// <summary>
        /// The header total is stored on its own and is not computed from the items' SumTotal
        /// values.
        /// </summary>
        public decimal SumTotal { get; set; }
    }

    /// <summary>
    /// Adds per-line fields to the shared base; SumTotal is a stored value here, not computed from
    /// amounts or prices.
    /// </summary>
    public class ModelIncomingInvoiceItem : BaseModelDocumentItem
    {
        public ModelStore Store { get; set; }
        public decimal ActualAmount { get; set; }
        public decimal PriceWithoutVat { get; set; }
        public decimal SumTotal { get; set; }
        public decimal SumWithoutNds { get; set; }
        public decimal NdsPercent { get; set; }
        public decimal NdsSum { get; set; }
        public decimal AmountBefore { get; set; }
        public decimal AmountAfter { get; set; }
        public decimal Discount { get; set; }
        public decimal ProductSalePrice { get; set; }
        /// <summary>
        /// SupplierProduct is a second, independent ModelProduct reference beside the base Product,
        /// and stays null until assigned.
        /// </summary>
        public ModelProduct SupplierProduct { get; set; }
    }
}
