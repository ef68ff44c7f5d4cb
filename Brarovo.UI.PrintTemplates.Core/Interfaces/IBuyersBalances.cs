using Brarovo.Data;
using System;

namespace Brarovo.UI.PrintTemplates.Core.Interfaces
{
    /// <summary>
    /// Интерфейс для получения данных по балансам покупателей
    /// </summary>
    public interface IBuyersBalances
    {
        /// <summary>
        /// Получить баланс покупателя на указанную дату.
        /// </summary>
        decimal GetBuyerBalance(User buyer, DateTime date);

        /// <summary>
        /// Вызывается, чтобы получить актуальные данные. Обычно перед выводом первого отчета.
        /// </summary>
        void UpdateBalances();
    }
}
