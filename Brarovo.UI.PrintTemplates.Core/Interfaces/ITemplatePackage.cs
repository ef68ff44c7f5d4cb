namespace Brarovo.UI.PrintTemplates.Core.Interfaces
{
    /// <summary>
    /// Интерфейс пакета документов(отчётов) шаблона
    /// </summary>
    public interface ITemplatePackage
    {
        /// <summary>
        /// Имя пакета документов(отчётов) шаблона
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Данные пакета документов(отчётов) шаблона
        /// </summary>
        string Data { get; }
    }
}
