/*
 * Print-template data for an incoming returned invoice: CommonReportProperties, a header and an
 * ordered item list, all created with the model and exposed without setters. Unlike
 * ModelIncomingInvoice, it carries the shared report block, account references, income prices and
 * five local tax slots per line.
 */
using System;
using System.Collections.Generic;
using Brarovo.UI.PrintTemplates.Models.Common;
using Brarovo.UI.PrintTemplates.Models.Entity;

namespace Brarovo.UI.PrintTemplates.Models.Documents.IncomingReturnedInvoice
{
    /// <summary>
    /// Возвратная накладная от покупателя в шаблоне печати.
    /// </summary>
    public class ModelIncomingReturnedInvoice : IModelTemplate
    {
        /// <summary>
        /// The same CommonReportProperties type also appears in ModelSalesInvoice; here it starts
        /// empty, so PrintDate is DateTime.MinValue and UserName is null until set.
        /// </summary>
        public CommonReportProperties CommonReportProperties { get; } = new CommonReportProperties();

        public ModelIncomingReturnedInvoiceProperties Properties { get; } = new ModelIncomingReturnedInvoiceProperties();

        public List<ModelIncomingReturnedInvocieItem> Items { get; } = new List<ModelIncomingReturnedInvocieItem>();
    }

    public class ModelIncomingReturnedInvoiceProperties
    {
        public string Number { get; set; }
        public DateTime Date { get; set; }
        public ModelConception Conception { get; set; }
        public string Comment { get; set; }
        public ModelStore DefaultStore { get; set; }
        /// <summary>
        /// AccountTo and RevenueAccount are independent ModelAccount references, and both stay null
        /// until assigned.
        /// </summary>
        public ModelAccount AccountTo { get; set; }
        public ModelAccount RevenueAccount { get; set; }
        public ModelUser Supplier { get; set; }
        public string Invoice { get; set; }
        public string Iban { get; set; }
        public string SwiftBic { get; set; }
        public string RegistrationNumber { get; set; }
        public decimal SumTotal { get; set; }
    }

    public class ModelIncomingReturnedInvocieItem : BaseModelDocumentItem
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
        /// IncomePricePerUnit and IncomePriceSum are both stored; neither is derived from the other
        /// or from Amount.
        /// </summary>
        public decimal IncomePricePerUnit { get; set; }
        public decimal IncomePriceSum { get; set; }
        /// <summary>
        /// Five fixed, separately named slots rather than a list; each is an independent
        /// ModelLocalTaxInfo that stays null until assigned.
        /// </summary>
        public ModelLocalTaxInfo LocalTax1 { get; set; }
        public ModelLocalTaxInfo LocalTax2 { get; set; }
        public ModelLocalTaxInfo LocalTax3 { get; set; }
        public ModelLocalTaxInfo LocalTax4 { get; set; }
        public ModelLocalTaxInfo LocalTax5 { get; set; }
    }
}
