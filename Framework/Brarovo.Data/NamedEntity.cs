using Brarovo.Common.Localization;

namespace Brarovo.Data
{
    /// <summary>
    /// Сущность сервера с локализуемым именем.
    /// </summary>
    public abstract class NamedEntity
    {
        public LocalizableName Name { get; set; } = new LocalizableName(string.Empty);

        /// <summary>
        /// Имя на языке пользователя.
        /// </summary>
        public string NameLocal => Name?.Local;

        public override string ToString()
        {
            return NameLocal;
        }
    }

    /// <summary>
    /// Значение перечисления сервера; <see cref="_Value"/> — его имя.
    /// </summary>
    public abstract class ServerEnum
    {
        protected ServerEnum(string value)
        {
            _Value = value;
        }

        public string _Value { get; }

        public override string ToString()
        {
            return _Value;
        }
    }

    /// <summary>
    /// Значение, которое может быть оценочным (не точным).
    /// </summary>
    public class EvaluableDecimalValue
    {
        public bool Evaluative { get; set; }

        public decimal? Value { get; set; }
    }

    public class DateInfo
    {
        public int Day { get; set; }

        public int Month { get; set; }

        public int Year { get; set; }
    }
}
