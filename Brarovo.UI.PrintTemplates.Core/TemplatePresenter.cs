using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.UI.PrintTemplates.Core.Interfaces;
using Brarovo.UI.PrintTemplates.Core.Providers;
using Stimulsoft.Report;

namespace Brarovo.UI.PrintTemplates.Core
{
    /// <summary>
    /// Представление шаблонов: строит отчёты по шаблонам и данным поставщиков и показывает их.
    /// </summary>
    public class TemplatePresenter
    {
        private readonly List<TemplatePresenterData> presenterData;
        private readonly ITemplateCreator creator = new TemplateCreator();

        public TemplatePresenter(IEnumerable<TemplatePresenterData> presenterData)
        {
            if (presenterData == null) throw new ArgumentNullException(nameof(presenterData));
            this.presenterData = presenterData.ToList();
        }

        /// <summary>
        /// Строит отчёты: выполняет действия поставщиков перед выводом, загружает сохранённые документы, ещё не загруженные,
        /// преобразует данные в модели и заполняет ими шаблоны.
        /// </summary>
        /// <param name="show">Показать построенные отчёты</param>
        public List<StiReport> GetReport(bool show)
        {
            foreach (var data in presenterData)
                (data.DataProvider as IBeforeBuildReport)?.BeforeBuildReport();

            var reports = new List<StiReport>();
            foreach (var data in presenterData)
            {
                var documentProvider = data.DataProvider as IDocumentTemplateDataProvider;
                if (documentProvider != null && documentProvider.IsSavedDocument && data.DataProvider.ModelCount == 0)
                    documentProvider.FillData();
                reports.AddRange(creator.FillReports(data.Package, data.DataProvider.ConvertToModels()));
            }

            if (show)
                reports.ForEach(report => report.Show());
            return reports;
        }
    }
}
