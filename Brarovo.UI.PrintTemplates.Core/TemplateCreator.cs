using System.Collections.Generic;
using System.Linq;
using Brarovo.UI.PrintTemplates.Core.Interfaces;
using Brarovo.UI.PrintTemplates.Models.Common;
using Stimulsoft.Report;

namespace Brarovo.UI.PrintTemplates.Core
{
    /// <summary>
    /// Создатель отчётов шаблонов: модели передаются в отчёт под именами своих типов.
    /// </summary>
    public class TemplateCreator : ITemplateCreator
    {
        public StiReport Create(string name, List<IModelTemplate> model)
        {
            var report = new StiReport { ReportName = name };
            foreach (var item in model)
                report.RegData(item.GetType().Name, item);
            return report;
        }

        /// <summary>
        /// Отчёт по шаблону пакета на каждую модель (на каждый документ).
        /// </summary>
        public List<StiReport> FillReports(ITemplatePackage package, List<IModelTemplate> models)
        {
            return models.Select(model =>
            {
                var report = Create(package.Name, new List<IModelTemplate> { model });
                report.LoadFromString(package.Data);
                return report;
            }).ToList();
        }
    }
}
