/*
 * Settable holder of an enterprise's legal details: leader and accountant names, legal address and
 * name, tax id, and the related legal-person and department entities.
 */
using Brarovo.Data;

namespace Brarovo.Common
{
    /// <summary>
    /// Реквизиты предприятия.
    /// </summary>
    public class CompanySetup
    {
        public string AccountantName { get; set; }
        public string LeaderName { get; set; }
        public string LegalAddress { get; set; }
        public string LegalName { get; set; }
        public string TaxId { get; set; }
        public JurPerson JurPerson { get; set; }
        public DepartmentEntity Department { get; set; }
    }
}
