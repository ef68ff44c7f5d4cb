using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Brarovo.Deployment.Update
{
    /// <summary>
    /// Загрузчик файлов: готовит пакет загрузки файлов по их адресам в локальные пути.
    /// </summary>
    public interface IDownloadEngine
    {
        Task<IDownloadFileBatch> CreateBatchAsync(IEnumerable<(Uri Source, string TargetFilePath)> fileset);
    }
}
