using System;

namespace Brarovo.Data
{
    /// <summary>
    /// Узел структуры предприятия: корпорация, юрлицо, подразделение, склад.
    /// </summary>
    public class CorporatedEntity : NamedEntity
    {
        public string Description { get; set; }

        /// <summary>
        /// Вышестоящий узел.
        /// </summary>
        public CorporatedEntity Parent { get; set; }

        /// <summary>
        /// Ближайший вышестоящий узел данного типа.
        /// </summary>
        protected T FindParent<T>()
            where T : CorporatedEntity
        {
            var entity = Parent;
            while (entity != null && !(entity is T))
                entity = entity.Parent;
            return (T)entity;
        }
    }

    public class Corporation : CorporatedEntity
    {
        public LocalTaxSettings LocalTaxSettings { get; set; }
    }

    public class JurPerson : CorporatedEntity
    {
        public string Inn { get; set; }
        public string AccountingReasonCode { get; set; }
        public string BusinessClassificationCode { get; set; }
        public string EconomicActivityClassificationCode { get; set; }
        public string Address { get; set; }
        public string SettlementAccount { get; set; }
        public string Bik { get; set; }
        public string Bank { get; set; }
        public string CorrespondentAccount { get; set; }
        public string Iban { get; set; }
        public string SwiftBic { get; set; }
        public string RegistrationNumber { get; set; }
        public DateTime? RegistrationDate { get; set; }
    }

    /// <summary>
    /// Подразделение (или его часть).
    /// </summary>
    public class DepartmentEntity : CorporatedEntity
    {
        public string RegistrationNumber { get; set; }

        /// <summary>
        /// Юрлицо, к которому относится подразделение.
        /// </summary>
        public JurPerson GetJurPerson()
        {
            return FindParent<JurPerson>();
        }
    }

    /// <summary>
    /// Склад; стоит под подразделением.
    /// </summary>
    public class Store : CorporatedEntity
    {
        public string Code { get; set; }

        public User RepresentativeSupplier { get; set; }

        public DepartmentEntity DepartmentEntity => GetDepartmentEntity();

        /// <summary>
        /// Ближайшее подразделение (или его часть), которому принадлежит склад.
        /// </summary>
        public DepartmentEntity GetDepartmentEntity()
        {
            return FindParent<DepartmentEntity>();
        }

        /// <summary>
        /// Подразделение склада: верхнее из подразделений над ним.
        /// </summary>
        public DepartmentEntity GetDepartment()
        {
            var department = GetDepartmentEntity();
            while (department?.Parent is DepartmentEntity parent)
                department = parent;
            return department;
        }
    }

    public class Conception : NamedEntity
    {
        public string Code { get; set; }
    }

    /// <summary>
    /// Местные налоги корпорации.
    /// </summary>
    public class LocalTaxSettings
    {
        public LocalTax LocalTax1 { get; set; }
        public LocalTax LocalTax2 { get; set; }
        public LocalTax LocalTax3 { get; set; }
        public LocalTax LocalTax4 { get; set; }
        public LocalTax LocalTax5 { get; set; }
    }

    public class LocalTax : NamedEntity
    {
    }

    /// <summary>
    /// Местный налог позиции документа: процент, сумма и НДС с него.
    /// </summary>
    public class LocalTaxInfo
    {
        public decimal Percent { get; set; }
        public decimal Sum { get; set; }
        public decimal VatPercent { get; set; }
        public decimal VatSum { get; set; }

        /// <summary>
        /// Сведения, если налог что-то начисляет, иначе null.
        /// </summary>
        public LocalTaxInfo ValidInfoOrNull => Percent != decimal.Zero || Sum != decimal.Zero ? this : null;
    }
}
