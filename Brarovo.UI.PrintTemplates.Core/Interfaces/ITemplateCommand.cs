namespace Brarovo.UI.PrintTemplates.Core.Interfaces
{
    /// <summary>
    /// Начало сущности интерфейса. Интерфейс шаблона.
    /// </summary>
    public interface ITemplateCommand
    {
        string Text { get; }

        void Execute();
    }
}
