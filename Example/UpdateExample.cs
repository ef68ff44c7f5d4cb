/*
 * Drives the updater end to end against a local update server serving a temp folder. It publishes
 * release 2.0, checks for updates from version 1.0, downloads the last applicable release, applies
 * it, and prints the arguments the installer received. The installer is a shell script that writes
 * its arguments to a file, which the example polls for. Both the server folder and the updater's
 * storage root are removed in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using Brarovo.Deployment;
using Brarovo.Deployment.Update;
using Brarovo.Stubs;

namespace Brarovo.Example
{
    internal static class UpdateExample
    {
        /// <summary>
        /// Declares chmod from libc, used to mark the downloaded installer as executable.
        /// </summary>
        [DllImport("libc")]
        private static extern int chmod(string path, int mode);

        /// <summary>
        /// Поднимает сервер обновлений на временной папке с релизом 2.0, проверяет обновления для версии 1.0,
        /// загружает релиз, устанавливает его и печатает аргументы, с которыми запущен установщик.
        /// </summary>
        public static void Run(string[] args)
        {
            var folder = Path.Combine(Path.GetTempPath(), "brarovo-example-update-server");
            var arguments = Path.Combine(folder, "installer-arguments.txt");
            var updater = new Updater(RmsComponentType.Front, "example");
            try
            {
                // Папка обновлений сервера: updates.ini, установщик, записывающий свои аргументы, и файл данных.
                var update = Directory.CreateDirectory(Path.Combine(folder, "update", "data")).Parent.FullName;
                // Setup.exe is a shell script; "$@" writes all of its arguments into
                // installer-arguments.txt.
                File.WriteAllText(Path.Combine(update, "Setup.exe"), "#!/bin/sh\necho \"$@\" > " + arguments + "\n");
                File.WriteAllText(Path.Combine(update, "data", "readme.txt"), "Release 2.0\n");
                string checksum;
                using (var sha = SHA256.Create())
                    checksum = BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(Path.Combine(update, "Setup.exe")))).Replace("-", string.Empty);
                File.WriteAllText(Path.Combine(update, "updates.ini"), "[UpdateInfo]\r\nVersion=2.0\r\nFileName=Setup.exe|sha256=" + checksum + "\r\nFileName1=data/readme.txt\r\n");

                // Binding to port 0 lets the system pick a free loopback port, which is read and
                // then released for the update server.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                using (var server = new UpdateServer(folder, port))
                {
                    // CurrentVersion 1.0 is below the published 2.0, so that release shows up as
                    // applicable.
                    var context = new DeploymentUpdateContext(server.Uri, new DeploymentUpdateConfig()) { CurrentVersion = new Version(1, 0) };
                    Console.WriteLine("Update server: {0}, updates: {1}", context.ServerUri, context.UpdateUri);
                    updater.UpdaterStatusChanged += (sender, e) => Console.WriteLine("Status: " + e.UpdaterStatus);

                    var info = updater.GetUpdateInfoAsync(context).Result;
                    foreach (var release in info.ApplicableUpdates)
                        Console.WriteLine("Release {0} for {1}: {2}", release.Version, info.CurrentVersion, string.Join(", ", release.Content.Values));

                    // The last applicable release is fetched to local storage; .Result blocks
                    // until it is there.
                    var target = updater.EnsureUpdateOnStorage(context, info.ApplicableUpdates.Last()).Result;
                    var directory = updater.GetTargetDirectory(target.Version);
                    Console.WriteLine("Downloaded to {0}: {1}; ready: {2}", directory, string.Join(", ", Directory.GetFiles(directory, "*", SearchOption.AllDirectories).Select(Path.GetFileName)), updater.IsUpdateReady(target));

                    // Загруженный файл в Linux не исполняемый; Windows этого не требует.
                    chmod(Path.Combine(directory, "Setup.exe").Replace('\\', '/'), Convert.ToInt32("755", 8));
                    // Applied after the chmod above set mode 755; parsed from octal, that is 493,
                    // read-write-execute for the owner and read-execute for others.
                    updater.ApplyAsync(context, target).Wait();
                    // Polls at most 50 times at 100 ms each, five seconds in all, because the
                    // installer may write its file after ApplyAsync's task ends. ReadAllText below
                    // throws if the file never appears.
                    for (var i = 0; i < 50 && !File.Exists(arguments); i++)
                        Thread.Sleep(100);
                    Console.WriteLine("Status: {0}; installer arguments: {1}", updater.Status, File.ReadAllText(arguments).Trim());
                }
            }
            finally
            {
                Directory.Delete(folder, true);
                // The storage root exists only if something was downloaded, hence the check.
                if (Directory.Exists(updater.UpdatesStorageRootPath))
                    Directory.Delete(updater.UpdatesStorageRootPath, true);
            }
        }
    }
}
