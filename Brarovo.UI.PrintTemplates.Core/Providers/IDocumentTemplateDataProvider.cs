using Brarovo.UI.PrintTemplates.Core.Api;

namespace Brarovo.UI.PrintTemplates.Core.Providers
{
    /// <summary>
    /// Поставщик данных для шаблонов оперативных документов.
    /// </summary>
    public interface IDocumentTemplateDataProvider : ITemplateDataProvider
    {
        /// <summary>
        /// Является ли документом, который сохранен в базе.
        /// </summary>
        bool IsSavedDocument { get; }

        /// <summary>
        /// Загружает сохранённые документы с сервера.
        /// </summary>
        void FillData();
    }
}
