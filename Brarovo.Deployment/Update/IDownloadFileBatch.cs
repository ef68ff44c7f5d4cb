using System;
using System.Threading;
using System.Threading.Tasks;

namespace Brarovo.Deployment.Update
{
    /// <summary>
    /// Пакет загрузки файлов.
    /// </summary>
    public interface IDownloadFileBatch
    {
        /// <summary>
        /// Загружает файлы пакета; возвращает их локальные пути.
        /// </summary>
        Task<string[]> Run(IProgress<DownloadProgressInfo> progress, CancellationToken token);

        /// <summary>
        /// Приостанавливает оповещения о ходе загрузки и её завершение.
        /// </summary>
        void Suspend();

        void Resume();
    }
}
