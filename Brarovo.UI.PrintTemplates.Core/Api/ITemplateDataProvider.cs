using System.Collections.Generic;
using Brarovo.UI.PrintTemplates.Models.Common;

namespace Brarovo.UI.PrintTemplates.Core.Api
{
    /// <summary>
    /// Поставщик данных для шаблонов печати.
    /// </summary>
    public interface ITemplateDataProvider
    {
        /// <summary>
        /// Преобразует данные документов в модели шаблонов (по одной модели на документ).
        /// </summary>
        List<IModelTemplate> ConvertToModels();

        /// <summary>
        /// Число документов, данные которых уже есть у поставщика.
        /// </summary>
        int ModelCount { get; }
    }
}
