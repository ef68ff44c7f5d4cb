/*
 * Dispatches the first command-line argument to one of the example subcommands and passes the
 * remaining arguments to it. Names are matched by the dictionary's default, case-sensitive string
 * comparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Example
{
    /// <summary>
    /// Короткий пример: подкоманды для каждой библиотеки.
    /// </summary>
    internal static class Program
    {
        private static readonly Dictionary<string, Action<string[]>> Commands = new Dictionary<string, Action<string[]>>
        {
            ["licensing"] = LicensingExample.Run,
            ["delivery"] = DeliveryExample.Run,
            ["printing"] = PrintingExample.Run,
            ["deployment"] = DeploymentExample.RunDeployment,
            ["logon"] = DeploymentExample.RunLogon,
            ["update"] = UpdateExample.Run,
        };

        private static int Main(string[] args)
        {
            // A missing or unknown name prints a usage line listing every key and returns 1.
            // Otherwise the handler runs and 0 is returned; any exception from the handler
            // propagates out of Main.
            if (args.Length == 0 || !Commands.TryGetValue(args[0], out var command))
            {
                Console.WriteLine("usage: Brarovo.Example.exe <" + string.Join("|", Commands.Keys) + "> [arguments]");
                return 1;
            }
            command(args.Skip(1).ToArray());
            return 0;
        }
    }
}
