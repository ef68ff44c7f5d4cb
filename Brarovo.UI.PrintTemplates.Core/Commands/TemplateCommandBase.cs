/*
 * Wraps one presenter-data item as a command. Its Text is the package name, read afresh on each
 * access, and ToString returns the same text. Execute builds a TemplatePresenter over a one-item
 * list and calls GetReport(true).
 */
using Brarovo.UI.PrintTemplates.Core.Interfaces;
using System.Collections.Generic;

namespace Brarovo.UI.PrintTemplates.Core.Commands
{
    /// <summary>
    /// Класс, описывающий базовую команду шаблона.
    /// </summary>
    public class TemplateCommandBase : ITemplateCommand
    {
        public TemplateCommandBase(TemplatePresenterData presenterData)
        {
            PresenterData = presenterData;
        }

        public string Text
        {
            get { return PresenterData.Package.Name; }
        }

        /// <summary>
        /// Получить параметры для отображения шаблона
        /// </summary>
        public TemplatePresenterData PresenterData { get; private set; }

        /// <summary>
        /// Отобразить шаблон
        /// </summary>
        public void Execute()
        {
            // Putting the single item in a list lets this command use the same TemplatePresenter
            // constructor that the compound command feeds with several items.
            var presenter = new TemplatePresenter(new List<TemplatePresenterData> { PresenterData });
            presenter.GetReport(true);
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
