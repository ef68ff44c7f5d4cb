/*
 * Fakes installed products in the local-machine registry and on disk, prints what InstallerHelper
 * reports about them, and starts the faked Office program. RunDeployment records every registry
 * key it creates, using RegisterMsiProduct for each MSI-style product. Its finally block deletes
 * those keys and the temp installation folder even when a step throws. The Chain product is
 * registered as a bundle whose Server and Office parts are separate MSI products. Writing under
 * HKEY_LOCAL_MACHINE requires administrator rights.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using Brarovo.Deployment;
using Brarovo.Framework.Common.Office;
using Microsoft.Win32;

namespace Brarovo.Example
{
    internal static class DeploymentExample
    {
        /// <summary>
        /// Subkey paths under HKEY_LOCAL_MACHINE; the trailing separator lets a key name be
        /// appended directly.
        /// </summary>
        private const string UpgradeCodesKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\";
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";
        private const string RmsKey = @"Software\Brarovo\braratroRMS";

        /// <summary>
        /// Пишет в реестр придуманные установки (RMS через MSI, Chain пакетом WiX), печатает, что находит InstallerHelper,
        /// запускает программу Office и удаляет установки.
        /// </summary>
        public static void RunDeployment(string[] args)
        {
            // All fake install folders sit under one temp directory, so a single recursive delete
            // in finally clears them.
            var root = Path.Combine(Path.GetTempPath(), "brarovo-example-installation");
            // Seeded with RmsKey because that key is created directly below rather than through
            // RegisterMsiProduct; every other key is added as it is written.
            var keys = new List<string> { RmsKey };
            try
            {
                // RMS, установленный через MSI: Server, Office и Front, без Agent.
                var rms = Path.Combine(root, "RMS");
                keys.AddRange(RegisterMsiProduct("4178D3CA-2A42-4115-8279-D88980552D99", "braratroRMS (example)", rms));
                // Each present component gets a "<Name>Installed" value of "Yes". Agent gets no
                // value, which is the case the IsAgentInstalled line prints.
                using (var key = Registry.LocalMachine.CreateSubKey(RmsKey))
                    foreach (var component in new[] { "Server", "Office", "Front" })
                        key.SetValue(component + "Installed", "Yes");
                // Front's folder is named Front.Net, not Front.
                foreach (var folder in new[] { "Server", "Office", "Front.Net" })
                    Directory.CreateDirectory(Path.Combine(rms, folder));
                // A real BackOffice.exe is copied from the example's own directory, so the
                // component started at the end has a program to run. If that file is missing,
                // File.Copy throws and control goes straight to cleanup.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BackOffice.exe"), Path.Combine(rms, "Office", "BackOffice.exe"));

                // Движок FineReader, отдельный продукт MSI.
                var engine = Path.Combine(root, "FineReaderEngine");
                keys.AddRange(RegisterMsiProduct("6EC3F5F1-21C4-4417-8190-3950684A857B", "FineReader Engine (example)", engine));
                Directory.CreateDirectory(engine);
                // An empty file is enough here: the example needs only a file at that path.
                File.WriteAllText(Path.Combine(engine, "Engine80LicenseManager.exe"), string.Empty);

                // Chain, установленный пакетом WiX, чьи Server и Office — продукты MSI.
                var chain = Path.Combine(root, "Chain");
                // The bundle's uninstall entry is keyed by a fresh braced GUID on each run.
                var bundleKey = UninstallKey + Guid.NewGuid().ToString("B");
                // Added to the list before the key is created, so cleanup also covers a write that
                // fails part-way.
                keys.Add(bundleKey);
                using (var key = Registry.LocalMachine.CreateSubKey(bundleKey))
                {
                    // A string array is stored as a multi-string (REG_MULTI_SZ) value.
                    key.SetValue("BundleUpgradeCode", new[] { "{E43245BC-D23B-40C4-B2C5-B81236CD1CC3}" });
                    key.SetValue("DisplayName", "braratroChain (example)");
                    key.SetValue("InstallLocation", chain);
                }
                keys.AddRange(RegisterMsiProduct("918A953A-25BA-4D57-9F46-B361E44537A8", "braratroChain Server", Path.Combine(chain, "Server")));
                keys.AddRange(RegisterMsiProduct("86D929BF-89E1-4E56-9A2D-8ADBBA9EBAE3", "braratroChain Office", Path.Combine(chain, "Office")));
                // Only Chain's Server folder is created; Chain Office is registered in the
                // registry but has no folder.
                Directory.CreateDirectory(Path.Combine(chain, "Server"));

                // Every helper property is read here, after all keys and folders exist and before
                // anything is printed.
                var answers = new (string, object)[]
                {
                    ("GetProductName(RMS)", InstallerHelper.GetProductName(BackVisualizationMode.RMS)),
                    ("IsServerInstalled", InstallerHelper.IsServerInstalled),
                    ("IsOfficeInstalled", InstallerHelper.IsOfficeInstalled),
                    ("IsFrontInstalled", InstallerHelper.IsFrontInstalled),
                    ("IsAgentInstalled", InstallerHelper.IsAgentInstalled),
                    ("RmsServerInstallationFolder", InstallerHelper.RmsServerInstallationFolder),
                    ("RmsFrontInstallationFolder", InstallerHelper.RmsFrontInstallationFolder),
                    ("RmsOfficeExecutablePath", InstallerHelper.RmsOfficeExecutablePath),
                    ("RmsTempFolder", InstallerHelper.RmsTempFolder),
                    ("RmsMainRegistryKey", InstallerHelper.RmsMainRegistryKey),
                    ("GetProductName(Chain)", InstallerHelper.GetProductName(BackVisualizationMode.Chain)),
                    ("IsChainServerInstalled", InstallerHelper.IsChainServerInstalled),
                    ("IsChainOfficeInstalled", InstallerHelper.IsChainOfficeInstalled),
                    ("ChainServerInstallationFolder", InstallerHelper.ChainServerInstallationFolder),
                    ("ChainTempFolder", InstallerHelper.ChainTempFolder),
                    ("ChainMainRegistryKey", InstallerHelper.ChainMainRegistryKey),
                    ("IsFineReaderEngineInstalled", InstallerHelper.IsFineReaderEngineInstalled),
                    ("FineReaderEngineInstallationFolder", InstallerHelper.FineReaderEngineInstallationFolder),
                    ("FineReaderEngineLicenseManagerExecutable", InstallerHelper.FineReaderEngineLicenseManagerExecutable),
                    ("IsSystemRebootPending", InstallerHelper.IsSystemRebootPending)
                };
                // {0,-42} left-aligns each name in a 42-character column.
                foreach (var (name, value) in answers)
                    Console.WriteLine("{0,-42}{1}", name + ":", value);

                // Execute comes from IExecutableProductComponent. .Result blocks until the started
                // process is available, and the process is killed right away so the run can
                // finish.
                var office = (IExecutableProductComponent)InstallerHelper.GetRmsComponent(RmsComponentId.BackOffice);
                using (var process = office.Execute().Result)
                {
                    Console.WriteLine("Office started: process {0} ({1})", process.Id, process.ProcessName);
                    process.Kill();
                }
            }
            finally
            {
                // With throwOnMissingSubKey false, keys that were never written are skipped
                // without an exception, so cleanup also works after a partial setup.
                foreach (var key in keys)
                    Registry.LocalMachine.DeleteSubKeyTree(key, false);
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Просит права администратора для продукта; пользователю не из администраторов показывает диалог.
        /// </summary>
        public static void RunLogon(string[] args)
        {
            var productName = InstallerHelper.GetProductName(BackVisualizationMode.RMS);
            // Prints the product name, the current Windows account and whatever LogonAsAdmin.Logon
            // returns for that product.
            Console.WriteLine("Logon as administrator for {0}, as user {1}: {2}", productName, WindowsIdentity.GetCurrent().Name, new LogonAsAdmin().Logon(productName));
        }

        /// <summary>
        /// Пишет то, что Windows Installer хранит об установленном продукте; возвращает записанные ключи.
        /// </summary>
        private static string[] RegisterMsiProduct(string upgradeCode, string name, string location)
        {
            // A new product code on each call, so products registered under one upgrade code never
            // clash.
            var productCode = Guid.NewGuid();
            // The UpgradeCodes subkey is named by the packed upgrade code. Its single value, named
            // by the packed product code, links the upgrade code to the product.
            var upgradeKey = UpgradeCodesKey + new Guid(upgradeCode).GetPacked();
            // The uninstall entry is keyed by the braced product code and holds the name, version
            // and install location.
            var productKey = UninstallKey + productCode.ToString("B");
            using (var key = Registry.LocalMachine.CreateSubKey(upgradeKey))
                key.SetValue(productCode.GetPacked(), string.Empty);
            using (var key = Registry.LocalMachine.CreateSubKey(productKey))
            {
                key.SetValue("DisplayName", name);
                key.SetValue("DisplayVersion", "8.1.0");
                key.SetValue("InstallLocation", location);
            }
            // Both paths are returned so the caller can add them to its cleanup list.
            return new[] { upgradeKey, productKey };
        }
    }
}
