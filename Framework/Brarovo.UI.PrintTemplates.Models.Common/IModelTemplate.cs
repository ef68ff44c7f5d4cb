using System;

namespace Brarovo.UI.PrintTemplates.Models.Common
{
    /// <summary>
    /// Модель данных шаблона печати (один документ или отчёт).
    /// </summary>
    public interface IModelTemplate
    {
    }

    /// <summary>
    /// Общие свойства отчёта.
    /// </summary>
    public class CommonReportProperties
    {
        public DateTime PrintDate { get; set; }

        public string UserName { get; set; }
    }
}
