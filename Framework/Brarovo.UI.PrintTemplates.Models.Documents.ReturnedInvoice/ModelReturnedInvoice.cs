/*
 * Print-template data for a returned invoice: a header naming the supplier, default store and
 * target account, and an ordered list of lines with price, Nds, amount and discount figures. Both
 * are created with the model and have no setters, so they are never null.
 */
using System;
using System.Collections.Generic;
using Brarovo.UI.PrintTemplates.Models.Common;
using Brarovo.UI.PrintTemplates.Models.Entity;

namespace Brarovo.UI.PrintTemplates.Models.Documents.ReturnedInvoice
{
    /// <summary>
    /// Возвратная накладная поставщику в шаблоне печати.
    /// </summary>
    public class ModelReturnedInvoice : IModelTemplate
    {
        public ModelReturnedInvoiceProperties Properties { get; } = new ModelReturnedInvoiceProperties();

        public List<ModelReturnedInvoiceItem> Items { get; } = new List<ModelReturnedInvoiceItem>();
    }

    public class ModelReturnedInvoiceProperties
    {
        public string Number { get; set; }
        public DateTime Date { get; set; }
        public ModelConception Conception { get; set; }
        public string Comment { get; set; }
        public ModelStore DefaultStore { get; set; }
        public ModelAccount AccountTo { get; set; }
        public ModelUser Supplier { get; set; }
        public string Invoice { get; set; }
        public string Iban { get; set; }
        public string SwiftBic { get; set; }
        public string RegistrationNumber { get; set; }
        /// <summary>
        /// The header total is stored separately from the items' SumTotal values and is not derived
        /// from them here.
        /// </summary>
        public decimal SumTotal { get; set; }
    }

    /// <summary>
    /// Carries PriceWithoutVat but, unlike ModelIncomingReturnedInvocieItem, no income price fields
    /// and no local tax slots.
    /// </summary>
    public class ModelReturnedInvoiceItem : BaseModelDocumentItem
    {
        public ModelStore Store { get; set; }
        public decimal PriceWithoutVat { get; set; }
        public decimal SumTotal { get; set; }
        public decimal SumWithoutNds { get; set; }
        public decimal NdsPercent { get; set; }
        public decimal NdsSum { get; set; }
        public decimal AmountBefore { get; set; }
        public decimal AmountAfter { get; set; }
        public decimal Discount { get; set; }
    }
}
