using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Brarovo.Licensing.Core;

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
                serializer.WriteObject(stream, new License());
                stream.Position = 0;
                license = (License)serializer.ReadObject(stream);
            }
            Console.WriteLine(license);
            Console.WriteLine("Modules in the licence: " + license.GetModuleIds().Count);

            var moduleIds = args.Length > 0
                ? args.Select(int.Parse).ToArray()
                : new[] { ModuleId.Server, ModuleId.BackOffice, ModuleId.Delivery, 12345 };
            foreach (var moduleId in moduleIds)
                Console.WriteLine("Module {0}: {1} (present: {2})", moduleId, ModuleId.GetName(moduleId), license.IsModulePresent(moduleId));
            foreach (var restrictionId in Enum.GetValues(typeof(RestrictionId)).Cast<RestrictionId>().Distinct())
                Console.WriteLine("Restriction {0}: {1}", restrictionId, restrictionId.GetName());
            Console.WriteLine("Key: " + new RestrictionKey(ModuleId.Delivery, RestrictionId.ExpireDate));
        }
    }
}
