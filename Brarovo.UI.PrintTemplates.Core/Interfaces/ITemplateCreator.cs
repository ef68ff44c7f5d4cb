using System;
using System.Collections.Generic;
using Brarovo.UI.PrintTemplates.Models.Common;
using Stimulsoft.Report;

namespace Brarovo.UI.PrintTemplates.Core.Interfaces
{
    /// <summary>
    /// Интерфейс, описывающий методы создания отчета(документа) шаблона
    /// </summary>
    public interface ITemplateCreator
    {
        /// <summary>
        /// Создает объект отчета(документа) Stimulsoft.Report.StiReport
        /// </summary>
        StiReport Create(String name, List<IModelTemplate> model);
        List<StiReport> FillReports(ITemplatePackage package, List<IModelTemplate> models);
    }
}
