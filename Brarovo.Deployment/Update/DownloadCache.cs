/*
 * Maps a URL and its response headers to a cache file path of the form root/hash(url)/hash(ETag),
 * so each URL gets its own directory and each ETag version its own file. Get also creates that
 * directory and deletes a cached file that cannot be resumed. Invalidate removes the whole
 * directory for a URL, which discards every version cached for it.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Brarovo.Deployment.Update
{
    public class DownloadCache : IDownloadCache
    {
        private readonly string cacheRoot;
        public DownloadCache() : this(Path.GetTempPath())
        {
        }
        public DownloadCache(string cacheRoot)
        {
            this.cacheRoot = cacheRoot ?? throw new ArgumentNullException(nameof(cacheRoot));
        }

        public string Get(Uri uri, WebHeaderCollection headers)
        {
            var (directory, file) = GetCacheFileName(uri, headers);

            if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);

            var fileInfo = new FileInfo(file);
            // A missing or unparseable Content-Length leaves size at 0, so any non-empty cached
            // file is then deleted.
            long.TryParse(headers[HttpResponseHeader.ContentLength], out var size);
            if ((fileInfo.Exists && fileInfo.Length > size) || !string.Equals(headers[HttpResponseHeader.AcceptRanges], "bytes", StringComparison.OrdinalIgnoreCase))
            {
                // either size is changed or it has no byte ranges support and resume download capability.
                fileInfo.Delete();
            }
            return file;
        }

        public void Invalidate(Uri uri)
        {
            var (directory, _) = GetCacheFileName(uri, null);
            if (Directory.Exists(directory))
            {
                // just clear all, because it is hard to determine all version forks of downloaded file.
                Directory.Delete(directory, true);
            }
        }

        private (string directory, string file) GetCacheFileName(Uri uri, WebHeaderCollection headers)
        {
            // Null headers, as passed by Invalidate, change only the file name; the directory
            // depends on the URI alone.
            var md5Tag = ConvertToCacheName(headers?[HttpResponseHeader.ETag] ?? string.Empty);
            var md5Uri = ConvertToCacheName(uri.ToString());
            var directory = Path.Combine(cacheRoot, md5Uri);
            return (directory, Path.Combine(directory, md5Tag));
        }

        /// <summary>
        /// An MD5 digest is 16 bytes, exactly the size of a Guid, and format "N" renders it as 32
        /// hex digits without dashes, which is a valid file name.
        /// </summary>
        private static string ConvertToCacheName(string input)
        {
            using (var hash = MD5.Create())
            {
                var data = Encoding.ASCII.GetBytes(input);
                var rawResult = hash.ComputeHash(data);
                var guid = new Guid(rawResult);
                return guid.ToString("N");
            }
        }
    }
}
