/*
 * Models the server's warehouse documents: document and transaction types, an abstract document
 * with id, number, date and comment, and its invoice and internal-document subclasses with their
 * line types. Each concrete document reports its type through the DocumentType override, which
 * returns one of the static DocumentType instances, so code can branch on the type without
 * casting. Invoices keep their lines in Items as AbstractInvoiceItem values, while transfers and
 * production documents keep IncomingDocumentItem lines in DocItems. These lists are created with
 * the object and have no setter, so callers fill them in place.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Data
{
    /// <summary>
    /// Тип документа.
    /// </summary>
    public sealed class DocumentType : ServerEnum
    {
        /// <summary>
        /// These seven are the only DocumentType objects, because the constructor is private, so
        /// document types can be compared by reference. The first argument becomes
        /// ServerEnum._Value and is what ToString returns; the second is what GetLocalShortName
        /// hands back.
        /// </summary>
        public static readonly DocumentType IncomingInvoice = new DocumentType("INCOMING_INVOICE", "Inc. inv.");
        public static readonly DocumentType OutgoingInvoice = new DocumentType("OUTGOING_INVOICE", "Out. inv.");
        public static readonly DocumentType ReturnedInvoice = new DocumentType("RETURNED_INVOICE", "Ret. inv.");
        public static readonly DocumentType IncomingReturnedInvoice = new DocumentType("INCOMING_RETURNED_INVOICE", "Inc. ret. inv.");
        public static readonly DocumentType SalesDocument = new DocumentType("SALES_DOCUMENT", "Sales");
        public static readonly DocumentType InternalTransfer = new DocumentType("INTERNAL_TRANSFER", "Transfer");
        public static readonly DocumentType ProductionDocument = new DocumentType("PRODUCTION_DOCUMENT", "Production");

        private readonly string localShortName;

        private DocumentType(string value, string localShortName)
            : base(value)
        {
            this.localShortName = localShortName;
        }

        /// <summary>
        /// Краткое имя типа на языке пользователя.
        /// </summary>
        public string GetLocalShortName()
        {
            return localShortName;
        }
    }

    /// <summary>
    /// Тип проводки.
    /// </summary>
    public sealed class TransactionType : ServerEnum
    {
        /// <summary>
        /// Unlike DocumentType, this constructor is public, so two objects may carry the same
        /// value. ServerEnum does not override Equals, so compare _Value rather than references.
        /// </summary>
        public TransactionType(string value, string localShortName)
            : base(value)
        {
            LocalShortName = localShortName;
        }

        /// <summary>
        /// Краткое имя типа на языке пользователя.
        /// </summary>
        public string LocalShortName { get; }
    }

    /// <summary>
    /// Складской документ сервера.
    /// </summary>
    public abstract class AbstractDocument
    {
        /// <summary>
        /// Each new document gets a fresh random id; set it explicitly to refer to an existing
        /// document.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();
        /// <summary>
        /// Each concrete subclass returns a fixed static instance, so the type cannot vary from one
        /// object to another.
        /// </summary>
        public abstract DocumentType DocumentType { get; }
        public string DocumentNumber { get; set; }
        public DateTime DateIncoming { get; set; }
        public Conception Conception { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>
    /// Накладная: позиции, контрагент, склад по умолчанию и юрлицо.
    /// </summary>
    public abstract class AbstractInvoice : AbstractDocument
    {
        /// <summary>
        /// The line list is created empty and has no setter, so lines are added to or removed from
        /// this list rather than replaced. Its element type is the abstract item, so one list can
        /// hold any item subclass.
        /// </summary>
        public List<AbstractInvoiceItem> Items { get; } = new List<AbstractInvoiceItem>();

        /// <summary>
        /// Контрагент: поставщик или покупатель.
        /// </summary>
        public User Supplier { get; set; }

        public Store DefaultStore { get; set; }

        public JurPerson JurPerson { get; set; }
    }

    /// <summary>
    /// Reports IncomingInvoice as its type. The extra dates are nullable, so an unset date is null
    /// rather than DateTime.MinValue.
    /// </summary>
    public class IncomingInvoice : AbstractInvoice
    {
        public override DocumentType DocumentType => DocumentType.IncomingInvoice;
        public string IncomingDocumentNumber { get; set; }
        public User EmployeePassToAccount { get; set; }
        public string Invoice { get; set; }
        public DateTime? IncomingDate { get; set; }
        public DateTime? DueDate { get; set; }
        public string TransportInvoiceNumber { get; set; }
    }

    /// <summary>
    /// Reports OutgoingInvoice and adds accounts plus two optional dates.
    /// </summary>
    public class OutgoingInvoice : AbstractInvoice
    {
        public override DocumentType DocumentType => DocumentType.OutgoingInvoice;
        public Account RevenueDebitAccount { get; set; }
        public Account RevenueAccount { get; set; }
        public Account AccountTo { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? ManualPaymentDate { get; set; }
    }

    /// <summary>
    /// Reports ReturnedInvoice and adds only a target account.
    /// </summary>
    public class ReturnedInvoice : AbstractInvoice
    {
        public override DocumentType DocumentType => DocumentType.ReturnedInvoice;
        public Account AccountTo { get; set; }
    }

    /// <summary>
    /// Reports IncomingReturnedInvoice and adds a target account and a revenue account.
    /// </summary>
    public class IncomingReturnedInvoice : AbstractInvoice
    {
        public override DocumentType DocumentType => DocumentType.IncomingReturnedInvoice;
        public Account AccountTo { get; set; }
        public Account RevenueAccount { get; set; }
    }

    /// <summary>
    /// Reports SalesDocument and adds a revenue account and a target account.
    /// </summary>
    public class SalesDocument : AbstractInvoice
    {
        public override DocumentType DocumentType => DocumentType.SalesDocument;
        public Account RevenueAccount { get; set; }
        public Account AccountTo { get; set; }
    }

    /// <summary>
    /// A transfer between two stores. It derives from AbstractDocument, not AbstractInvoice, so it
    /// has no counterparty, legal entity or prices, and its lines are kept in DocItems.
    /// </summary>
    public class InternalTransfer : AbstractDocument
    {
        public override DocumentType DocumentType => DocumentType.InternalTransfer;
        public Store StoreFrom { get; set; }
        public Store StoreTo { get; set; }
        public List<IncomingDocumentItem> DocItems { get; } = new List<IncomingDocumentItem>();
    }

    /// <summary>
    /// Same shape as InternalTransfer, with a source and a target store, but it reports
    /// ProductionDocument as its type.
    /// </summary>
    public class ProductionDocument : AbstractDocument
    {
        public override DocumentType DocumentType => DocumentType.ProductionDocument;
        public Store StoreFrom { get; set; }
        public Store StoreTo { get; set; }
        public List<IncomingDocumentItem> DocItems { get; } = new List<IncomingDocumentItem>();
    }

    /// <summary>
    /// Позиция накладной: количество в основных единицах, цена за фасовку, суммы с НДС и без.
    /// </summary>
    public abstract class AbstractInvoiceItem
    {
        /// <summary>
        /// Each new line gets a fresh random id, just as documents do.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();
        public Product Product { get; set; }
        public ProductSize ProductSize { get; set; }
        public Store Store { get; set; }
        /// <summary>
        /// Amount is counted in main units. When ContainerId is set, Product.GetContainerById maps
        /// it to a Container whose Count gives the number of main units per container. An id that
        /// matches none of the product's containers yields a one-unit container.
        /// </summary>
        public decimal Amount { get; set; }
        public Guid? ContainerId { get; set; }
        /// <summary>
        /// The money fields are nullable, so an unset price or sum can be told apart from zero.
        /// </summary>
        public decimal? Price { get; set; }
        public decimal? Sum { get; set; }
        public decimal? SumWithoutNds { get; set; }
        public decimal? NdsPercent { get; set; }
        public decimal? DiscountSum { get; set; }
        public string CustomsDeclarationNumber { get; set; }
        public string Comment { get; set; }
        public LocalTaxInfo LocalTaxInfo1 { get; set; }
        public LocalTaxInfo LocalTaxInfo2 { get; set; }
        public LocalTaxInfo LocalTaxInfo3 { get; set; }
        public LocalTaxInfo LocalTaxInfo4 { get; set; }
        public LocalTaxInfo LocalTaxInfo5 { get; set; }
    }

    /// <summary>
    /// A null ActualAmount means no accepted quantity has been recorded, which differs from
    /// recording zero.
    /// </summary>
    public class IncomingInvoiceItem : AbstractInvoiceItem
    {
        /// <summary>
        /// Фактически принятое количество.
        /// </summary>
        public decimal? ActualAmount { get; set; }
    }

    /// <summary>
    /// Has no fields of its own; only its type sets it apart from the other line kinds.
    /// </summary>
    public class OutgoingInvoiceItem : AbstractInvoiceItem
    {
    }

    public class ReturnedInvoiceItem : AbstractInvoiceItem
    {
    }

    /// <summary>
    /// IncomePrice is not nullable, so an unset value reads as 0.
    /// </summary>
    public class IncomingReturnedInvoiceItem : AbstractInvoiceItem
    {
        /// <summary>
        /// Цена единицы в исходной приходной накладной.
        /// </summary>
        public decimal IncomePrice { get; set; }
    }

    /// <summary>
    /// Has no fields of its own; only its type sets it apart from the other line kinds.
    /// </summary>
    public class SalesDocumentItem : AbstractInvoiceItem
    {
    }

    /// <summary>
    /// Позиция внутреннего документа (перемещения, акта производства).
    /// </summary>
    public class IncomingDocumentItem
    {
        /// <summary>
        /// A lighter line than AbstractInvoiceItem: product, size, amount and an optional
        /// container, with no store, price or tax fields.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();
        public Product Product { get; set; }
        public ProductSize ProductSize { get; set; }
        public decimal Amount { get; set; }
        public Guid? ContainerId { get; set; }
    }

    /// <summary>
    /// Строка списка документов.
    /// </summary>
    public abstract class AbstractDocumentListRecord
    {
        /// <summary>
        /// Nullable, so a list record can exist without a linked document id.
        /// </summary>
        public Guid? DocumentID { get; set; }

        public DocumentType Type { get; set; }

        /// <summary>
        /// Заголовок приходной накладной, к которой относится документ.
        /// </summary>
        public string IncomingInvoiceCaptionString { get; set; }
    }
}
