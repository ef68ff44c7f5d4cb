using Brarovo.Data;

namespace Brarovo.Common.Models.Records
{
    /// <summary>
    /// Строка списка документов: возвратная накладная от покупателя.
    /// </summary>
    public class IncomingReturnedInvoiceListRecord : AbstractDocumentListRecord
    {
        /// <summary>
        /// Заголовок расходной накладной, по которой вернули товар.
        /// </summary>
        public string OutgoingInvoiceCaption { get; set; }
    }
}
