/*
 * Print-template data for a sales invoice: shared report properties, a header with revenue and
 * target accounts, and an ordered list of lines with sums, Nds, amount and discount figures. All
 * three are created with the model and have no setters, so they are never null.
 */
using System;
using System.Collections.Generic;
using Brarovo.UI.PrintTemplates.Models.Common;
using Brarovo.UI.PrintTemplates.Models.Entity;

namespace Brarovo.UI.PrintTemplates.Models.Documents.SalesInvoice
{
    /// <summary>
    /// Акт реализации в шаблоне печати.
    /// </summary>
    public class ModelSalesInvoice : IModelTemplate
    {
        public CommonReportProperties CommonReportProperties { get; } = new CommonReportProperties();

        public ModelSalesInvoiceProperties Properties { get; } = new ModelSalesInvoiceProperties();

        public List<ModelSalesInvoiceItem> Items { get; } = new List<ModelSalesInvoiceItem>();
    }

    public class ModelSalesInvoiceProperties
    {
        public string Number { get; set; }
        public DateTime Date { get; set; }
        public ModelConception Conception { get; set; }
        public string Comment { get; set; }
        public ModelStore DefaultStore { get; set; }
        /// <summary>
        /// AccountRevenue and AccountTo are independent ModelAccount references, and both stay null
        /// until assigned.
        /// </summary>
        public ModelAccount AccountRevenue { get; set; }
        public ModelAccount AccountTo { get; set; }
        public decimal SumTotal { get; set; }
    }

    public class ModelSalesInvoiceItem : BaseModelDocumentItem
    {
        public ModelStore Store { get; set; }
        public decimal SumTotal { get; set; }
        public decimal SumWithoutNds { get; set; }
        public decimal NdsPercent { get; set; }
        public decimal NdsSum { get; set; }
        public decimal AmountBefore { get; set; }
        public decimal AmountAfter { get; set; }
        public decimal Discount { get; set; }
        /// <summary>
        /// Five fixed local tax slots named LocalTaxInfo1 to LocalTaxInfo5, while
        /// ModelIncomingReturnedInvocieItem names the same type LocalTax1 to LocalTax5; templates
        /// must use the matching names.
        /// </summary>
        public ModelLocalTaxInfo LocalTaxInfo1 { get; set; }
        public ModelLocalTaxInfo LocalTaxInfo2 { get; set; }
        public ModelLocalTaxInfo LocalTaxInfo3 { get; set; }
        public ModelLocalTaxInfo LocalTaxInfo4 { get; set; }
        public ModelLocalTaxInfo LocalTaxInfo5 { get; set; }
    }
}
