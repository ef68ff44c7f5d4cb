/*
 * Exercises the updater against a local HTTP update server that serves files from a temp folder.
 * Each test gets a fresh fixture. The constructor creates the folder, starts the server on a free
 * loopback port and builds a context whose current version is 1.0. Dispose stops the server and
 * removes the folder, the updater storage and empty cache subfolders. Publish writes a 2.0 release
 * and its updates.ini manifest into the served folder. Installer builds a shell script that writes
 * its arguments to a file, and InstallerRun waits for and reads that file, so tests can see which
 * installer ran and with which arguments.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Brarovo.Deployment;
using Brarovo.Deployment.Update;
using Brarovo.Stubs;
using Xunit;

namespace Brarovo.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, which these tests need because the
    /// folder name is fixed and the updater storage and cache live at shared paths.
    /// </summary>
    [Collection("Deployment")]
    public class DeploymentUpdateTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "brarovo-tests-update");
        /// <summary>
        /// The retry interval is zeroed for the shared updater only; the cancel test builds its own
        /// updater without it, so that its update is still waiting to retry when Cancel is called.
        /// </summary>
        private readonly Updater updater = new Updater(RmsComponentType.Front, "tests") { UpdateRetryInterval = TimeSpan.Zero };
        private readonly UpdateServer server;
        private readonly DeploymentUpdateContext context;

        public DeploymentUpdateTests()
        {
            Directory.CreateDirectory(folder);
            // A port is picked per fixture so each test starts its own server.
            server = new UpdateServer(folder, FreePort());
            // Current version 1.0 makes the published 2.0 release newer and therefore applicable.
            context = new DeploymentUpdateContext(server.Uri, new DeploymentUpdateConfig()) { CurrentVersion = new Version(1, 0) };
        }

        public void Dispose()
        {
            // The server goes first because it serves from the folder deleted on the next line.
            server.Dispose();
            Directory.Delete(folder, true);
            // Removing the storage keeps a release downloaded by one test from counting as already
            // stored in the next.
            if (Directory.Exists(updater.UpdatesStorageRootPath))
                Directory.Delete(updater.UpdatesStorageRootPath, true);
            // Загруженные файлы перенесены из кэша в хранилище; пустые папки кэша удаляются.
            var cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "braratro", "cache");
            if (Directory.Exists(cache))
                foreach (var cached in Directory.GetDirectories(cache))
                    if (!Directory.EnumerateFileSystemEntries(cached).Any())
                        Directory.Delete(cached);
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose a free port; the listener is stopped at once so the
        /// server can bind that port.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Выкладывает на сервер файлы релиза 2.0 и updates.ini, где первый файл указан с контрольной суммой.
        /// </summary>
        private void Publish(string checksum, params (string Name, string Text)[] files)
        {
            // Files are listed as FileName, FileName1, FileName2 and so on; for three files the
            // manifest gets FileName=a, FileName1=b and FileName2=c under [UpdateInfo] with
            // Version=2.0.
            var manifest = "[UpdateInfo]\r\nVersion=2.0\r\n";
            for (var i = 0; i < files.Length; i++)
            {
                var path = Path.Combine(folder, "update", files[i].Name);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, files[i].Text);
                var entry = files[i].Name;
                // Only the first entry carries a checksum: with a null argument it is the real
                // SHA-256 of the written file as uppercase hex without dashes, while a given
                // string publishes a checksum that does not match the file.
                if (i == 0)
                    using (var sha = SHA256.Create())
                        entry += "|sha256=" + (checksum ?? BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(path))).Replace("-", string.Empty));
                manifest += "FileName" + (i == 0 ? string.Empty : i.ToString()) + "=" + entry + "\r\n";
            }
            // The manifest is written after all the files it names exist.
            File.WriteAllText(Path.Combine(folder, "update", "updates.ini"), manifest);
        }

        /// <summary>
        /// The default command prints each argument on its own line, so the output file holds one
        /// line per argument the installer received; a command such as "echo name" instead records
        /// which script ran.
        /// </summary>
        private string Installer(string name, string command = "printf '%s\\n' \"$@\"")
        {
            return "#!/bin/sh\n" + command + " > " + Path.Combine(folder, "installer-" + name + ".txt") + "\n";
        }

        private string[] InstallerRun(string name)
        {
            var path = Path.Combine(folder, "installer-" + name + ".txt");
            // The installer starts asynchronously, so this polls up to 50 times 100 ms, 5 seconds
            // in all, for its output file.
            for (var i = 0; i < 50 && !File.Exists(path); i++)
                Thread.Sleep(100);
            // The shell creates the redirect target before the command writes, so this pause lets
            // the output be written after the file appears.
            Thread.Sleep(100);
            return File.ReadAllLines(path);
        }

        [Fact]
        public void ContextGivesTheUpdateUris()
        {
            // The server URI has no trailing slash and the configured Url starts with a slash, and
            // the assertions show both are still joined below the server path.
            var context = new DeploymentUpdateContext(new Uri("http://host:8080/server"), new DeploymentUpdateConfig { Url = "/updates/rms" });

            Assert.Equal("http://host:8080/server/", context.ServerUri.ToString());
            Assert.Equal("http://host:8080/server/updates/rms/", context.UpdateUri.ToString());
            Assert.Equal("http://host:8080/server/updates/rms/bin/Setup.exe", context.GetFileLocationUri("bin/Setup.exe").ToString());
            // The root is found by cutting the path from its update segment, so
            // .../server/update/x gives .../server/, and a URI without that segment keeps its path
            // with a slash added.
            Assert.Equal("http://host:8080/server/", DeploymentUpdateContext.GetServerRootUri(new Uri("http://host:8080/server/update/x")).ToString());
            Assert.Equal("http://host:8080/server/", DeploymentUpdateContext.GetServerRootUri(new Uri("http://host:8080/server")).ToString());
        }

        [Fact]
        public async Task CheckReadsTheManifestAndMapsTheFilesBelowTheirCommonFolder()
        {
            Publish(null, ("bin/Setup.exe", "setup"), ("bin/data/readme.txt", "readme"));

            var info = await updater.GetUpdateInfoAsync(context);

            var release = Assert.Single(info.ApplicableUpdates);
            Assert.Equal(new Version(2, 0), release.Version);
            // Content maps each file's full URI to a path relative to the files' common folder,
            // here bin, so bin/data/readme.txt becomes data/readme.txt.
            Assert.Equal(new[] { "Setup.exe", Path.Combine("data", "readme.txt") }, release.Content.Values);
            Assert.Equal(new Uri(context.UpdateUri, "bin/data/readme.txt"), release.Content.Keys.Last());
            // Only reading the update info leaves the status untouched.
            Assert.Equal(UpdaterStatusType.NotExecuted, updater.Status);

            // Первый файл лежит глубже следующего: общая папка укорачивается до bin.
            Publish(null, ("bin/data/readme.txt", "readme"), ("bin/Setup.exe", "setup"), ("bin/data/notes.txt", "notes"));
            Assert.Equal(new[] { Path.Combine("data", "readme.txt"), "Setup.exe", Path.Combine("data", "notes.txt") },
                Assert.Single((await updater.GetUpdateInfoAsync(context)).ApplicableUpdates).Content.Values);
        }

        [Fact]
        public async Task RegisteredProvidersReplaceTheManifestAndOnlyNewerOrUnknownVersionsApply()
        {
            // No manifest is published here, so any release found comes from these providers;
            // foreach gives each lambda its own copy of version.
            foreach (var version in new[] { "3.0", "0.9", "1.0", "unknown" })
                updater.RegisterReleaseProvider(new DelegatedSingleReleaseInfoProvider((c, m) => ReleaseInfo.Create(version, 0, new (Uri, string)[0])));

            var info = await updater.GetUpdateInfoAsync(context);

            // Of the four versions, 0.9 and 1.0 are not newer than the current 1.0 and drop out,
            // while the unparsable one is read as new Version() and still applies, ahead of 3.0.
            Assert.Equal(new[] { new Version(), new Version(3, 0) }, info.ApplicableUpdates.Select(release => release.Version));
        }

        [Fact]
        public async Task ManifestWithoutVersionIsInvalid()
        {
            Directory.CreateDirectory(Path.Combine(folder, "update"));
            File.WriteAllText(Path.Combine(folder, "update", "updates.ini"), "[UpdateInfo]\r\nFileName=Setup.exe\r\n");
            var provider = new ServerManifestReleaseInfoProvider(new Uri("updates.ini", UriKind.Relative));

            // Called directly, the provider throws on a manifest without Version, while the
            // updater below catches the same failure, returns null and keeps the exception as
            // InternalError.
            await Assert.ThrowsAsync<InvalidUpdateManifestException>(() => provider.GetReleasesAsync(context, new DownloadManager(new BuiltinDownloadEngine(), Path.Combine(folder, "storage")), CancellationToken.None));
            Assert.Null(await updater.GetUpdateInfoAsync(context));
            Assert.Equal(UpdaterStatusType.Error, updater.Status);
            Assert.IsType<InvalidUpdateManifestException>(updater.InternalError);
        }

        [Fact]
        public async Task DownloadStoresTheLatestReleaseChecksItAndRemovesOtherVersions()
        {
            Publish(null, ("Setup.exe", "setup"), ("data/readme.txt", "readme"));
            var statuses = new ConcurrentQueue<UpdaterStatusType>();
            var progress = new ConcurrentQueue<DownloadProgressInfo>();
            updater.UpdaterStatusChanged += (sender, e) => statuses.Enqueue(e.UpdaterStatus);
            updater.UpdaterProgressChanged += (sender, e) => progress.Enqueue(e.ProgressInfo);
            // A leftover 1.5 folder in storage lets the test check that only the downloaded
            // version's folder remains.
            Directory.CreateDirectory(updater.GetTargetDirectory(new Version(1, 5)));

            var release = await updater.EnsureUpdateOnStorage(context);

            var target = updater.GetTargetDirectory(release.Version);
            Assert.Equal(UpdaterStatusType.Complete, updater.Status);
            // Resume after a finished update leaves the status at Complete.
            updater.Resume();
            Assert.Equal(UpdaterStatusType.Complete, updater.Status);
            Assert.True(updater.IsUpdateReady(release));
            Assert.Equal("readme", File.ReadAllText(Path.Combine(target, "data", "readme.txt")));
            Assert.Equal(new[] { target }, Directory.GetDirectories(updater.UpdatesStorageRootPath));
            // Status events can arrive after the awaited call returns, so this waits up to 5
            // seconds for Complete.
            for (var i = 0; i < 50 && !statuses.Contains(UpdaterStatusType.Complete); i++)
                Thread.Sleep(100);
            // Events come from other threads in no fixed order, so they are sorted by enum value
            // before comparing; the expected array is that sorted order.
            Assert.Equal(new[] { UpdaterStatusType.NotExecuted, UpdaterStatusType.LoadingUpdateInfo, UpdaterStatusType.UpdateVersionResolved, UpdaterStatusType.Downloading, UpdaterStatusType.Complete },
                statuses.OrderBy(s => s).ToArray());
            Assert.NotEmpty(progress);
            // Every progress report carries the whole release size, 5 bytes of "setup" plus 6 of
            // "readme", 11 in all.
            Assert.All(progress, info => Assert.Equal("setup".Length + "readme".Length, info.TotalBytesToDownload));

            // Файл на месте и не изменился (тот же размер и время), поэтому не загружается снова.
            var readme = Path.Combine(target, "data", "readme.txt");
            var written = File.GetLastWriteTime(readme);
            File.WriteAllText(readme, "README");
            File.SetLastWriteTime(readme, written);
            await updater.EnsureUpdateOnStorage(context, release);
            Assert.Equal(UpdaterStatusType.Complete, updater.Status);
            Assert.Equal("README", File.ReadAllText(readme));

            // Один источник в двух местах одного пакета.
            var twice = await new DownloadManager(new BuiltinDownloadEngine(), Path.Combine(folder, "storage"))
                .QueueBatchAsync("twice", new[] { (context.GetFileLocationUri("Setup.exe"), "Setup.exe"), (context.GetFileLocationUri("Setup.exe"), Path.Combine("copy", "Setup.exe")) });
            // One source queued for two destinations still yields two files with the same content.
            Assert.Equal(new[] { "setup", "setup" }, (await twice.Run(null, CancellationToken.None)).Select(File.ReadAllText));
        }

        [Fact]
        public async Task DownloadResumesACachedPartWithARangeRequest()
        {
            // The file is 10,000 characters, ten repeated 1000 times.
            var text = string.Concat(Enumerable.Repeat("0123456789", 1000));
            Publish(null, ("Setup.exe", "setup"), ("data.bin", text));
            // A HEAD request gets the response headers the download cache uses to place the cached
            // part of this file.
            var request = WebRequest.Create(context.GetFileLocationUri("data.bin"));
            request.Method = "HEAD";
            using (var response = request.GetResponse())
            {
                var cache = new DownloadCache(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "braratro", "cache"));
                // Writing 4000 'x' characters into the cache entry stands for a download that
                // stopped after 4000 bytes.
                File.WriteAllText(cache.Get(request.RequestUri, response.Headers), new string('x', 4000));
            }

            var release = await updater.EnsureUpdateOnStorage(context);

            // The result keeps the 4000 cached 'x' characters and adds only characters 4000 to
            // 9999 from the server, which shows the rest was fetched from offset 4000 and the
            // cached part was not downloaded again.
            Assert.Equal(new string('x', 4000) + text.Substring(4000), File.ReadAllText(Path.Combine(updater.GetTargetDirectory(release.Version), "data.bin")));
        }

        [Fact]
        public async Task FileWithAnotherChecksumIsDeletedAndTheUpdateEndsInError()
        {
            // The given checksum differs from the file's real one.
            Publish(new string('0', 64), ("Setup.exe", "setup"));

            Assert.Null(await updater.EnsureUpdateOnStorage(context));

            Assert.Equal(UpdaterStatusType.Error, updater.Status);
            Assert.IsType<UpdateBinariesCorruptedException>(updater.InternalError);
            // The file that failed the check is not left in the release folder.
            Assert.False(File.Exists(Path.Combine(updater.GetTargetDirectory(new Version(2, 0)), "Setup.exe")));
        }

        [Fact]
        public async Task UpdateRunsTheInstallerWithTheUpdateParameters()
        {
            Publish(null, ("Setup.exe", Installer("setup")), ("readme.txt", "readme"));
            var release = await updater.EnsureUpdateOnStorage(context);
            // Backslashes are turned into slashes so the path suits chmod.
            var installer = Path.Combine(updater.GetTargetDirectory(release.Version), "Setup.exe").Replace('\\', '/');
            // Загруженный файл в Linux не исполняемый; Windows этого не требует.
            DeploymentTests.chmod(installer, Convert.ToInt32("755", 8));
            // The restart context contains a space, so it has to reach the installer as one quoted
            // argument.
            context.ClientRestartContext = "some user:7";

            Assert.True(await updater.UpdateAsync(context));

            var parameters = "/passive UPDATE_SERVER=" + context.UpdateUri + " RESTART_FRONT=TRUE \"RestartContext=some user:7\"";
            // The shell receives four arguments, with the quotes around the restart context
            // removed and its space kept.
            Assert.Equal(new[] { "/passive", "UPDATE_SERVER=" + context.UpdateUri, "RESTART_FRONT=TRUE", "RestartContext=some user:7" }, InstallerRun("setup"));
            // Update.cmd switches the console to code page 65001 and then runs the quoted
            // installer path with the same parameters.
            Assert.Equal(new[] { "@chcp 65001", "\"" + Path.Combine(updater.GetTargetDirectory(release.Version), "Setup.exe") + "\" " + parameters },
                File.ReadAllLines(Path.Combine(updater.UpdatesStorageRootPath, "Update.cmd")));
        }

        [Fact]
        public async Task InstallerIsASetupExeElseUpdateLoaderElseAnyExe()
        {
            // Each case is installed as version 3.i: a Setup-named .exe, even Setup2.exe in a
            // subfolder, is preferred over UpdateLoader.exe and other .exe files, Setup.txt is not
            // picked, UpdateLoader.exe beats a.exe, any .exe is used when nothing better exists,
            // and the last case has none.
            var cases = new[]
            {
                new[] { "a.exe", "UpdateLoader.exe", "sub/Setup2.exe", "Setup.txt" },
                new[] { "a.exe", "UpdateLoader.exe" },
                new[] { "readme.txt", "z.exe" },
                new[] { "readme.txt" }
            };
            var chosen = new List<string>();
            for (var i = 0; i < cases.Length; i++)
            {
                var version = new Version(3, i);
                foreach (var file in cases[i])
                    DeploymentTests.WriteScript(Path.Combine(updater.GetTargetDirectory(version), file).Replace('\\', '/'), Installer(i.ToString(), "echo " + file));

                // The files are written straight into the target folder of version 3.i before the
                // release is applied.
                await updater.ApplyAsync(context, ReleaseInfo.Create(version.ToString(), 0, cases[i].Select(file => (new Uri(context.UpdateUri, file), file))));
                // The last case has no installer, so there is no output to wait for; it ends in
                // Error with InvalidOperationException.
                if (i < 3)
                    chosen.AddRange(InstallerRun(i.ToString()));
            }

            Assert.Equal(new[] { "sub/Setup2.exe", "UpdateLoader.exe", "z.exe" }, chosen);
            Assert.Equal(UpdaterStatusType.Error, updater.Status);
            Assert.IsType<InvalidOperationException>(updater.InternalError);
        }

        [Fact]
        public async Task RunningAutoUpdateServiceRunsTheInstallerAndReportsItsFailure()
        {
            var service = Path.Combine(folder, "Brarovo.Troubleshooter.Service.exe");
            // A copy of BackOffice.exe under the service's file name is started, so a process with
            // that name runs while the update is applied.
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(DeploymentTests).Assembly.Location), "BackOffice.exe"), service);
            var installer = Path.Combine(updater.GetTargetDirectory(new Version(2, 0)), "Setup.exe").Replace('\\', '/');
            // The script records its run and then exits with code 3, which the updater reports as
            // UpdateLaunchingFailedException with "ExitCode = 3" in its message.
            DeploymentTests.WriteScript(installer, Installer("service") + "exit 3");
            using (var process = System.Diagnostics.Process.Start(service))
            {
                try
                {
                    Assert.True(Updater.IsAutoUpdatePossible());
                    await updater.ApplyAsync(context, ReleaseInfo.Create("2.0", 0, new[] { (new Uri(context.UpdateUri, "Setup.exe"), "Setup.exe") }));
                }
                finally
                {
                    // The process is killed in finally so it does not outlive a failing test.
                    process.Kill();
                    process.WaitForExit();
                }
            }

            Assert.True(File.Exists(Path.Combine(folder, "installer-service.txt")));
            Assert.Equal(UpdaterStatusType.Error, updater.Status);
            Assert.Contains("ExitCode = 3", Assert.IsType<UpdateLaunchingFailedException>(updater.InternalError).Message);
        }

        [Fact]
        public async Task ProcessesEndingDuringTheScanForTheServiceDoNotStopTheUpdate()
        {
            DeploymentTests.WriteScript(Path.Combine(updater.GetTargetDirectory(new Version(2, 0)), "Setup.exe").Replace('\\', '/'), Installer("busy"));
            // The loop keeps starting and ending /bin/true processes, so processes disappear while
            // the updater scans the running ones.
            using (var loop = System.Diagnostics.Process.Start("/bin/sh", "-c \"while :; do /bin/true; done\""))
            {
                try
                {
                    // Twenty scans raise nothing and find no service.
                    for (var i = 0; i < 20; i++)
                        Assert.False(Updater.IsAutoUpdatePossible());
                    await updater.ApplyAsync(context, ReleaseInfo.Create("2.0", 0, new[] { (new Uri(context.UpdateUri, "Setup.exe"), "Setup.exe") }));
                }
                finally
                {
                    loop.Kill();
                    loop.WaitForExit();
                }
            }

            Assert.Null(updater.InternalError);
            // No restart context is set in this test, so only three arguments reach the installer.
            Assert.Equal(new[] { "/passive", "UPDATE_SERVER=" + context.UpdateUri, "RESTART_FRONT=TRUE" }, InstallerRun("busy"));
        }

        [Fact]
        public async Task CancelEndsAnUpdateWaitingToRetryInAbort()
        {
            // Nothing listens on this freshly freed port, so every request fails and the update
            // waits to retry.
            var unreachable = new DeploymentUpdateContext(new Uri("http://127.0.0.1:" + FreePort() + "/"), new DeploymentUpdateConfig());
            var updater = new Updater(RmsComponentType.Office, "tests");

            // The task is not awaited before Cancel, so the cancel reaches an update that is still
            // running.
            var update = updater.EnsureUpdateOnStorage(unreachable);
            updater.Cancel();

            Assert.Null(await update);
            Assert.Equal(UpdaterStatusType.Abort, updater.Status);
        }
    }
}
