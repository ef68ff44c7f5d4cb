namespace Brarovo.Common.Localization
{
    /// <summary>
    /// Локализуемое имя: текст на языке пользователя.
    /// </summary>
    public sealed class LocalizableName
    {
        public LocalizableName(string local)
        {
            Local = local;
        }

        /// <summary>
        /// Текст на языке пользователя.
        /// </summary>
        public string Local { get; }

        public override string ToString()
        {
            return Local;
        }
    }
}
