/*
 * Adds a one-call update to Updater: UpdateAsync awaits EnsureUpdateOnStorage for the last
 * applicable release and passes that release to ApplyAsync only when the updater reports Complete.
 * Also provides the administrator check used before a direct installer start, and the argument
 * types carried by the updater's status and progress events.
 */
using System;
using System.Threading.Tasks;
using System.Security.Principal;

using Brarovo.Framework.Common;

namespace Brarovo.Deployment.Update {
    /// <summary> Utility class. </summary>
    public static class UpdaterExtensions {
        private static readonly log4net.ILog Log = LogFactory.Instance.GetLogger(typeof(UpdaterExtensions));

        /// <summary>
        /// Выполнение обновления.
        /// </summary>
        /// <param name="updater">Экземпляр класса обновления.</param>
        /// <param name="ctx">Параметры обновления.</param>
        /// <returns>Результат выполнения обновления.</returns>
        public static async Task<bool> UpdateAsync(this Updater updater, DeploymentUpdateContext ctx) {
            if (updater == null) throw new ArgumentNullException(nameof(updater));
            if (ctx == null) throw new ArgumentNullException(nameof(ctx));

            Log.Info("Update procedure initiated");

            var release = await updater
                .EnsureUpdateOnStorage(ctx, null)
                .ConfigureAwait(false);

            // Status is Complete only after a verified download. With no applicable release it
            // stays NotExecuted, and the method returns false without launching anything.
            if (updater.Status != UpdaterStatusType.Complete) return false;

            // Запускаем установку
            await updater.ApplyAsync(ctx, release).ConfigureAwait(false);

            Log.Info("Update procedure completed.");

            // True means a launch was attempted: ApplyAsync does not throw, so a failed launch
            // shows only in updater.Status and InternalError.
            return true;
        }

        public static bool IsElevated(this WindowsIdentity userIdentity) {
            var principal = new WindowsPrincipal(userIdentity);
            // Checks whether the given identity's token belongs to the built-in Administrators
            // role.
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    } /* class UpdaterExtensions */

    public class UpdaterStatusChangedEventArgs : EventArgs {
        public UpdaterStatusChangedEventArgs(UpdaterStatusType statusType) {
            UpdaterStatus = statusType;
        }

        public UpdaterStatusType UpdaterStatus { get; }
    }

    public class UpdaterProgressChangedEventArgs : EventArgs {
        public UpdaterProgressChangedEventArgs(UpdaterOperationType operationType, bool isIndeterminate,
            DownloadProgressInfo downloadProgressInfo) {
            UpdaterOperation = operationType;
            IsIndeterminate = isIndeterminate;
            ProgressInfo = downloadProgressInfo;
        }

        public UpdaterOperationType UpdaterOperation { get; }

        public bool IsIndeterminate { get; }

        public DownloadProgressInfo ProgressInfo { get; }
    }
}
