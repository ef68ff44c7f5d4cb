namespace Brarovo.UI.PrintTemplates.Core.Interfaces
{
    /// <summary>
    /// Интерфейс для выполнения строк в отчётах, что нужно сделать перед выводом самого отчёта
    /// </summary>
    public interface IBeforeBuildReport
    {
        /// <summary>
        /// Действия, что нужно выполнить перед выводом отчёта на экран.
        /// </summary>
        void BeforeBuildReport();
    }
}
