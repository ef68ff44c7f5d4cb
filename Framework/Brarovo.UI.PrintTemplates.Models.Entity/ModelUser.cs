/*
 * Print-template data for the people, organisations and accounts that documents reference.
 * ModelUser serves as supplier, buyer and employee in the document headers, with linked role,
 * legal entity, passport and card objects. Stores point to departments, departments and companies
 * to a ModelJurPerson, and that to a ModelCorporation, so a template may follow several nested
 * references, each null until assigned. The classes hold settable fields only, with no validation
 * or derived values.
 */
using System;

namespace Brarovo.UI.PrintTemplates.Models.Entity
{
    public class ModelUser
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public ModelGender Gender { get; set; }
        /// <summary>
        /// Birthday is a ModelDateInfo of three separate ints, while HireDate is a single int, so
        /// the two dates use different shapes.
        /// </summary>
        public ModelDateInfo Birthday { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string CellPhone { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        /// <summary>
        /// MainRole carries plain decimal pay fields, and its AttendanceOvertime is a ModelDayTime
        /// holding a minute count.
        /// </summary>
        public ModelRole MainRole { get; set; }
        public ModelSupplierType SupplierType { get; set; }
        public ModelClientPriceCategory PriceCategory { get; set; }
        public int HireDate { get; set; }
        public ModelJurPerson JurPerson { get; set; }
        public string Note { get; set; }
        public ModelConception Conception { get; set; }
        public ModelCard AuthCard { get; set; }
        public string Pin { get; set; }
        public string LoginName { get; set; }
        public ModelPassportInfo PassportInfo { get; set; }
        public string TaxpayerIdNumber { get; set; }
        public string AccountingReasonCode { get; set; }
        public string BusinessClassificationCode { get; set; }
        public string EconomicActivityClassificationCode { get; set; }
        /// <summary>
        /// Bank and account details appear both here and on the linked ModelJurPerson as separate
        /// fields; setting one set does not change the other.
        /// </summary>
        public string Bank { get; set; }
        public string Bik { get; set; }
        public string SettlementAccount { get; set; }
        public string CorrespondentAccount { get; set; }
        public string LegalAddress { get; set; }
        public string ActualAddress { get; set; }
        /// <summary>
        /// Iban, SwiftBic and RegistrationNumber also exist on ModelJurPerson and on the document
        /// headers, each set independently.
        /// </summary>
        public string Iban { get; set; }
        public string SwiftBic { get; set; }
        public string RegistrationNumber { get; set; }
    }

    public class ModelGender
    {
        public string Value { get; set; }
    }

    /// <summary>
    /// Day, Month and Year are unchecked ints, so an impossible date such as day 31 of month 2 can
    /// be stored; a new instance holds zeros.
    /// </summary>
    public class ModelDateInfo
    {
        public int Day { get; set; }
        public int Month { get; set; }
        public int Year { get; set; }
    }

    public class ModelDayTime
    {
        public int Minutes { get; set; }
    }

    public class ModelRole
    {
        public decimal Advance { get; set; }
        public ModelDayTime AttendanceOvertime { get; set; }
        public bool CanWorkBySubstitutedCard { get; set; }
        public string Code { get; set; }
        public string Comment { get; set; }
        public string Name { get; set; }
        public decimal PaymentPerHour { get; set; }
        public decimal SteadySalary { get; set; }
    }

    public class ModelSupplierType
    {
        public string Value { get; set; }
    }

    public class ModelClientPriceCategory
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public bool AssignableManually { get; set; }
    }

    public class ModelCard
    {
        public string Slip { get; set; }
    }

    public class ModelPassportInfo
    {
        public string Series { get; set; }
        public string Number { get; set; }
        public string Issuer { get; set; }
        public ModelDateInfo IssueDate { get; set; }
    }

    public class ModelConception
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class ModelCorporated
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Extends ModelCorporated with five fixed local tax slots, LocalTax1 to LocalTax5, each null
    /// until set.
    /// </summary>
    public class ModelCorporation : ModelCorporated
    {
        public ModelLocalTax LocalTax1 { get; set; }
        public ModelLocalTax LocalTax2 { get; set; }
        public ModelLocalTax LocalTax3 { get; set; }
        public ModelLocalTax LocalTax4 { get; set; }
        public ModelLocalTax LocalTax5 { get; set; }
    }

    public class ModelJurPerson
    {
        public string Name { get; set; }
        public string Inn { get; set; }
        public string AccountingReasonCode { get; set; }
        public string BusinessClassificationCode { get; set; }
        public string EconomicActivityClassificationCode { get; set; }
        public string Address { get; set; }
        public string SettlementAccount { get; set; }
        public string Bik { get; set; }
        public string Bank { get; set; }
        public string CorrespondentAccount { get; set; }
        public string Description { get; set; }
        public ModelCorporation Corporation { get; set; }
        public string Iban { get; set; }
        public string SwiftBic { get; set; }
        public string RegistrationNumber { get; set; }
        /// <summary>
        /// RegistrationDate is nullable, so an unknown date stays null instead of
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? RegistrationDate { get; set; }
    }

    public class ModelDepartment
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public ModelJurPerson JurPerson { get; set; }
        public string RegistrationNumber { get; set; }
    }

    /// <summary>
    /// Department and DepartmentEntity are two independent ModelDepartment references, and nothing
    /// here keeps them equal; RepresentativeSupplier links back to a ModelUser.
    /// </summary>
    public class ModelStore
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
        public ModelDepartment Department { get; set; }
        public ModelDepartment DepartmentEntity { get; set; }
        public ModelUser RepresentativeSupplier { get; set; }
    }

    /// <summary>
    /// LeaderName, AccountantName and the legal fields are plain strings, separate from the
    /// JurPerson and Department objects the company also references.
    /// </summary>
    public class ModelCompany
    {
        public string AccountantName { get; set; }
        public string LeaderName { get; set; }
        public string LegalAddress { get; set; }
        public string LegalName { get; set; }
        public string TaxId { get; set; }
        public ModelJurPerson JurPerson { get; set; }
        public ModelDepartment Department { get; set; }
    }

    public class ModelAccount
    {
        public ModelAccountType Type { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class ModelAccountType
    {
        public string Value { get; set; }
    }

    public class ModelCounteragentType
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Name and ShortName are independent strings; nothing derives one from the other, here or in
    /// ModelDocumentType.
    /// </summary>
    public class ModelTransactionType
    {
        public string Name { get; set; }
        public string ShortName { get; set; }
    }

    public class ModelDocumentType
    {
        public string Name { get; set; }
        public string ShortName { get; set; }
    }

    /// <summary>
    /// Declares no members, so an instance carries no data.
    /// </summary>
    public class ModelRateSchedule
    {
    }
}
