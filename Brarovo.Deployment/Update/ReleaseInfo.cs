/*
 * Describes one release as a version, a size and a map from source Uri to local file path. It also
 * carries a validator that decides whether a downloaded file is accepted. One factory takes plain
 * pairs and an optional validator. The other takes per-file checksums and builds a validator that
 * compares each file's SHA-256 hash with the expected one, deleting files that do not match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using log4net;
using Brarovo.Framework.Common;

namespace Brarovo.Deployment.Update
{
    public class ReleaseInfo
    {
        private static readonly ILog Log = LogFactory.Instance.GetLogger(typeof (ReleaseInfo));

        public Version Version { get; private set; }

        public long Size { get; private set; }

        public IDictionary<Uri, string> Content { get; private set; }

        /// <summary>
        /// Called with a source Uri and the local path it was saved to; returns whether the file is
        /// accepted.
        /// </summary>
        public Func<Uri, string, bool> EntryValidator;

        private ReleaseInfo()
        {
        }

        /// <summary>
        /// An unparseable or null version becomes 0.0, the marker UpdateInfo treats as unknown.
        /// Duplicate sources make ToDictionary throw. Without a validator every file is accepted.
        /// </summary>
        public static ReleaseInfo Create(string version, long size, IEnumerable<(Uri source, string localPath)> content, Func<Uri, string, bool> validator = null)
        {
            if (content == null) throw new ArgumentNullException(nameof(content));

            return new ReleaseInfo
            {
                Version = Version.TryParse(version, out var parsed) ? parsed : new Version(),
                Size = size,
                Content = content.ToDictionary(tuple => tuple.source, tuple => tuple.localPath),
                EntryValidator = validator ?? ((_, __) => /*skip by default*/true)
            };
        }

        /// <summary>
        /// Checksums are converted to bytes once, up front, and kept beside each local path in the
        /// map.
        /// </summary>
        public static ReleaseInfo Create(string version, long size, IEnumerable<(Uri source, string localPath, string checksum)> content)
        {
            var map = content.ToDictionary(
                tuple => tuple.source,
                tuple =>
                {
                    var (_, localPath, checksum) = tuple;
                    return (localPath, checksum: checksum?.ToByteArray());
                });

            return Create(
                version,
                size,
                map.Select(pair =>
                    /*file source, local path*/
                    (pair.Key, pair.Value.localPath)),
                (uri, path) =>
                {
                    /*validation: file source, local path*/
                    var checksum = map[uri].checksum;
                    // The validator indexes map by uri, so it must only be given sources from this
                    // release's content.
                    if (checksum == null) return true; //skip checksum validation if source doesn't contain hash

                    // The file is read in full and hashed, then compared byte by byte with the
                    // expected hash.
                    var sha256 = GetFileSha256Hash(path);
                    var result = checksum.SequenceEqual(sha256);
                    if (!result)
                    {
                        Log.Warn("Error validating checksum for file." + Environment.NewLine +
                                 string.Format("Downloaded file: {0}, SHA256: {1}.", path, BitConverter.ToString(sha256)) + Environment.NewLine +
                                 string.Format("Source URL: {0}, SHA256: {1}.", uri, BitConverter.ToString(checksum)) + Environment.NewLine +
                                 "Corrupted file will be deleted...");
                        // A mismatched file is removed before returning false, so it is not left
                        // on disk.
                        File.Delete(path);
                    }

                    return result;
                });
        }

        /// <summary>
        /// Returns the 32-byte SHA-256 digest of the file's whole contents, opened read-only.
        /// </summary>
        public static byte[] GetFileSha256Hash(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));

            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(path))
                return sha.ComputeHash(stream);
        }
    }
}
