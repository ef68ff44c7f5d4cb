/*
 * Pairs a template package with the data provider that fills it. The constructor throws
 * ArgumentNullException for either argument, so both getter-only properties are set once and never
 * hold null afterwards.
 */
using System;
using Brarovo.UI.PrintTemplates.Core.Api;

namespace Brarovo.UI.PrintTemplates.Core
{
    /// <summary>
    /// Параметры для отображения шаблона: пакет шаблона и поставщик данных для него.
    /// </summary>
    public class TemplatePresenterData
    {
        public TemplatePresenterData(TemplatePackage package, ITemplateDataProvider dataProvider)
        {
            if (package == null) throw new ArgumentNullException(nameof(package));
            if (dataProvider == null) throw new ArgumentNullException(nameof(dataProvider));
            Package = package;
            DataProvider = dataProvider;
        }

        public TemplatePackage Package { get; }

        public ITemplateDataProvider DataProvider { get; }
    }
}
