using System;
using System.Net;

namespace Brarovo.Deployment.Update
{
    /// <summary>
    /// Кэш загружаемых файлов.
    /// </summary>
    public interface IDownloadCache
    {
        /// <summary>
        /// Путь к файлу кэша для адреса и заголовков ответа сервера.
        /// </summary>
        string Get(Uri uri, WebHeaderCollection headers);
    }
}
