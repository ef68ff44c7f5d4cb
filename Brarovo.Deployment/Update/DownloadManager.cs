/*
 * Places downloads under one rooted destination folder. The constructor checks the path and
 * creates the folder. Each queued batch rebases the caller's local paths onto that folder, or onto
 * a subfolder built from the batch tag. It then hands the (uri, path) pairs to the engine, which
 * builds the batch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Brarovo.Framework.Common;

namespace Brarovo.Deployment.Update
{
    public class DownloadManager
    {
        private readonly IDownloadEngine engine;

        public DownloadManager(IDownloadEngine engine, string destination)
        {
            Destination = destination ?? throw new ArgumentNullException(nameof(destination));
            this.engine = engine ?? throw new ArgumentNullException(nameof(engine));

            // Relative destinations are rejected, so every path later built from Destination is
            // absolute.
            if (!Path.IsPathRooted(destination)) throw new DirectoryNotFoundException();

            Directory.CreateDirectory(Destination);
        }

        public string Destination { get; }

        public Task<IDownloadFileBatch> QueueBatchAsync(string batchTag, (Uri uri, string localPath)[] content)
        {
            if (content == null) throw new ArgumentNullException(nameof(content));

            // A null or empty tag puts files directly in Destination; otherwise the tag becomes a
            // subfolder name.
            var batchRoot = string.IsNullOrEmpty(batchTag)
                          ? Destination
                          : Path.Combine(Destination, FileHelper.NormalizeFileName(batchTag, ' '));

            // If a local path is already rooted, Path.Combine returns it unchanged and batchRoot
            // is not applied.
            return engine.CreateBatchAsync(content.Select(tuple => (tuple.uri, Path.Combine(batchRoot, tuple.localPath))));
        }

        public Task<IDownloadFileBatch> QueueBatchAsync(string batchTag, IDictionary<Uri, string> content)
        {
            if (content == null) throw new ArgumentNullException(nameof(content));

            // Dictionary keys are unique, so each source Uri is queued once.
            return QueueBatchAsync(batchTag, content.Select(pair => /*local file paths*/(pair.Key, pair.Value)).ToArray());
        }
    }
}
