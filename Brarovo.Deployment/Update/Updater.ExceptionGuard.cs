using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Brarovo.Deployment.Update {

    public sealed partial class Updater {

        /// <summary>
        /// Выполняет действие обновления, которое можно отменить через Cancel. Ошибки сети и файлов
        /// повторяются до UpdateRetryCount раз с паузой UpdateRetryInterval; отмена завершает
        /// обновление в Abort, прочие ошибки — в Error с ошибкой в InternalError. В обоих случаях
        /// возвращается значение по умолчанию.
        /// </summary>
        private async Task<T> ExceptionGuardAsync<T>(Func<CancellationToken, Task<T>> action) {
            var source = new CancellationTokenSource();
            cancelationSource = source;
            InternalError = null;
            try {
                for (var attempt = 1; ; attempt++) {
                    try {
                        return await action(source.Token).ConfigureAwait(false);
                    } catch (Exception e) when ((e is WebException || e is IOException) && attempt <= UpdateRetryCount) {
                        Log.Warn($"Update attempt {attempt} failed, retrying in {UpdateRetryInterval}: {e.Message}");
                        await Task.Delay(UpdateRetryInterval, source.Token).ConfigureAwait(false);
                    }
                }
            } catch (OperationCanceledException) {
                Log.Info("Update procedure canceled");
                Status = UpdaterStatusType.Abort;
            } catch (Exception e) {
                Log.Error(e);
                InternalError = e;
                Status = UpdaterStatusType.Error;
            }
            return default(T);
        }
    }
}
