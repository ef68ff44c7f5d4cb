using Brarovo.Data;

namespace Brarovo.Common.Models
{
    /// <summary>
    /// Строка отчёта о движении товаров: товар и его движения за период.
    /// </summary>
    public class GoodsMoveRecord
    {
        public Product Product { get; set; }
        public decimal SalePrice { get; set; }
        public DataContainer RemainsStart { get; set; }
        public DataContainer Invoice { get; set; }
        public DataContainer Sale { get; set; }
        public DataContainer Transfer { get; set; }
        public DataContainer Writeoff { get; set; }
        public DataContainer InventoryExcess { get; set; }
        public DataContainer InventoryShortage { get; set; }
        public DataContainer RemainsEnd { get; set; }

        /// <summary>
        /// Ячейка отчёта: количество, НДС и сумма.
        /// </summary>
        public class DataContainer
        {
            public decimal? Amount { get; set; }
            public decimal? Nds { get; set; }
            public decimal? Sum { get; set; }
        }
    }
}
