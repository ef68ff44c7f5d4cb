using Brarovo.UI.PrintTemplates.Models.Common;
using System.Collections.Generic;

namespace Brarovo.UI.PrintTemplates.Core.Interfaces
{
    /// <summary>
    /// Интерфейс, реализующий представление шаблона с методами создания и загрузки шаблонов
    /// </summary>
    public interface ITemplateDirector
    {
        /// <summary>
        /// Используемый репозиторий с методами загрузки из файлов/сохранения в файлы
        /// </summary>
        ITemplateRepository Repository { get; }

        /// <summary>
        /// Используемый создатель с методами создания объектов отчета(документа) Stimulsoft.Report.StiReport
        /// </summary>
        ITemplateCreator Creator { get; }

        /// <summary>
        /// Запуск создания шаблона
        /// </summary>
        TemplatePackage Invoke(List<IModelTemplate> model, string name);
    }
}
