/*
 * Print-template data for an outgoing invoice: a header describing the buyer, accounts and payment
 * dates, plus an ordered list of lines that add product size, store and comment to the shared item
 * fields. Header and list are created with the model and have no setters, so they are never null.
 */
using System;
using System.Collections.Generic;
using Brarovo.UI.PrintTemplates.Models.Common;
using Brarovo.UI.PrintTemplates.Models.Entity;

namespace Brarovo.UI.PrintTemplates.Models.Documents.OutgoingInvoice
{
    /// <summary>
    /// Расходная накладная в шаблоне печати.
    /// </summary>
    public class ModelOutgoingInvoice : IModelTemplate
    {
        public ModelOutgoingInvoiceProperties Properties { get; } = new ModelOutgoingInvoiceProperties();

        public List<ModelOutgoingInvoiceItem> Items { get; } = new List<ModelOutgoingInvoiceItem>();
    }

    public class ModelOutgoingInvoiceProperties
    {
        public string Number { get; set; }
        public DateTime Date { get; set; }
        public ModelConception Conception { get; set; }
        public string Comment { get; set; }
        public ModelStore DefaultStore { get; set; }
        public string ListOfStores { get; set; }
        /// <summary>
        /// BuyerType and Buyer are separate objects, and BuyerBalance is a plain decimal that
        /// defaults to zero, so a zero balance cannot be told apart from an unset one.
        /// </summary>
        public ModelCounteragentType BuyerType { get; set; }
        public ModelUser Buyer { get; set; }
        public decimal BuyerBalance { get; set; }
        public ModelAccount AccountRevenue { get; set; }
        public ModelAccount AccountTo { get; set; }
        public string Iban { get; set; }
        public string SwiftBic { get; set; }
        public string RegistrationNumber { get; set; }
        /// <summary>
        /// Nullable, unlike Date, so an absent due date stays null rather than DateTime.MinValue;
        /// PaymentDate works the same way.
        /// </summary>
        public DateTime? DueDate { get; set; }
        public DateTime? PaymentDate { get; set; }
        public decimal SumTotal { get; set; }
    }

    public class ModelOutgoingInvoiceItem : BaseModelDocumentItem
    {
        /// <summary>
        /// ProductSize is only a name pair and stays null when the line has none assigned.
        /// </summary>
        public ModelProductSize ProductSize { get; set; }
        public ModelStore Store { get; set; }
        public decimal PriceWithoutVat { get; set; }
        public decimal SumTotal { get; set; }
        public decimal SumWithoutNds { get; set; }
        public decimal NdsPercent { get; set; }
        public decimal NdsSum { get; set; }
        public decimal AmountBefore { get; set; }
        public decimal AmountAfter { get; set; }
        public decimal Discount { get; set; }
        public string Comment { get; set; }
        public decimal ProductSalePrice { get; set; }
    }
}
