/*
 * Groups several presenter-data items into one command. Text joins their package names with
 * commas, and Execute passes the whole sequence to one TemplatePresenter and calls
 * GetReport(true).
 */
using Brarovo.UI.PrintTemplates.Core.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.UI.PrintTemplates.Core.Commands
{
    /// <summary>
    /// Класс, описывающий составную команду шаблона.
    /// </summary>
    public class TemplateCommandCompound : ITemplateCommand
    {
        private readonly IEnumerable<TemplatePresenterData> presenterData;

        public TemplateCommandCompound(IEnumerable<TemplatePresenterData> presenterData)
        {
            this.presenterData = presenterData;
        }

        public string Text
        {
            // The stored sequence is enumerated again on every read. Packages named "A" and "B"
            // give "A, B", and an empty sequence gives an empty string.
            get { return string.Join(", ", presenterData.Select(data => data.Package.Name)); }
        }

        public void Execute()
        {
            var presenter = new TemplatePresenter(presenterData);
            presenter.GetReport(true);
        }
    }
}
