/*
 * Downloads sets of files over HTTP, staging each one through a shared on-disk cache before
 * placing it at its target path. CreateBatchAsync sends a HEAD request per entry to learn size,
 * last-modified time and range support, and keys a process-wide context by cache path so that
 * batches asking for the same content share one context. A batch's Run then, per file, reuses a
 * valid existing target, joins a cache download already in flight, or starts one through
 * RunPrimaryDownloadAsync, which streams the body with GetFileDataAsync. A CountdownEvent per
 * context counts interested callers: the last caller to finish moves the cached file instead of
 * copying it, and a shared download is cancelled once every caller has dropped out.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.Office.Config;
using Brarovo.Framework.Windows;

namespace Brarovo.Deployment.Update
{
    public sealed class BuiltinDownloadEngine : IDownloadEngine
    {
        private const int BufferSize = 4096;
        private static readonly ILog Log = LogFactory.Instance.GetLogger(typeof (BuiltinDownloadEngine));

        /// <summary>
        /// Static, so every engine instance and batch resolves the same cache path to the same
        /// context and its shared loader task.
        /// </summary>
        private static readonly ConcurrentDictionary<string, FileDownloadContext> fileContextCache =
            new ConcurrentDictionary<string, FileDownloadContext>();

        /// <summary>
        /// Cache files live under the common application data folder, so the cache is shared
        /// between users of the machine.
        /// </summary>
        private readonly IDownloadCache cache = new DownloadCache(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "braratro", "cache"));

        /// <summary>
        /// Streams the response into filePath in BufferSize chunks and reports progress after each
        /// write. Only for HTTP requests, when canResume is set and a non-empty file already
        /// exists, does it request the remaining byte range and append; in every other case the
        /// file is recreated from scratch.
        /// </summary>
        public static async Task GetFileDataAsync(Uri uri, string filePath, bool canResume,
            IProgress<DownloadProgressInfo> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = WebRequest.Create(uri);
            var buffer = new byte[BufferSize];

            var outFileMode = FileMode.Create;
            var fi = new FileInfo(filePath);
            var http = request as HttpWebRequest;
            if (http != null)
            {
                http.KeepAlive = CommonConfig.Instance.KeepAliveHttpWebRequestFlag;
                // For example, a 1000-byte partial file sends "Range: bytes=1000-" and opens the
                // file in Append mode, which positions the stream at its end.
                if (canResume && fi.Exists && fi.Length > 0)
                {
                    http.AddRange(fi.Length);
                    outFileMode = FileMode.Append;
                    Log.InfoFormat("Resume downloading from {0} at position {1}", uri, fi.Length);
                }
            }

            using (var response = await request.GetResponseAsync().ConfigureAwait(false))
            using (var responseStream = response.GetResponseStream())
            using (var fileStream = new FileStream(filePath, outFileMode, FileAccess.Write, FileShare.None, 
                BufferSize, true))
            {
                Log.Debug("Content range: " + response.Headers[HttpResponseHeader.ContentRange]);
                try
                {
                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    // On resume ContentLength covers only the remainder, so adding the current
                    // position gives the full size: 1000 bytes on disk plus 3000 remaining reports
                    // 4000.
                    var fileSize = fileStream.Position + response.ContentLength;
                    int bytesRead;
                    while ((bytesRead = await responseStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
                    {
                        await fileStream.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
                        progress?.Report(new DownloadProgressInfo(fileSize, bytesRead, fileStream.Position, sw.Elapsed));
                        // Checked after each chunk so that a token cancelled between reads stops
                        // the loop even when the read itself does not observe it.
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
                catch (OperationCanceledException)
                {
                    // Aborting the request releases the connection before the cancellation is
                    // rethrown to the caller.
                    request.Abort();
                    Log.WarnFormat("Canceling download at position {0}.", fileStream.Position);
                    throw;
                }
            }
        }

        /// <summary>
        /// The cache path comes from the URI and the ETag of the HEAD response, and cache.Get may
        /// delete a stale cached file. GetOrAdd returns the existing context for that path, so the
        /// metadata from the first request is kept and later batches share its loader.
        /// </summary>
        private async Task<FileDownloadContext> GetDownloadFileContextAsync(Uri source)
        {
            Log.InfoFormat("Getting information for file from: {0}", source);
            var request = WebRequest.Create(source);
            request.Method = WebRequestMethods.Http.Head;
            using (var response = await request.GetResponseAsync().ConfigureAwait(false))
            {
                var cachePath = cache.Get(request.RequestUri, response.Headers);

                return fileContextCache.GetOrAdd(cachePath,
                    _ =>
                        new FileDownloadContext
                        {
                            Uri = source,
                            Size = response.ContentLength,
                            LastModified = (response as HttpWebResponse)?.LastModified ?? DateTime.Now,
                            SupportsResume = string.Equals(response.Headers[HttpResponseHeader.AcceptRanges], "bytes", StringComparison.OrdinalIgnoreCase),
                            CachePath = cachePath,
                            Progress = new Progress<DownloadProgressInfo>(),
                            CancelationEvent = new CountdownEvent(0)
                        });
            }
        }

        /// <summary>
        /// Every HEAD request runs concurrently, and a single relative target path faults the whole
        /// batch with FileNotFoundException.
        /// </summary>
        public async Task<IDownloadFileBatch> CreateBatchAsync(IEnumerable<(Uri Source, string TargetFilePath)> fileset)
        {
            if (fileset == null) throw new ArgumentNullException(nameof(fileset));

            var list =await Task.WhenAll(fileset.Select(async entry =>
            {
                if (!Path.IsPathRooted(entry.TargetFilePath)) throw new FileNotFoundException("Full path required.", entry.TargetFilePath);
                var context = await GetDownloadFileContextAsync(entry.Source).ConfigureAwait(false);
                return new KeyValuePair<FileDownloadContext, string>(context, entry.TargetFilePath);
            })).ConfigureAwait(false);

            return new InternalFileBatch(list);
        }

        /// <summary>
        /// Mutable state for one cached file. Run changes LoaderTask and the countdown only under
        /// lock(context). LoaderTask holds either the shared cache download or a completed task
        /// carrying the path where the file now lives.
        /// </summary>
        private sealed class FileDownloadContext
        {
            public string CachePath;
            public volatile CountdownEvent CancelationEvent;
            public volatile Task<string> LoaderTask;
            public volatile IProgress<DownloadProgressInfo> Progress;
            public long Size;
            public bool SupportsResume;
            public Uri Uri;
            public DateTime LastModified;
        }
        private sealed class InternalFileBatch : IDownloadFileBatch
        {
            /// <summary>
            /// CachedSize starts as the bytes already on disk for each file, read from the cache
            /// path or, after a completed move, from the path returned by the loader.
            /// </summary>
            public InternalFileBatch(ICollection<KeyValuePair<FileDownloadContext, string>> content)
            {
                Files = content ?? throw new ArgumentNullException(nameof(content));
                TotalSize = Files.Aggregate(0L, (i, pair) => i + pair.Key.Size);
                CachedSize = content.Select(pair => pair.Key).Aggregate(0L, (i, context) =>
                {
                    var path = context.CachePath;
                    if (context.LoaderTask != null && context.LoaderTask.Status == TaskStatus.RanToCompletion) path = context.LoaderTask.Result;
                    var file = new FileInfo(path);
                    return i + (file.Exists ? file.Length : 0);
                });
            }

            private ICollection<KeyValuePair<FileDownloadContext, string>> Files { get; }

            /// <summary>
            /// Latest progress per source URI, guarded by its own lock, so reports from several
            /// files can be summed into one batch figure.
            /// </summary>
            private readonly Dictionary<Uri, DownloadProgressInfo> jobRunDetails = new Dictionary<Uri, DownloadProgressInfo>();
            /// <summary>
            /// Set at start; Suspend resets it, so handlers drop their reports and finished
            /// downloads block in Wait until Resume sets it again.
            /// </summary>
            private readonly ManualResetEventSlim suspendNotificationsEvent = new ManualResetEventSlim(true);

            public long TotalSize { get; }
            public void Suspend() => suspendNotificationsEvent.Reset();
            public void Resume() => suspendNotificationsEvent.Set();
            public long CachedSize { get; private set; }
            /// <summary>
            /// Processes each file on its own thread-pool task and returns the target paths in the
            /// same order as Files.
            /// </summary>
            public async Task<string[]> Run(IProgress<DownloadProgressInfo> progress, CancellationToken token)
            {
                var queue = Files.Select(entry => Task.Run(async () =>
                {
                    var context = entry.Key;
                    var targetFile = new FileInfo(entry.Value);
                    if (targetFile.Exists)
                    {
                        Log.InfoFormat("Target file from {0} is already downloaded to: {1}", context.Uri, entry.Value);
                        // A target counts as valid only when both its length and its last write
                        // time match the HEAD metadata; the finalizing step stamps LastModified so
                        // that a file finished by an earlier run passes this check.
                        if (targetFile.Length != context.Size || File.GetLastWriteTime(targetFile.FullName) != context.LastModified)
                        {
                            Log.Warn("Downloaded file is not valid. Deleting and reloading new copy from source.");
                            targetFile.Delete();
                            targetFile.Refresh();
                        }
                    }

                    EventHandler<DownloadProgressInfo> handler = (sender, value) =>
                    {
                        if (!suspendNotificationsEvent.IsSet) return;
                        // TryEnter is used rather than lock, so a report is dropped instead of
                        // waited for while another thread holds the context lock.
                        if (!Monitor.TryEnter(context)) return;
                        try
                        {
                            long total;
                            lock (jobRunDetails)
                            {
                                jobRunDetails[context.Uri] = value;
                                total = jobRunDetails.Aggregate(0L,
                                    (i, pair) => i + pair.Value.TotalBytesDownloaded);

                                CachedSize = total;
                            }

                            // For example, two files with 300 and 500 bytes downloaded report a
                            // total of 800 against TotalSize.
                            progress?.Report(new DownloadProgressInfo(TotalSize, value.BytesDownloaded, total, TimeSpan.Zero));
                        }
                        finally
                        {
                            Monitor.Exit(context);
                        }
                    };

                    Task<string> cachedResult;
                    lock (context)
                    {
                        // A new loader is needed when none exists, when the previous one was
                        // cancelled or faulted, or when it completed but its file has since
                        // vanished. Reset(1) makes this caller the only interested one.
                        if (context.LoaderTask == null || context.LoaderTask.IsCanceled || context.LoaderTask.IsFaulted ||
                            (context.LoaderTask.Status == TaskStatus.RanToCompletion && !File.Exists(context.LoaderTask.Result)))
                        {
                            context.CancelationEvent.Reset(1);
                            context.LoaderTask = targetFile.Exists
                                ? Task.FromResult(targetFile.FullName)
                                : RunPrimaryDownloadAsync(context);
                        }
                        else
                        {
                            // Joining an existing loader adds one to the count, so the shared
                            // download is stopped only after every joined caller has signalled.
                            if (!targetFile.Exists) context.CancelationEvent.TryAddCount();
                            // in all other cases file is in cache or it is being downloaded and work should be shared.
                        }

                        cachedResult = context.LoaderTask;
                        if (context.Progress is Progress<DownloadProgressInfo> asProgress)
                            asProgress.ProgressChanged += handler;
                    }

                    string cachedFile;
                    try
                    {
                        // The early return still runs the finally block, which removes the
                        // progress handler.
                        if (targetFile.Exists)
                        {
                            context.Progress.Report(new DownloadProgressInfo(context.Size, context.Size, context.Size,
                                TimeSpan.Zero));

                            Log.InfoFormat("target file is already downloaded: {0}", targetFile.FullName);
                            return targetFile.FullName;
                        }

                        context.Progress.Report(new DownloadProgressInfo(context.Size, 0, 0, TimeSpan.Zero));
                        
                        Log.InfoFormat("Waiting cache download for file {0} for copy to {1}", context.Uri, targetFile.FullName);
                        token.ThrowIfCancellationRequested();
                        
                        // GetResult rethrows any failure of the loader. The continuation then
                        // waits while the batch is suspended and reports the full size so that
                        // every subscribed handler sees the file as complete.
                        cachedFile = await cachedResult.ContinueWith(task =>
                            {
                                var result = task.GetAwaiter().GetResult();
                                suspendNotificationsEvent.Wait(token);
                                context.Progress.Report(new DownloadProgressInfo(context.Size,
                                    context.Size,
                                    context.Size,
                                    TimeSpan.Zero));
                                return result;
                            }, token)
                            .ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        Log.InfoFormat("Canceling file {0} => {1}, Reason: {2}", context.Uri, targetFile.FullName, ex.Message);
                        Task task = null;

                        lock (context)
                        {
                            // Signal returns true only for the last interested caller. The count
                            // reaching zero sets the wait handle, which cancels the shared
                            // download, and clearing LoaderTask makes the next Run start a fresh
                            // one. Awaiting the old task lets the download wind down before the
                            // exception propagates.
                            if (context.CancelationEvent.Signal())
                            {
                                task = context.LoaderTask;

                                context.LoaderTask = null;
                            }
                        }

                        if (task != null)
                        {
                            await task.ConfigureAwait(false);
                        }

                        throw;
                    }
                    finally
                    {
                        if (context.Progress is Progress<DownloadProgressInfo> asProgress)
                            asProgress.ProgressChanged -= handler;
                    }

                    token.ThrowIfCancellationRequested();

                    // Holding the lock serializes finalizing among callers that share this
                    // context.
                    lock (context)
                    {
                        Log.InfoFormat("Finalizing download result: {0}", targetFile.FullName);
                        if (!Directory.Exists(targetFile.DirectoryName))
                            Directory.CreateDirectory(targetFile.DirectoryName);
                        // Only the last caller moves the file. For example, when three batches
                        // share one file, the first two copy it out of the cache and the third
                        // moves it; LoaderTask then points at that target, so later callers copy
                        // from there.
                        if (context.CancelationEvent.Signal())
                        {
                            FileEx.MoveWithProgress(cachedFile, targetFile.FullName, token: token);
                            context.LoaderTask = Task.FromResult(targetFile.FullName);
                            context.CancelationEvent.Reset(1);
                        }
                        else
                        {
                            FileEx.CopyWithProgress(cachedFile, targetFile.FullName, token: token);
                        }

                        // Stamping LastModified lets the validity check at the start of a later
                        // Run accept this file.
                        File.SetLastWriteTime(targetFile.FullName, context.LastModified);
                    }

                    Log.InfoFormat("Complete downloading file: {0}", targetFile.FullName);
                    return targetFile.FullName;
                }));

                return await Task.WhenAll(queue);
            }
            /// <summary>
            /// Connects the countdown to cancellation: when the count reaches zero its wait handle
            /// is set, and the one-shot thread-pool callback cancels cts, which stops
            /// GetFileDataAsync. The download is skipped when the cached file already holds at
            /// least Size bytes, and a partial cache file is resumed when the server supports
            /// ranges.
            /// </summary>
            private async Task<string> RunPrimaryDownloadAsync(FileDownloadContext context)
            {
                Log.InfoFormat("Scheduling download to cache: {0} => {1}", context.Uri, context.CachePath);
                using (var cts = new CancellationTokenSource())
                {
                    RegisteredWaitHandle registration = ThreadPool.RegisterWaitForSingleObject(
                        context.CancelationEvent.WaitHandle, 
                        (state, timedOut) => ((CancellationTokenSource)state).Cancel(), 
                        cts, Timeout.Infinite, true);
                    try
                    {
                        var cached = new FileInfo(context.CachePath);
                        if (!cached.Exists || cached.Length < context.Size)
                            await GetFileDataAsync(context.Uri, context.CachePath,
                                context.SupportsResume, context.Progress, cts.Token)
                                .ConfigureAwait(false);
                        Log.InfoFormat("Cache download complete for url: {0} ", context.Uri);
                    }
                    catch (OperationCanceledException)
                    {
                        Log.InfoFormat("Caching stopped for request url: {0}", context.Uri);
                        throw; // if this task is awaited will be rethrown anyway.
                    }
                    finally
                    {
                        // The wait is unregistered here, before cts is disposed, so the callback
                        // cannot fire on a disposed source.
                        registration.Unregister(null);
                    }

                    return context.CachePath;
                }
            }
        }
    }
}
