using System.Collections.Generic;

namespace Brarovo.UI.PrintTemplates.Core.Interfaces
{
    /// <summary>
    /// Интерфейс, описывающий методы сохранения/загрузки шаблона
    /// </summary>
    public interface ITemplateRepository
    {
        /// <summary>
        /// Сохранить пакет документов(отчётов) шаблона
        /// </summary>
        bool Save(TemplatePackage package);

        /// <summary>
        /// Удалить пакет документов(отчётов) шаблона
        /// </summary>
        bool Delete(TemplatePackage package);

        /// <summary>
        /// Восстановить пакет документов(отчётов) шаблона
        /// </summary>
        bool Restore(TemplatePackage package);

        /// <summary>
        /// Переименовать пакет документов(отчётов) шаблона
        /// </summary>
        bool Rename(TemplatePackage package, string newName);

        /// <summary>
        /// Загрузить все
        /// </summary>
        List<TemplatePackage> LoadAll();

        /// <summary>
        /// Проверить пакет на наличие
        /// </summary>
        bool IsPresent(string packageName);
    }
}
