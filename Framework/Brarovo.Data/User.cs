/*
 * Models server users and the reference types they carry. User holds personal, contact, banking,
 * role and legal-entity data, and small ServerEnum and NamedEntity types cover gender, supplier
 * type, roles, cards, passports, price categories and accounts. User extends NamedEntity, so
 * sorting and display go through NameLocal, while the last, first and middle names are stored
 * separately. AccountType links each account type to the CounteragentType it settles with.
 * SupplierProducts is created empty and has no setter, so mappings are added in place.
 */
using System.Collections.Generic;

namespace Brarovo.Data
{
    /// <summary>
    /// Пользователь: сотрудник, поставщик или покупатель.
    /// </summary>
    public class User : NamedEntity
    {
        public string Code { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        /// <summary>
        /// Gender and SupplierType are ServerEnum values with public constructors, so compare them
        /// by _Value, not by reference.
        /// </summary>
        public Gender Gender { get; set; }
        /// <summary>
        /// Stored as a DateInfo with separate integer day, month and year fields rather than a
        /// DateTime.
        /// </summary>
        public DateInfo Birthday { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string CellPhone { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        public Role MainRole { get; set; }
        public SupplierType SupplierType { get; set; }
        public ClientPriceCategory PriceCategory { get; set; }
        public int? HireDate { get; set; }
        public JurPerson JurPerson { get; set; }
        public string Note { get; set; }
        public Conception Conception { get; set; }
        public Card AuthCard { get; set; }
        public string Pin { get; set; }
        public string LoginName { get; set; }
        public PassportInfo PassportInfo { get; set; }
        public string TaxpayerIdNumber { get; set; }
        public string AccountingReasonCode { get; set; }
        public string BusinessClassificationCode { get; set; }
        public string EconomicActivityClassificationCode { get; set; }
        public string Bank { get; set; }
        public string Bik { get; set; }
        public string SettlementAccount { get; set; }
        public string CorrespondentAccount { get; set; }
        public string LegalAddress { get; set; }
        public string ActualAddress { get; set; }
        public string Iban { get; set; }
        public string SwiftBic { get; set; }
        public string RegistrationNumber { get; set; }

        /// <summary>
        /// Товары поставщика, которыми он поставляет наши товары.
        /// </summary>
        public Dictionary<Product, Product> SupplierProducts { get; } = new Dictionary<Product, Product>();
    }

    /// <summary>
    /// Carries nothing but its server value name.
    /// </summary>
    public sealed class Gender : ServerEnum
    {
        public Gender(string value)
            : base(value)
        {
        }
    }

    public sealed class SupplierType : ServerEnum
    {
        public SupplierType(string value)
            : base(value)
        {
        }
    }

    public class Role : NamedEntity
    {
        public string Code { get; set; }
        public string Comment { get; set; }
        public decimal? Advance { get; set; }
        /// <summary>
        /// A DayTime counts minutes from midnight, so its ToString shows the value as hh:mm.
        /// </summary>
        public DayTime AttendanceOvertime { get; set; }
        public bool CanWorkBySubstitutedCard { get; set; }
        public decimal? PaymentPerHour { get; set; }
        public decimal? SteadySalary { get; set; }
    }

    /// <summary>
    /// Holds only a Slip string.
    /// </summary>
    public class Card
    {
        public string Slip { get; set; }
    }

    public class PassportInfo
    {
        public string Series { get; set; }
        public string Number { get; set; }
        public string Issuer { get; set; }
        /// <summary>
        /// Also a DateInfo, so the day, month and year are separate integers.
        /// </summary>
        public DateInfo IssueDate { get; set; }
    }

    public class ClientPriceCategory : NamedEntity
    {
        public string Code { get; set; }
        public bool AssignableManually { get; set; }
    }

    /// <summary>
    /// The account's type determines, through AccountType, which kind of counterparty the account
    /// settles with.
    /// </summary>
    public class Account : NamedEntity
    {
        public AccountType Type { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
    }

    public sealed class AccountType : ServerEnum
    {
        /// <summary>
        /// Each account type carries its CounteragentType; callers build both, since both
        /// constructors are public.
        /// </summary>
        public AccountType(string value, CounteragentType counteragentType)
            : base(value)
        {
            CounteragentType = counteragentType;
        }

        /// <summary>
        /// Тип контрагента, с которым ведутся расчёты по счетам этого типа.
        /// </summary>
        public CounteragentType CounteragentType { get; }
    }

    public sealed class CounteragentType : ServerEnum
    {
        public CounteragentType(string value)
            : base(value)
        {
        }
    }

    /// <summary>
    /// Расписание надбавок.
    /// </summary>
    public class RateSchedule
    {
    }
}
