/*
 * Drives a component update: it gathers release lists from the registered providers (or a default
 * manifest provider), downloads the chosen release into a per-version folder under a shared
 * storage root, verifies the files, deletes other version folders and launches the installer.
 * GetUpdateInfoAsync and EnsureUpdateOnStorage run inside ExceptionGuardAsync with a cancellation
 * token, and both refuse to start while IsUpdating is true. ApplyAsync is called afterwards with
 * the release that EnsureUpdateOnStorage returned. The installer goes through the auto-update
 * service when its process is found, otherwise it is started directly. Status changes and download
 * progress reach subscribers as events through Progress<T> objects created in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Brarovo.Framework.Common;

namespace Brarovo.Deployment.Update {

    /// <summary>
    /// Универсальный класс управляющий процессом обновления.
    /// </summary>
    public sealed partial class Updater {

        #region Static fields

        private static readonly log4net.ILog Log = LogFactory.Instance.GetLogger(typeof(Updater));

        /// <summary>
        /// Relative URI given to the default manifest provider.
        /// </summary>
        private const string UpdateIniFileName = "updates.ini";
        /// <summary>
        /// Command file written into the storage root beside the version folders; CleanupUpdates
        /// deletes only folders, so this file survives.
        /// </summary>
        private const string UpdateCmdFileName = "Update.cmd";
        private const string DefaultUpdatesDirectoryName = @"braratro\Updates";

        /// <summary>
        /// Installer arguments: {0} is the context's UpdateUri and {1} is the initiator's restart
        /// flag from ComponentRestartParameter, which may be empty.
        /// </summary>
        private const string InstallerAutoUpdateParametersFormat = @"/passive UPDATE_SERVER={0} {1}";
        private const string RestartFrontParameter = @"RESTART_FRONT=TRUE";
        private const string RestartOfficeParameter = @"RESTART_OFFICE=TRUE";
        private const string RestartAgentParameter = @"RESTART_AGENT=TRUE";
        /// <summary>
        /// Appended only when a restart context is set; the quotes keep a value containing spaces
        /// as one command-line argument.
        /// </summary>
        private const string RestartContextParameterFormat = @" ""RestartContext={0}""";

        #endregion

        /// <summary>
        /// Restart flag for each initiator type; Unknown adds nothing. GetUpdateParams indexes this
        /// map directly, so an initiator value missing here throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<RmsComponentType, string> ComponentRestartParameter =
            new Dictionary<RmsComponentType, string> {
                {RmsComponentType.Unknown, string.Empty}, {RmsComponentType.Agent, RestartAgentParameter},
                {RmsComponentType.Front, RestartFrontParameter}, {RmsComponentType.Office, RestartOfficeParameter},
            };

        /// <summary>
        /// Providers added by RegisterReleaseProvider; when the list is empty,
        /// DefaultReleaseProvider is queried instead.
        /// </summary>
        private readonly List<IReleaseInfoProvider> providers = new List<IReleaseInfoProvider>();

        // Параметры управления повторной загрузкой файлов
        public int UpdateRetryCount = 3;
        public TimeSpan UpdateRetryInterval = TimeSpan.FromMinutes(1);

        /// <summary>Провайдер информации о релизах по-умолчанию.</summary>
        public IReleaseInfoProvider DefaultReleaseProvider { get; set; } =
            new ServerManifestReleaseInfoProvider(new Uri(UpdateIniFileName, UriKind.Relative));

        /// <summary>
        /// Component that created this updater; it selects the restart flag passed to the
        /// installer.
        /// </summary>
        private readonly RmsComponentType updateInitiator;

        /// <summary>
        /// Backing field of the lazily created DownloadManager property.
        /// </summary>
        private DownloadManager downloadManager;

        /// <summary>
        /// Source whose token is cancelled by Cancel; Cancel does nothing while it is null.
        /// </summary>
        private volatile CancellationTokenSource cancelationSource;

        /// <summary>
        /// Download batch of the latest EnsureUpdateOnStorage run; TryPause and Resume act on it,
        /// and it stays set after the run ends.
        /// </summary>
        private IDownloadFileBatch currentJob;

        /// <summary>
        /// Volatile so that Status reads on other threads see the latest write; it is assigned only
        /// through the Status setter.
        /// </summary>
        private volatile UpdaterStatusType status;

        // Определяем обработчики для вызова события OnUpdaterStatus через периодическое получение данных
        private readonly IProgress<UpdaterStatusType> statusUpdateInvoker;

        /// <summary>
        /// Every report from this invoker is raised as a determinate DownloadingInstallerExecutable
        /// progress event.
        /// </summary>
        private readonly IProgress<DownloadProgressInfo> downloadProgressInvoker;

        /// <summary>Менеджер закачки обновлений.</summary>
        private DownloadManager DownloadManager {
            get {
                // Created on first use with the storage root and then kept for the updater's
                // lifetime.
                return downloadManager ?? (downloadManager = GetDownloadManager());
            }
        }

        /// <summary>Путь к обновлениям.</summary>
        public string UpdatesStorageRootPath { get; }

        /// <summary>
        /// An empty subfolder makes the storage root the shared Updates folder itself.
        /// </summary>
        public Updater(RmsComponentType updateInitiator) : this(updateInitiator, string.Empty) {            
        }

        public Updater(RmsComponentType updateInitiator, string productUpdateSubfolder) {
            Status = UpdaterStatusType.NotExecuted;
            this.updateInitiator = updateInitiator;

            // Progress<T> captures the SynchronizationContext current at construction, so status
            // and progress events are raised on that context rather than on download threads.
            statusUpdateInvoker =
                new Progress<UpdaterStatusType>(OnUpdaterStatusChanged);
            downloadProgressInvoker =
                new Progress<DownloadProgressInfo>(
                    info => OnUpdaterProgressChanged(UpdaterOperationType.DownloadingInstallerExecutable, false, info));

            // Resolves to <CommonApplicationData>\braratro\Updates\<productUpdateSubfolder>.
            UpdatesStorageRootPath = GetUpdatesStorePath(productUpdateSubfolder);
        }

        /// <summary>
        /// Регистрация нового провайдера информации о релизах.
        /// </summary>
        /// <param name="provider">Провайдер.</param>
        /// <returns>Self-ссылка.</returns>
        public Updater RegisterReleaseProvider(IReleaseInfoProvider provider) {
            // A provider that is already registered (by its Equals) is ignored; returning this
            // allows chained calls.
            if (!providers.Contains(provider)) providers.Add(provider);
            return this;
        }

        /// <summary>
        /// Получение информации о текущем статусе обноввления.
        /// </summary>
        /// <param name="ctx">Параметры обновления.</param>
        /// <returns>Асинхронная задача, возвращающая информацию об обновлениях.</returns>
        public Task<UpdateInfo> GetUpdateInfoAsync(DeploymentUpdateContext ctx) {
            if (ctx == null) throw new ArgumentNullException(nameof(ctx));
            // Only LoadingUpdateInfo and Downloading count as running, so a paused, failed or
            // finished updater can start again.
            if (IsUpdating) throw new InvalidOperationException("Updater is already running an update procedure.");

            // The work runs inside ExceptionGuardAsync, which supplies the cancellation token
            // passed to the query.
            return ExceptionGuardAsync(token => InternalGetUpdateInfoAsync(ctx, token));
        }

        /// <summary>
        /// Проверяет, что все файлы указанного обновления присутствуют в хранилище и корректны.
        /// </summary>
        /// <param name="target">Целевое обновление.</param>
        /// <returns>Признак готовности обновления к установке.</returns>
        public bool IsUpdateReady(ReleaseInfo target) {
            if (target == null) throw new ArgumentNullException(nameof(target));

            // Files live in the version's folder; if that folder is missing, nothing of this
            // release is stored.
            var updatePath = GetTargetDirectory(target.Version);
            if (!Directory.Exists(updatePath)) return false;

            // Content maps an entry key to a path relative to the version folder. Each file must
            // exist and pass the release's EntryValidator. Entries are checked in parallel, and an
            // empty Content yields true once the folder exists.
            return target.Content
                   .AsParallel()
                   .All(
                       pair => {
                           var filePath = Path.Combine(updatePath, pair.Value);
                           return File.Exists(filePath) && target.EntryValidator(pair.Key, filePath);
                       });
        }

        /// <summary>
        /// Путь к директории хранилища для указанной версии обновления.
        /// </summary>
        /// <param name="version">Версия обновления.</param>
        /// <returns>Путь к директории.</returns>
        public string GetTargetDirectory(Version version) {
            // The version text, passed through FileHelper.NormalizeFileName, becomes the folder
            // name under the storage root.
            return Path.Combine(UpdatesStorageRootPath, FileHelper.NormalizeFileName(version.ToString(), ' '));
        }

        /// <summary>
        /// Загрузка указанного обновления.
        /// </summary>
        /// <param name="ctx">Параметры обновления.</param>
        /// <param name="target">Целевое обновление.</param>
        /// <returns>Асинхронная задача, содержащая ссылку на обновление.</returns>
        public Task<ReleaseInfo> EnsureUpdateOnStorage(DeploymentUpdateContext ctx, ReleaseInfo target = null) {
            if (ctx == null) throw new ArgumentNullException(nameof(ctx));
            if (IsUpdating) throw new InvalidOperationException("Updater is already running an update procedure.");

            // A local function, so the target picked here is written back to the captured
            // parameter and returned to the caller.
            async Task<ReleaseInfo> RetryableUpdateActionAsync(CancellationToken token) {
                if (target == null) {
                    // With no explicit target, the last applicable release from the merged
                    // provider lists is taken. This query moves Status to LoadingUpdateInfo and
                    // then back to NotExecuted.
                    UpdateInfo updInfo = await InternalGetUpdateInfoAsync(ctx, token).ConfigureAwait(false);
                    target = updInfo.ApplicableUpdates.LastOrDefault();
                }

                // With no applicable release nothing is downloaded, Status stays NotExecuted and
                // null is returned; UpdateAsync treats this as no update.
                if (target != null) {
                    token.ThrowIfCancellationRequested();

                    // The payload maps each entry key, turned into a download URI by the context,
                    // to its relative file name. The validator ignores the downloaded list and
                    // re-checks the storage with IsUpdateReady.
                    await InternalEnsureUpdateAsync(
                        target.Version.ToString(),
                        target.Content.ToDictionary(pair => ctx.GetFileLocationUri(pair.Key), pair => pair.Value),
                        files => IsUpdateReady(target), token).ConfigureAwait(false);
                }

                return target;
            }

            return ExceptionGuardAsync(RetryableUpdateActionAsync);
        }

        /// <summary>
        /// Запуск обновления, установленного в указанной директории.
        /// </summary>
        /// <param name="ctx">Параметры обновления</param>
        /// <param name="release">Целевая установка.</param>
        /// <returns>Асинхронная задача, возвращающая информацию об установленном обновлении.</returns>
        public async Task ApplyAsync(DeploymentUpdateContext ctx, ReleaseInfo release) {
            if (ctx == null) throw new ArgumentNullException(nameof(ctx));
            if (release == null) throw new ArgumentNullException(nameof(release));

            // Paths are built from the release content alone; the files are not checked again
            // before launch.
            var updateDir = GetTargetDirectory(release.Version);
            var updateFiles =
                release.Content.Values.Select(s => Path.Combine(updateDir, s)).ToArray();

            // Failures are not rethrown: they are logged and surface as InternalError and Status
            // Error, so callers must inspect Status after awaiting.
            try {
                await InvokeUpdateAsync(ctx, updateFiles);
            } catch (UpdateLaunchingFailedException e) {
                Log.Error($"Error while running update: {e.Message}");
                InternalError = e;
                Status = UpdaterStatusType.Error;
            } catch (Exception e) {
                Log.Error(e);
                InternalError = e;
                Status = UpdaterStatusType.Error;
            }
        }

        /// <summary>
        /// Cancels currently running upgrade process.
        /// </summary>
        public void Cancel() {
            Log.Info("Update procedure canceling");
            cancelationSource?.Cancel();
        }

        /// <summary>
        /// Пытается приостановить загрузку.
        /// </summary>
        /// <returns>Результат.</returns>
        public bool TryPause() {
            Log.Info("TryPause operation initiated");
            // Suspends the job only if one exists; Status is set to Pause in both cases and the
            // method returns true.
            currentJob?.Suspend();
            Status = UpdaterStatusType.Pause;
            return true;
        }

        /// <summary>
        /// Возобновляет загрузку.
        /// </summary>
        public void Resume() {
            // Only a paused download is resumed: a running, finished, failed or canceled one is
            // left as it is. Without a job nothing happens.
            if (Status != UpdaterStatusType.Pause || currentJob == null) return;
            Log.Info("Resume operation initiated");
            Status = UpdaterStatusType.Downloading;
            currentJob.Resume();
        }

        /// <summary>
        /// Проверяет, запущена ли служба автообновления.
        /// </summary>
        /// <returns>Признак возможности запуска обновления через службу.</returns>
        public static bool IsAutoUpdatePossible() {
            // Detection is by process-name prefix alone; any running process whose name starts
            // with this text counts. A process that has ended since the list was taken has no name
            // to read and is not the service.
            return Process.GetProcesses()
                       .FirstOrDefault(process => {
                           try { return process.ProcessName.StartsWith("Brarovo.Troubleshooter.Service"); }
                           catch (InvalidOperationException) { return false; }
                       }) != null;
        }

        /// <summary>
        /// Обработчик события, оповещающего о текущем статус обновления.
        /// </summary>
        public event EventHandler<UpdaterStatusChangedEventArgs> UpdaterStatusChanged;

        /// <summary>
        /// Raised for each download progress report, through the Progress&lt;T&gt; set up in the
        /// constructor.
        /// </summary>
        public event EventHandler<UpdaterProgressChangedEventArgs> UpdaterProgressChanged;

        /// <summary>
        /// Текущее состояние обновлятора (загружается ли в данный момент файл).
        /// </summary>
        public UpdaterStatusType Status {
            get { return status; }
            private set {
                // Assigning the current value raises no event, so listeners see only transitions;
                // assigning UpdateVersionResolved and then Downloading still produces two events.
                if (status == value) return;
                status = value;
                statusUpdateInvoker.Report(status);
            }
        }

        /// <summary>
        /// Версия загружаемого обновления.
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// Возвращает информацию о том запущен ли процесс обновления.
        /// </summary>
        public bool IsUpdating {
            get {
                switch (Status) {
                    case UpdaterStatusType.NotExecuted:
                    case UpdaterStatusType.Pause:
                    case UpdaterStatusType.Abort:
                    case UpdaterStatusType.Error:
                    case UpdaterStatusType.Complete:
                    case UpdaterStatusType.UpdateVersionResolved:
                        return false;
                    case UpdaterStatusType.LoadingUpdateInfo:
                    case UpdaterStatusType.Downloading:
                        return true;
                    // Any status value not listed throws, so a new status type must be classified
                    // here before IsUpdating is read.
                    default:
                        throw new ArgumentOutOfRangeException(nameof(Status), Status, null);
                }
            }
        }

        /// <summary>
        /// Произошедшая внутренняя ошибка при процессе обновления.
        /// </summary>
        public Exception InternalError { get; private set; }

        /// <summary>
        /// Создание и получение DownloadManager, который выполняет работу по обновлению
        /// </summary>
        /// <returns>DownloadManager</returns>
        private DownloadManager GetDownloadManager() {
            // Combines the built-in download engine with the storage root as the download
            // location.
            return new DownloadManager(new BuiltinDownloadEngine(), UpdatesStorageRootPath);
        }

        /// <summary>
        /// Queries every source concurrently and merges their releases with the context's current
        /// version through UpdateInfo.Create.
        /// </summary>
        private async Task<UpdateInfo> InternalGetUpdateInfoAsync(DeploymentUpdateContext ctx, CancellationToken token) {
            Status = UpdaterStatusType.LoadingUpdateInfo;

            var currentVer = ctx.CurrentVersion;

            // If providers registry is empty - we should use default as fall back
            var sources = providers.Any() ? providers.AsEnumerable() : new[] {DefaultReleaseProvider};

            // asynchronously gather information about available releases
            var infos = await Task.WhenAll(
                sources.Select(
                    async provider => {
                        // A provider failure other than cancellation is logged with the provider's
                        // type name and rethrown, so Task.WhenAll faults and no partial list is
                        // returned.
                        try {
                            return await provider.GetReleasesAsync(ctx, DownloadManager, token);
                        } catch (Exception e) when (!(e is OperationCanceledException)) {
                            Log.Error($"Provider '{provider.GetType().Name}' failed to load update info.");
                            throw;
                        }
                    }));

            // Results are flattened in provider order and passed with the current version to
            // UpdateInfo.Create.
            var updateInfo = UpdateInfo.Create(currentVer, infos.SelectMany(items => items));
            // Reset only after all providers have succeeded.
            Status = UpdaterStatusType.NotExecuted;

            return updateInfo;
        }

        private async Task<string[]> InternalEnsureUpdateAsync(string id, IDictionary<Uri, string> payload,
            Func<IEnumerable<string>, bool> validator, CancellationToken token) {
            Log.Info("Downloading installer files started");

            // Exposes the version text being downloaded through the Version property.
            Version = id;

            // The two statuses are set one after the other, so listeners receive
            // UpdateVersionResolved and then Downloading.
            Status = UpdaterStatusType.UpdateVersionResolved;
            Status = UpdaterStatusType.Downloading;

            // currentJob is assigned before Run starts, so TryPause and Resume can reach the batch
            // while it downloads.
            currentJob = await DownloadManager.QueueBatchAsync(id, payload);
            var requestedFiles =
                await currentJob.Run(downloadProgressInvoker, token).ConfigureAwait(false);

            // A failed check throws before cleanup, so older version folders are kept when the new
            // download is bad.
            if (!validator(requestedFiles)) {
                throw new UpdateBinariesCorruptedException("Download result verification is failed");
            }

            // Only after a verified download are the other version folders removed; the one named
            // by id is kept.
            CleanupUpdates(id);
            Status = UpdaterStatusType.Complete;
            return requestedFiles;
        }

        private void CleanupUpdates(string target) {
            if (target == null) throw new ArgumentNullException(nameof(target));

            // Remove non targeted directories
            (from candidate in Directory.EnumerateDirectories(UpdatesStorageRootPath, "*", SearchOption.TopDirectoryOnly)
             where !target.Equals(Path.GetFileName(candidate), StringComparison.InvariantCultureIgnoreCase)
             select candidate
            ).AsParallel().ForAll(
                s => {
                    Log.Debug($"Removing content from: {s}");
                    // A folder that cannot be deleted, for example because a file in it is locked,
                    // is logged and skipped, and the other folders are still removed.
                    try {
                        Directory.Delete(s, true);
                    } catch (Exception e) {
                        Log.Warn($"Cleanup error: [{e.GetType().Name}] {e.Message}");
                    }
                });
        }

        private string GetUpdateParams(DeploymentUpdateContext context) {
            StringBuilder updateParams = new StringBuilder();
            // Example: initiator Front, UpdateUri X and restart context C give /passive
            // UPDATE_SERVER=X RESTART_FRONT=TRUE "RestartContext=C". For Unknown the flag part is
            // empty.
            updateParams.AppendFormat(InstallerAutoUpdateParametersFormat, context.UpdateUri,
                ComponentRestartParameter[updateInitiator]);
            if (context.ClientRestartContext != null)
                updateParams.AppendFormat(RestartContextParameterFormat, context.ClientRestartContext);
            return updateParams.ToString();
        }

        private async Task InvokeUpdateAsync(DeploymentUpdateContext context, string[] requestedFiles) {

            // Candidates are existing .exe files, with the extension compared ignoring case,
            // shallowest folder first. OrderBy is stable, so files at the same depth keep their
            // Content order.
            var executables =
                requestedFiles.Where(
                    s =>
                        !string.IsNullOrEmpty(s) && ".exe".Equals(Path.GetExtension(s), StringComparison.InvariantCultureIgnoreCase) && File.Exists(s))
                    .OrderBy(s => Path.GetDirectoryName(s)?.Length ?? 0)
                    .ToArray();

            // Preference goes to the first name starting with Setup, then UpdateLoader.exe, then
            // any executable. Example: with App.exe at the top and sub\Setup.exe below it, App.exe
            // comes first in the order, but Setup.exe is chosen.
            string startupFile = executables.FirstOrDefault(s => Path.GetFileName(s).StartsWith("Setup", StringComparison.InvariantCultureIgnoreCase)) ??
                executables.FirstOrDefault(s => "UpdateLoader.exe".Equals(Path.GetFileName(s), StringComparison.InvariantCultureIgnoreCase)) ??
                executables.FirstOrDefault() ??
                throw new InvalidOperationException("There is no setup executable in batch");

            string installerParams = GetUpdateParams(context);
            // Logs only whether credentials exist, plus the domain and user name; the password is
            // not logged.
            Log.InfoFormat("Starting installer executable process; FilePath: '{0}'; Params: {1}; SpecialUserCredentials: {2}; Domain: '{3}'; UserName: '{4}'", // Log auto-update information.
                startupFile, installerParams, context.Credential != null, context.Credential?.Domain, context.Credential?.UserName);

            // Written before either launch path; a failure to write it does not stop the update.
            CreateCommandFile(startupFile, installerParams);

            if (IsAutoUpdatePossible()) {
                Log.Info("Trying to invoke autoupdate service");
                // When success is false, control falls through to starting the installer directly.
                var (success, result) = await UpdateServiceCaller.TryInvokeAsync(startupFile, installerParams, context.SessionId);
                if (success) {
                    // Once the service has answered, any result other than Success ends the launch
                    // with an error, and no direct start is tried.
                    switch (result.ExecutionResult) {
                        case RunApplicationResult.ExecuteApplicationResult.Success:
                            return;
                        case RunApplicationResult.ExecuteApplicationResult.UnknownError:
                            throw new UpdateLaunchingFailedException("Autoupdate service invocation error", result.Error);
                        default:
                            throw new UpdateLaunchingFailedException($"Autoupdate service encountered  a error ({result.ExecutionResult}, ExitCode = {result.ExitCode}).", null);
                    }
                }
                Log.Warn("Autoupdate service is failed to run update.");
            } else {
                Log.Warn("Autoupdate service is not running or installed!");
            }

            // A direct start needs an interactive session or administrator rights; a
            // non-interactive, non-elevated process is refused here.
            if (!Environment.UserInteractive && !WindowsIdentity.GetCurrent().IsElevated())
                throw new UpdateLaunchingFailedException("Running update in non elevated and non user interactive session is imposssible.", null);

            try {
                Log.Info("Running update as regular application.");
                ProcessStartInfo psi = GetProcessStartInfo(startupFile, installerParams, context.Credential);
                // The started process is not awaited, so ApplyAsync completes as soon as the
                // process is launched.
                Process.Start(psi);
            } catch (Exception ex) {
                // Start errors are wrapped so that ApplyAsync logs only the wrapper's message and
                // keeps the cause as the inner exception.
                throw new UpdateLaunchingFailedException("Error when starting update executable", ex);
            }
        }

        /// <summary>
        /// Обработчик события, оповещающего о текущем статус обновления.
        /// </summary>
        private void OnUpdaterStatusChanged(UpdaterStatusType statusType) {
            // Reached through statusUpdateInvoker, so handlers run on the context captured in the
            // constructor.
            UpdaterStatusChanged?.Invoke(this, new UpdaterStatusChangedEventArgs(statusType));
        }

        /// <summary>
        /// Обработчик события, оповещающего о ходе обновления.
        /// </summary>
        private void OnUpdaterProgressChanged(UpdaterOperationType operationType, bool isIndeterminate,
            DownloadProgressInfo downloadProgressInfo) {
            UpdaterProgressChanged?.Invoke(this,
                new UpdaterProgressChangedEventArgs(operationType, isIndeterminate, downloadProgressInfo));
        }

        private static string GetUpdatesStorePath(string productUpdateSubfolder) {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                DefaultUpdatesDirectoryName, productUpdateSubfolder);
        }

        /// <summary>
        /// Возвращает информацию, необходимую для запуска процесс обновления.
        /// </summary>
        /// <param name="fileName">Путь к исполняемому файлу обновления.</param>
        /// <param name="arguments">Параметры командной строки.</param>
        /// <param name="credential">Параметры выполнения обновления.</param>
        /// <returns>Информация, необходимая для запуска процесса обновления.</returns>
        private static ProcessStartInfo GetProcessStartInfo(string fileName, string arguments, NetworkCredential credential = null) {


            // UseShellExecute must be false for UserName and Password to take effect. The working
            // directory is the installer's own folder, so relative paths resolve beside it.
            var psi = new ProcessStartInfo(fileName, arguments) {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(fileName)
            };

            if (credential != null) {

                Log.Info("Setting special user credentials");

                // Before running as another account, that account gets full control over the
                // installer's folder, inherited by its subfolders and files, so it can read and
                // write the update files.
                AddDirectorySecurity(
                    psi.WorkingDirectory, credential.UserName,
                    FileSystemRights.FullControl, AccessControlType.Allow);

                psi.UserName = credential.UserName;
                // An empty password or domain is left unset instead of being passed on.
                if (credential.SecurePassword != null && credential.SecurePassword.Length > 0)
                    psi.Password = credential.SecurePassword;
                if (!string.IsNullOrEmpty(credential.Domain))
                    psi.Domain = credential.Domain;

            }

            return psi;
        }

        /// <summary>
        /// Добавляет права на запись в указанную директорию для указанного пользователя.
        /// </summary>
        /// <param name="path">Путь к директории для которой добавляются права.</param>
        /// <param name="account">Пользователь для которого даются права.</param>
        /// <param name="rights">Какие именно права даются пользователю.</param>
        /// <param name="controlType">Разрешение или запрет доступа.</param>
        private static void AddDirectorySecurity(string path, string account,
            FileSystemRights rights, AccessControlType controlType) {
            var info = new DirectoryInfo(path);
            // The existing ACL is read and extended, so rules already on the folder stay in place.
            var security = info.GetAccessControl();

            // Add the FileSystemAccessRule to the security settings.
            security.AddAccessRule(new FileSystemAccessRule(account, rights,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None, controlType));

            // Set the new access settings.
            info.SetAccessControl(security);
        }

        private void CreateCommandFile(string filePath, string arguments) {
            var stringBuilder = new StringBuilder();
            // chcp 65001 switches the console to UTF-8, which matches File.WriteAllText's default
            // encoding without a byte order mark, so non-ASCII paths on the next line are read
            // correctly.
            stringBuilder.AppendLine("@chcp 65001");
            stringBuilder.AppendLine($"\"{filePath}\" {arguments}");
            // The file has a fixed name in the storage root, so each call overwrites the previous
            // command file.
            var updateCmdFilePath = Path.Combine(UpdatesStorageRootPath, UpdateCmdFileName);

            Log.Info($"Creating file '{updateCmdFilePath}', Content:{Environment.NewLine}{stringBuilder}");

            // IO and access errors are only logged, so the installer launch goes on without the
            // command file.
            try {
                File.WriteAllText(updateCmdFilePath, stringBuilder.ToString());
                Log.Info("File successfully created");
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) {
                Log.Error("Error creating file", e);
            }
        }
       
    } /* Updater */

    public sealed class InvalidUpdateManifestException : Exception {
        public InvalidUpdateManifestException() { }
    }

    /// <summary>
    /// Covers every failure to launch the installer; ApplyAsync turns it into Status Error and logs
    /// only its message.
    /// </summary>
    public sealed class UpdateLaunchingFailedException : Exception {
        public UpdateLaunchingFailedException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    /// <summary>
    /// Thrown when the files fail IsUpdateReady after a download.
    /// </summary>
    public sealed class UpdateBinariesCorruptedException : Exception {
        public UpdateBinariesCorruptedException(string message) : base(message) { }
    }
}
