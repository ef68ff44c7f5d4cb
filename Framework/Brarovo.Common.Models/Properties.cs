/*
 * Plain settable property bags that carry document header data into printing. Each class covers
 * one kind of document and adds its own fields to the shared number, date, conception and comment.
 * The file also holds the goods-move report filter and read-only contracts for the menu report and
 * its rows. None of the classes holds logic: the code that builds a print job fills them, and
 * consumers only read them.
 */
using System;
using System.Collections.Generic;
using Brarovo.Data;

namespace Brarovo.Common.Models
{
    /// <summary>
    /// Свойства документа для печати.
    /// </summary>
    public abstract class DocumentProperties
    {
        public string Number { get; set; }
        public DateTime Date { get; set; }
        public Conception Conception { get; set; }
        public string Comment { get; set; }
    }

    public class IncomingInvoiceProperties : DocumentProperties
    {
        public string IncomingNumber { get; set; }
        public User Supplier { get; set; }
        public Store DefaultStore { get; set; }
        public string ListOfStores { get; set; }
        public User Employee { get; set; }
        public string InvoiceText { get; set; }
        /// <summary>
        /// These dates are nullable, so they can be left unset, unlike the inherited Date, which
        /// always holds a value.
        /// </summary>
        public DateTime? DateFrom { get; set; }
        public DateTime? DateDue { get; set; }
        public string TransportInvoiceNumber { get; set; }
        public string Iban { get; set; }
        public string SwiftBic { get; set; }
        public string RegistrationNumber { get; set; }
    }

    public class OutgoingInvoiceProperties : DocumentProperties
    {
        public CounteragentType BuyerType { get; set; }
        public User Buyer { get; set; }
        public Store DefaultStore { get; set; }
        public string ListOfStores { get; set; }
        public Account AccountRevenue { get; set; }
        public Account AccountTo { get; set; }
        public string Iban { get; set; }
        public string SwiftBic { get; set; }
        public string RegistrationNumber { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? PaymentDate { get; set; }
    }

    public class InternalTransferProperties : DocumentProperties
    {
        public Store StoreFrom { get; set; }
        public Store StoreTo { get; set; }
    }

    /// <summary>
    /// Has the same shape as InternalTransferProperties but is a separate type, so the two kinds of
    /// document can be told apart by type.
    /// </summary>
    public class ProductionProperties : DocumentProperties
    {
        public Store StoreFrom { get; set; }
        public Store StoreTo { get; set; }
    }

    public class ReturnedInvoiceProperties : DocumentProperties
    {
        public Store DefaultStore { get; set; }
        public string InvoiceText { get; set; }
        public User Supplier { get; set; }
        public Account AccountTo { get; set; }
        public string Iban { get; set; }
        public string SwiftBic { get; set; }
        public string RegistrationNumber { get; set; }
    }

    /// <summary>
    /// Adds only the revenue account. Everything else is inherited, so code that takes
    /// ReturnedInvoiceProperties also accepts this type.
    /// </summary>
    public class IncomingReturnedInvoiceProperties : ReturnedInvoiceProperties
    {
        public Account RevenueAccount { get; set; }
    }

    public class SalesInvoiceProperties : DocumentProperties
    {
        public Store DefaultStore { get; set; }
        public Account AccountRevenue { get; set; }
        public Account AccountTo { get; set; }
    }

    public class GoodsMoveReportProperties
    {
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public ProductCategory Category { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new instance never has null here and callers can add
        /// stores directly. The setter can still replace the list, including with null.
        /// </summary>
        public List<Store> Stores { get; set; } = new List<Store>();
    }

    /// <summary>
    /// Свойства отчёта по меню.
    /// </summary>
    public interface IMenuReportProperties
    {
        /// <summary>
        /// Exposes only getters, so consumers of the report read the date, price category,
        /// department and schedule names but cannot change them.
        /// </summary>
        DateTime Date { get; }
        ClientPriceCategory UserSelectedPriceCategory { get; }
        DepartmentEntity SelectedDepartment { get; }
        string ScheduleNames { get; }
    }

    /// <summary>
    /// Строка отчёта по меню: блюдо в размере, его цены и расписание.
    /// </summary>
    public interface IMenuReportRecord
    {
        /// <summary>
        /// ProductSizeKey compares by value, so rows can be grouped or looked up by dish and size.
        /// </summary>
        ProductSizeKey ProductSizeKey { get; }
        string ScheduleName { get; }
        string SchedulePeriods { get; }
        decimal Price { get; }
        decimal NextPrice { get; }
        DateTime? NextPriceDate { get; }
        string DocumentNumber { get; }
    }
}
