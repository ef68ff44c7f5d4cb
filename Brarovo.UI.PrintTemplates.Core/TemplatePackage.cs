/*
 * Immutable pair of a template's name and its report data string, which TemplateCreator loads into
 * each report it builds.
 */
using Brarovo.UI.PrintTemplates.Core.Interfaces;

namespace Brarovo.UI.PrintTemplates.Core
{
    /// <summary>
    /// Пакет документов(отчётов) шаблона.
    /// </summary>
    public class TemplatePackage : ITemplatePackage
    {
        public TemplatePackage(string name, string data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; }

        public string Data { get; }
    }
}
