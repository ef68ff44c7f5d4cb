/*
 * Exercises the licensing types offline. It round-trips an empty License through
 * DataContractSerializer, then prints module and restriction names and whether each module is
 * present. Finally it runs a file-cached license client in a unique temp folder against a stub
 * server. CreateClient sets every client up the same way, so a second client on the same folder
 * shows what the first one stored there. The folder is deleted in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Brarovo.Framework.Common;
using Brarovo.Licensing.Client;
using Brarovo.Licensing.Core;
using Brarovo.Stubs;
using Microsoft.Extensions.Logging.Abstractions;

namespace Brarovo.Example
{
    internal static class LicensingExample
    {
        public static void Run(string[] args)
        {
            // Лицензия, которая ничего не разрешает, записанная и прочитанная через свой контракт данных.
            var serializer = new DataContractSerializer(typeof(License));
            License license;
            using (var stream = new MemoryStream())
            {
                // Position must go back to 0 after writing, or ReadObject would start at the end
                // of the stream.
                serializer.WriteObject(stream, new License());
                stream.Position = 0;
                license = (License)serializer.ReadObject(stream);
            }
            Console.WriteLine(license);
            Console.WriteLine("Modules in the licence: " + license.GetModuleIds().Count);

            // int.Parse throws on non-numeric arguments. Without arguments, three named module ids
            // and the bare number 12345 are checked.
            var moduleIds = args.Length > 0
                ? args.Select(int.Parse).ToArray()
                : new[] { ModuleId.Server, ModuleId.BackOffice, ModuleId.Delivery, 12345 };
            foreach (var moduleId in moduleIds)
                Console.WriteLine("Module {0}: {1} (present: {2})", moduleId, ModuleId.GetName(moduleId), license.IsModulePresent(moduleId));
            // Enum.GetValues returns a value once per name, so Distinct keeps one line per value
            // when names share a value.
            foreach (var restrictionId in Enum.GetValues(typeof(RestrictionId)).Cast<RestrictionId>().Distinct())
                Console.WriteLine("Restriction {0}: {1}", restrictionId, restrictionId.GetName());
            Console.WriteLine("Key: " + new RestrictionKey(ModuleId.Delivery, RestrictionId.ExpireDate));

            // Клиент лицензирования на временной папке с отказывающим сервером лицензий.
            var folder = Path.Combine(Path.GetTempPath(), "brarovo-licensing-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var client = CreateClient(folder);
                Console.WriteLine("Connections for modules {0} and {1}: {2}", ModuleId.BackOffice, ModuleId.Delivery,
                    client.GetSingularConnections(ModuleId.BackOffice, ModuleId.Delivery));
                // Records one BackOffice connection under a new id, marked as not local.
                client.AddObtainedConnections(new[] { new ConnectionInfo(ModuleId.BackOffice, Guid.NewGuid(), false) });
                Console.WriteLine("Obtained connections: " + Describe(client.GetObtainedConnections()));
                // A fresh client built on the same folder, showing what the first client's cache
                // holds.
                Console.WriteLine("A second client on the folder sees: " + Describe(CreateClient(folder).GetObtainedConnections()));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        private static ILicenseServiceClient CreateClient(string folder)
        {
            // An empty configuration callback and a logger that discards all output.
            var client = LicenseServiceClient.CreateFileCached(folder, c => { }, NullLogger<LicenseServiceClient>.Instance);
            client.SetMainLicenseService(new LicenseServer());
            return client;
        }

        private static string Describe(ConnectionInfo[] connections)
        {
            // Each connection is rendered as its module and id, with " (local)" appended when
            // IsLocal is true.
            return connections.Join(", ", c => string.Format("module {0}, connection {1}{2}", c.ModuleId, c.ConnectionId, c.IsLocal ? " (local)" : ""));
        }
    }
}
