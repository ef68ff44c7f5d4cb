/*
 * Builds the base URIs that update files are resolved against, and records the session the process
 * runs in. The constructor checks its inputs, gives the server URI a trailing slash, resolves the
 * configured update URI against it and slashes that too, then reads the session id and, for
 * interactive processes, a restart context. GetFileLocationUri resolves file names under
 * UpdateUri, and GetServerRootUri steps back above the last "update/" segment.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using log4net;
using Brarovo.Framework.Common;

namespace Brarovo.Deployment
{
    public sealed class DeploymentUpdateContext
    {
        static readonly ILog Log = LogFactory.Instance.GetLogger(typeof(DeploymentUpdateContext));

        public DeploymentUpdateContext(Uri server, IDeploymentUpdateConfig config) {
            if (server == null) {
                throw new ArgumentNullException(nameof(server));
            }
            if (config == null) {
                throw new ArgumentNullException(nameof(config));
            }
            
            Log.DebugFormat("Incoming server Uri: {0}", server);
            Log.DebugFormat("Incoming configured update Uri: {0}", config.UpdateUri);

            ServerUri = EnsureTrailingSlash(server);
            UpdateUri = EnsureTrailingSlash(new Uri(ServerUri, config.UpdateUri));

            Log.DebugFormat("Resulting update Uri: {0}", UpdateUri);
            
            using (Process process = Process.GetCurrentProcess()) {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent()) {
                    SessionId = process.SessionId;
                    // Only interactive processes get a restart context, in the form
                    // "user:session"; otherwise it is null.
                    ClientRestartContext = Environment.UserInteractive ? string.Format("{0}:{1}", identity.Name, SessionId) : null;
                }
            }
        }

        public Version CurrentVersion { get; set; } = Assembly.GetEntryAssembly().GetName().Version;

        public Uri ServerUri { get; private set; }

        public Uri UpdateUri { get; private set; }

        public NetworkCredential Credential { get; set; }

        public int SessionId { get; set; }

        public string ClientRestartContext { get; set; }

        public Uri GetFileLocationUri(string filename) {
            return new Uri(UpdateUri, filename);
        }

        public Uri GetFileLocationUri(Uri relativeFileUri) {
            return new Uri(UpdateUri, relativeFileUri);
        }

        /// <summary>
        /// Steps back up to the folder above the last "update/" segment. Without such a segment,
        /// the URI is returned with only a trailing slash added.
        /// </summary>
        public static Uri GetServerRootUri(Uri uri) {
            uri = EnsureTrailingSlash(uri);
            const string separator = "/";
            const string parentFolder = "..";
            int i = Array.FindLastIndex(uri.Segments, s => s == "update/");
            string path = string.Join(separator, Enumerable.Repeat(parentFolder, i < 0 ? 0 : uri.Segments.Length - i));
            return new Uri(uri, path);
        }

        static Uri EnsureTrailingSlash(Uri value) {
            string path = value.AbsolutePath;
            // A path already ending in "/", such as a bare host's "/", is returned as it is.
            if (path.Length > 0 && path[path.Length - 1] != '/')
            {
                UriBuilder builder = new UriBuilder(value);
                builder.Path = builder.Path + "/";
                value = builder.Uri;
            }
            return value;
        }
    }
}
