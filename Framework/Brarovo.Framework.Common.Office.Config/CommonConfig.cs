namespace Brarovo.Framework.Common.Office.Config
{
    /// <summary>
    /// Общие настройки.
    /// </summary>
    public sealed class CommonConfig
    {
        public static CommonConfig Instance { get; } = new CommonConfig();

        /// <summary>
        /// Держать ли HTTP-соединения открытыми между запросами; по умолчанию да.
        /// </summary>
        public bool KeepAliveHttpWebRequestFlag { get; set; } = true;
    }
}
