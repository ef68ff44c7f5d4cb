using System;
using System.Collections.Generic;
using Brarovo.UI.PrintTemplates.Models.Common;
using Brarovo.UI.PrintTemplates.Models.Entity;

namespace Brarovo.UI.PrintTemplates.Models.Documents.Production
{
    /// <summary>
    /// Акт производства в шаблоне печати.
    /// </summary>
    public class ModelProduction : IModelTemplate
    {
        public ModelProductionProperties Properties { get; } = new ModelProductionProperties();

        public List<ModelProductionItem> Items { get; } = new List<ModelProductionItem>();
    }

    public class ModelProductionProperties
    {
        public string Number { get; set; }
        public DateTime Date { get; set; }
        public ModelConception Conception { get; set; }
        public string Comment { get; set; }
        public ModelStore StoreFrom { get; set; }
        public ModelStore StoreTo { get; set; }
        public decimal SumTotal { get; set; }
    }

    public class ModelProductionItem : BaseModelDocumentItem
    {
        /// <summary>
        /// Остаток на складе-отправителе до документа.
        /// </summary>
        public decimal AmountFrom { get; set; }

        /// <summary>
        /// Остаток на складе-получателе до документа.
        /// </summary>
        public decimal AmountTo { get; set; }

        /// <summary>
        /// Сумма позиции: себестоимость всего количества.
        /// </summary>
        public decimal SumTotal => CostPriceSum?.Value ?? decimal.Zero;
    }
}
