/*
 * Builds release information from an INI manifest on a server. GetReleasesAsync resolves the
 * manifest location through the context and downloads it with the DownloadManager into an
 * "update-data" batch. It reads the version and the FileName entries from the [UpdateInfo]
 * section. Each entry is a source and an optional "sha256=value" checksum separated by '|'. The
 * sources get local paths by stripping their common leading directories. The result is a single
 * ReleaseInfo with size 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Brarovo.Framework.Common;

namespace Brarovo.Deployment.Update
{
    public sealed class ServerManifestReleaseInfoProvider : IReleaseInfoProvider
    {
        private static readonly ILog Log = LogFactory.Instance.GetLogger(typeof (ServerManifestReleaseInfoProvider));
        private const string ChecksumPrefix = "sha256";
        private readonly Uri manifestLocationUri;

        public ServerManifestReleaseInfoProvider(Uri manifest)
        {
            manifestLocationUri = manifest ?? throw new ArgumentNullException(nameof(manifest));
        }

        public async Task<IEnumerable<ReleaseInfo>> GetReleasesAsync(DeploymentUpdateContext context, DownloadManager manager, CancellationToken token)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            if (manager == null) throw new ArgumentNullException(nameof(manager));

            Log.Info("Downloading update manifest file started");

            var uriIniFile = context.GetFileLocationUri(manifestLocationUri);

            // Download and manifest errors are outside the try block and propagate to the caller.
            var (ver, content) = await GetUpdateManifest(manager, uriIniFile, token);

            try
            {
                // Any failure in this block, such as a duplicate source or a relative Uri, is
                // logged and yields no releases instead of an exception.
                var map = content
                    .Select(s => s.Split(new[] {'|'}, StringSplitOptions.RemoveEmptyEntries))
                    .ToDictionary(
                        strings => context.GetFileLocationUri(strings.First()), /*source: distributive URL or relative path*/
                        strings =>
                        {
                            // "SHA256=ab12" splits into ["SHA256","ab12"] and yields "ab12". A
                            // missing segment or another algorithm name gives null, which skips
                            // validation.
                            var hash = strings.Skip(1).FirstOrDefault()?.Split('=');
                            return hash != null && hash.Length > 1 && hash[0].Equals(ChecksumPrefix, StringComparison.InvariantCultureIgnoreCase)
                                ? hash[1]
                                : null;
                        } /*checksum: optional algorithm and value, for example "SHA256=...."*/);

                var release = ReleaseInfo.Create(
                    ver,
                    0,
                    MapLayoutFromUris(map.Keys).Select(tuple =>
                        /*file source, local path*/
                        (tuple.source, tuple.localPath, map.TryGetValue(tuple.source, out var checksum) ? checksum : null))
                    );

                return new[] {release};
            }
            catch (Exception e)
            {
                Log.Warn("Error parsing list of file sources:", e);
                return Enumerable.Empty<ReleaseInfo>();
            }
        }

        /// <summary>
        /// Derives each file's local path by removing the directory segments shared by all URIs.
        /// Only LocalPath is compared; the host is ignored.
        /// </summary>
        private IEnumerable<(Uri source, string localPath)> MapLayoutFromUris(ICollection<Uri> locations)
        {
            if (!locations.All(uri => uri.IsAbsoluteUri))
                throw new ArgumentException("Only list of absolute Uris allowed (for example: http://server-name.com/path/to/file.exe).", nameof(locations));

            // With zero or one URI, only the file name is kept.
            if (locations.Count < 2)
                return locations.Select(uri => (uri, Path.GetFileName(uri.LocalPath)));

            char[] delimiters = {Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar};

            //подсчет локального пути к файлу на целевом компьютере
            var first = locations.First().LocalPath;
            var commonParts = new List<string>(first.Split(delimiters, StringSplitOptions.RemoveEmptyEntries));
            // If the first path has a single segment, each URI keeps its full LocalPath.
            if (commonParts.Count == 1)
                return locations.Select(uri => (uri, uri.LocalPath));

            commonParts.RemoveAt(commonParts.Count - 1); //не учитываем последний сегмент, т.к. это имя файла

            var uris = locations.Select(uri => (uri, parts: uri.LocalPath.Split(delimiters, StringSplitOptions.RemoveEmptyEntries))).ToArray();
            // Each further path narrows the shared prefix to the leading directory segments it
            // matches, ignoring case. Its last segment is excluded as the file name.
            foreach (var (_, path) in uris.Skip(1))
            {
                // Once nothing is shared, the remaining paths cannot change the result.
                if (commonParts.Count == 0)
                    break;

                int i = 0;
                while (i < Math.Min(commonParts.Count, path.Length - 1))
                {
                    if (!commonParts[i].Equals(path[i], StringComparison.InvariantCultureIgnoreCase))
                        break;
                    i++;
                }

                if (i < commonParts.Count)
                    commonParts.RemoveRange(i, commonParts.Count - i);
            }

            // Example: /a/b/c/x.exe and /a/b/d/y.dll share [a,b], giving c/x.exe and d/y.dll.
            return uris.Select(tuple => (tuple.uri, Path.Combine(tuple.parts.Skip(commonParts.Count).ToArray())) /*отрезаем общую часть в путях к файлам*/);
        }

        private async Task<(string ver, IEnumerable<string> files)> GetUpdateManifest(DownloadManager manager, Uri uriIniFile, CancellationToken token)
        {
            // The manifest is saved as update-info.manifest in the update-data subfolder of the
            // manager's destination.
            var batch = await manager.QueueBatchAsync("update-data", new[] {(uriIniFile, "update-info.manifest")});

            var requestedFiles = await batch.Run(null, token);

            Log.Info("Downloading update manifest file completed");

            // Single throws unless the batch returns exactly one file path.
            var (ver, content) = GetUpdateContentFromManifest(requestedFiles.Single());
            Log.InfoFormat("Parsing update manifest file is successfully completed; Version={0}", ver);
            return (ver, content);
        }

        /// <summary>
        /// The [UpdateInfo] section must have both FileName and Version keys, or
        /// InvalidUpdateManifestException is thrown. Every key beginning with FileName, ignoring
        /// case (for example FileName, FileName2), adds a source entry.
        /// </summary>
        private static (string ver, IEnumerable<string> files) GetUpdateContentFromManifest(string manifestPath)
        {
            Log.InfoFormat("Parsing update information file: {0}", manifestPath);

            var f = IniFile.Open(manifestPath);
            if (!f.Sections.Contains("UpdateInfo") || !f.Sections["UpdateInfo"].ContainsKey("FileName") || !f.Sections["UpdateInfo"].ContainsKey("Version"))
                throw new InvalidUpdateManifestException();

            var files = f.Sections["UpdateInfo"].Where(pair => pair.Key.StartsWith("FileName", StringComparison.InvariantCultureIgnoreCase))
                .Select(pair => pair.Value).ToArray();
            var ver = f.Sections["UpdateInfo"]["Version"];

            return (ver, files);
        }
    }
}
