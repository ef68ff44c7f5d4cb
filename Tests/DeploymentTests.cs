/*
 * Tests product detection and deployment helpers against a test installation made in the temporary
 * folder and under HKEY_LOCAL_MACHINE. The installation uses Windows Installer style
 * registrations: an UpgradeCodes entry linking an upgrade code to a packed product code, plus an
 * Uninstall entry with a name and a location, along with product flag values and component
 * folders. Further tests cover GUID packing, DeploymentManager's provider registry, starting or
 * finding the office executable's process, and administrator logon. Executables are written as
 * /bin/sh scripts made executable through libc chmod, and both installation tests record the
 * registry keys they write so that finally can delete them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading.Tasks;
using Brarovo.Deployment;
using Brarovo.Framework.Common;
using Brarovo.Framework.Common.Office;
using Microsoft.Win32;
using Xunit;

namespace Brarovo.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, which both installation tests need,
    /// since they use the same temporary root and registry keys.
    /// </summary>
    [Collection("Deployment")]
    public class DeploymentTests
    {
        /// <summary>
        /// Windows Installer records here, under each packed upgrade code, the packed codes of the
        /// products installed with it; InstallerHelper is expected to find products through these
        /// keys.
        /// </summary>
        private const string UpgradeCodesKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\";
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";
        /// <summary>
        /// The upgrade code the tests register the RMS product under; GetUpgradeCode maps a product
        /// code registered with it back to this value.
        /// </summary>
        private static readonly Guid RmsUpgradeCode = new Guid("4178D3CA-2A42-4115-8279-D88980552D99");

        [DllImport("libc")]
        internal static extern int chmod(string path, int mode);

        /// <summary>
        /// Creates the folder, writes the text after a #!/bin/sh line, and sets mode 755 (octal,
        /// 493 decimal: rwx for the owner, r-x for others) so the script can be launched directly.
        /// </summary>
        internal static string WriteScript(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "#!/bin/sh\n" + text + "\n");
            chmod(path, Convert.ToInt32("755", 8));
            return path;
        }

        /// <summary>
        /// Registers a product the way Windows Installer records one: a fresh product code, a value
        /// named by its packed form under the packed upgrade code, and an Uninstall entry with
        /// DisplayName and InstallLocation. Both key paths go into keys before the keys are
        /// created, so the caller's finally removes them; keys[Count - 2] and keys[Count - 1] are
        /// the two paths just added.
        /// </summary>
        private static Guid RegisterMsiProduct(List<string> keys, Guid upgradeCode, string name, string location)
        {
            var productCode = Guid.NewGuid();
            keys.Add(UpgradeCodesKey + upgradeCode.GetPacked());
            keys.Add(UninstallKey + productCode.ToString("B"));
            using (var key = Registry.LocalMachine.CreateSubKey(keys[keys.Count - 2]))
                key.SetValue(productCode.GetPacked(), string.Empty);
            using (var key = Registry.LocalMachine.CreateSubKey(keys[keys.Count - 1]))
            {
                key.SetValue("DisplayName", name);
                key.SetValue("InstallLocation", location);
            }
            return productCode;
        }

        [Fact]
        public void InstallerHelperFindsMsiProductAndWixBundleAndTheirComponents()
        {
            // Before anything is registered, the product name is the plain braratroRMS and no
            // server is reported.
            Assert.Equal("braratroRMS", InstallerHelper.GetProductName(BackVisualizationMode.RMS));
            Assert.False(InstallerHelper.IsServerInstalled);

            var root = Path.Combine(Path.GetTempPath(), "brarovo-tests-installation");
            // The first key is the product's main key, returned by RmsMainRegistryKey, which holds
            // the component flags.
            var keys = new List<string> { @"Software\Brarovo\braratroRMS" };
            try
            {
                // RMS через MSI: Server и Office установлены, Front нет, об Agent ничего не записано.
                var productCode = RegisterMsiProduct(keys, RmsUpgradeCode, "RMS test", Path.Combine(root, "RMS"));
                // Flag values match regardless of case (yes and Yes both count), while No and a
                // missing AgentInstalled value both mean not installed.
                using (var key = Registry.LocalMachine.CreateSubKey(keys[0]))
                {
                    key.SetValue("ServerInstalled", "yes");
                    key.SetValue("OfficeInstalled", "Yes");
                    key.SetValue("FrontInstalled", "No");
                }
                // Front.Net exists on disk, yet with FrontInstalled set to No its folder is
                // reported as empty, so the flag decides, not the folder.
                Directory.CreateDirectory(Path.Combine(root, "RMS", "Server"));
                Directory.CreateDirectory(Path.Combine(root, "RMS", "Front.Net"));
                // An empty BackOffice.exe is enough for the office executable path to be reported.
                File.WriteAllText(Directory.CreateDirectory(Path.Combine(root, "RMS", "Office")).FullName + "/BackOffice.exe", string.Empty);
                // The test expects InstallerHelper to recognize this upgrade code as the engine
                // product; no license manager file is created, so that path comes back empty.
                RegisterMsiProduct(keys, new Guid("6EC3F5F1-21C4-4417-8190-3950684A857B"), "Engine", Path.Combine(root, "Engine"));

                // Chain пакетом WiX: его Server установлен, Office нет.
                keys.Add(UninstallKey + Guid.NewGuid().ToString("B"));
                // A bundle entry: BundleUpgradeCode is written as a string array, which makes it a
                // multi-string value, and its DisplayName becomes the Chain product name.
                using (var key = Registry.LocalMachine.CreateSubKey(keys.Last()))
                {
                    key.SetValue("BundleUpgradeCode", new[] { "{e43245bc-d23b-40c4-b2c5-b81236cd1cc3}" });
                    key.SetValue("DisplayName", "Chain test");
                }
                // The Chain server is found through this upgrade code, and its InstallLocation
                // becomes ChainServerInstallationFolder.
                RegisterMsiProduct(keys, new Guid("918A953A-25BA-4D57-9F46-B361E44537A8"), "Chain server", Path.Combine(root, "Chain"));
                Directory.CreateDirectory(Path.Combine(root, "Chain"));

                Assert.Equal("RMS test", InstallerHelper.GetProductName(BackVisualizationMode.RMS));
                Assert.Equal(RmsUpgradeCode, GuidExtensions.GetUpgradeCode(productCode));
                Assert.True(InstallerHelper.IsServerInstalled);
                Assert.True(InstallerHelper.IsOfficeInstalled);
                Assert.False(InstallerHelper.IsFrontInstalled);
                Assert.False(InstallerHelper.IsAgentInstalled);
                Assert.Equal(Path.Combine(root, "RMS", "Server"), InstallerHelper.RmsServerInstallationFolder);
                Assert.Equal(string.Empty, InstallerHelper.RmsFrontInstallationFolder);
                Assert.Equal(Path.Combine(root, "RMS", "Office", "BackOffice.exe"), InstallerHelper.RmsOfficeExecutablePath);
                Assert.Equal(Path.Combine(@"Software\Brarovo", "braratroRMS"), InstallerHelper.RmsMainRegistryKey);
                Assert.True(Directory.Exists(InstallerHelper.RmsTempFolder));
                Assert.True(InstallerHelper.IsFineReaderEngineInstalled);
                Assert.Equal(Path.Combine(root, "Engine"), InstallerHelper.FineReaderEngineInstallationFolder);
                Assert.Equal(string.Empty, InstallerHelper.FineReaderEngineLicenseManagerExecutable);

                Assert.Equal("Chain test", InstallerHelper.GetProductName(BackVisualizationMode.Chain));
                Assert.True(InstallerHelper.IsChainServerInstalled);
                Assert.False(InstallerHelper.IsChainOfficeInstalled);
                // With Chain's office not installed, GetChainComponent gives null for BackOffice.
                Assert.Null(InstallerHelper.GetChainComponent(RmsComponentId.BackOffice));
                Assert.Equal(Path.Combine(root, "Chain"), InstallerHelper.ChainServerInstallationFolder);
                Assert.Equal(Path.Combine(@"Software\braratro", "Chain"), InstallerHelper.ChainMainRegistryKey);
                Assert.False(InstallerHelper.IsSystemRebootPending);
            }
            finally
            {
                // The false argument makes deleting a key that was never created do nothing, so a
                // test that fails midway still removes the rest.
                foreach (var key in keys)
                    Registry.LocalMachine.DeleteSubKeyTree(key, false);
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void GuidsArePackedAsWindowsInstallerKeepsThem()
        {
            // Packing reverses the hex digits within each of the first three groups and swaps the
            // two digits of each following byte: 4178D3CA becomes ac3d8714, 2A42 becomes 24a2, and
            // 8279 becomes 2897. The result is lowercase without dashes; unpacking accepts upper
            // case but rejects the dashed form with FormatException.
            Assert.Equal("ac3d871424a2511428978d980855d299", RmsUpgradeCode.GetPacked());
            Assert.Equal(RmsUpgradeCode, "AC3D871424A2511428978D980855D299".GetUnpackedGuid());
            Assert.Throws<FormatException>(() => "4178D3CA-2A42-4115-8279-D88980552D99".GetUnpackedGuid());
        }

        [Fact]
        public void DeploymentManagerAnswersFromTheRegisteredProviders()
        {
            // Provider and Product are the small implementations at the end of this class, and the
            // product's component dictionary is filled through an index initializer.
            var component = new CommonProductComponent(new Product(), "Server");
            var rms = new Provider(BackVisualizationMode.RMS, new Product { Components = { [RmsComponentId.Server] = component } });
            var manager = new DeploymentManager();

            // Null is rejected, and registering the same provider a second time throws
            // InvalidOperationException.
            Assert.Throws<ArgumentNullException>(() => manager.RegisterDeployment<IDeploymentProvider>(null));
            manager.RegisterDeployment(rms);
            // A provider whose product is null: GetProducts leaves it out, and lookups for its
            // edition return nothing.
            manager.RegisterDeployment(new Provider(BackVisualizationMode.Chain, null));
            Assert.Throws<InvalidOperationException>(() => manager.RegisterDeployment(rms));

            Assert.Equal(new[] { rms.GetProduct() }, manager.GetProducts());
            Assert.Empty(manager.GetProducts(BackVisualizationMode.Chain));
            Assert.Same(component, manager.GetComponent(BackVisualizationMode.RMS, RmsComponentId.Server));
            Assert.Null(manager.GetComponent(BackVisualizationMode.Chain, RmsComponentId.Server));
            // Without an edition, GetComponent returns a collection, here holding only the RMS
            // component.
            Assert.Equal(new[] { component }, manager.GetComponent(RmsComponentId.Server));
            // True for Server, which is in the product's dictionary, and false for Front, which is
            // not.
            Assert.True(manager.IsComponentInstalled(BackVisualizationMode.RMS, RmsComponentId.Server));
            Assert.False(manager.IsComponentInstalled(BackVisualizationMode.RMS, RmsComponentId.Front));
        }

        [Fact]
        public async Task OfficeComponentGivesItsRunningProcessOrStartsIt()
        {
            // Найденный продукт хранится до конца процесса: установка та же, что в тесте выше.
            var root = Path.Combine(Path.GetTempPath(), "brarovo-tests-installation");
            var keys = new List<string> { @"Software\Brarovo\braratroRMS" };
            try
            {
                // Registers the same RMS location as the test above, with only OfficeInstalled
                // set.
                RegisterMsiProduct(keys, RmsUpgradeCode, "RMS test", Path.Combine(root, "RMS"));
                using (var key = Registry.LocalMachine.CreateSubKey(keys[0]))
                    key.SetValue("OfficeInstalled", "Yes");
                var office = (IExecutableProductComponent)InstallerHelper.GetRmsComponent(RmsComponentId.BackOffice);
                Assert.Equal(Path.Combine(root, "RMS", "Office", "BackOffice.exe"), office.ExecutableFilePath);
                // The file does not exist yet, so Execute throws FileNotFoundException instead of
                // starting anything.
                await Assert.ThrowsAsync<FileNotFoundException>(() => office.Execute());
                // Запущенный процесс носит другое имя, и процесс с именем BackOffice так и не появляется.
                WriteScript(office.ExecutableFilePath, "sleep 1");
                var error = await Assert.ThrowsAsync<InvalidOperationException>(() => office.Execute());
                Assert.Equal("BackOffice has never been executed.", error.Message);

                // Процесса BackOffice нет, значит, запущенный ниже процесс — процесс теста.
                File.Copy(Path.Combine(Path.GetDirectoryName(typeof(DeploymentTests).Assembly.Location), "BackOffice.exe"), office.ExecutableFilePath, true);
                // The first Execute starts the copied program; the second finds that running
                // process instead of starting another, which is why the two Ids are equal.
                using (var started = await office.Execute())
                using (var found = await office.Execute())
                {
                    try
                    {
                        Assert.Equal("BackOffice", started.ProcessName);
                        Assert.Equal(started.Id, found.Id);
                    }
                    finally
                    {
                        // Killed and waited for, so that the next step and the folder deletion do
                        // not meet a running BackOffice.
                        started.Kill();
                        started.WaitForExit();
                    }
                }

                // Запускающий файл сразу завершается, запустив BackOffice: процесс находится по имени.
                var program = Path.Combine(root, "RMS", "BackOffice.exe");
                // The real program moves next to the Office folder, and a launcher script takes
                // its place that starts it in the background with & and exits at once.
                File.Move(office.ExecutableFilePath, program);
                WriteScript(office.ExecutableFilePath, "\"" + program + "\" &");
                // The process returned is the BackOffice one the launcher started, not the
                // launcher itself, so killing it leaves nothing running.
                using (var launched = await office.Execute())
                {
                    Assert.Equal("BackOffice", launched.ProcessName);
                    launched.Kill();
                    launched.WaitForExit();
                }
            }
            finally
            {
                foreach (var key in keys)
                    Registry.LocalMachine.DeleteSubKeyTree(key, false);
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        [Fact]
        public void LogonAsAdminGrantsAnAdministratorAtOnce()
        {
            // A precondition for this test, reported with its own message if it is not met.
            Assert.True(new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator), "The tests run as an administrator (root).");
            var logon = new LogonAsAdmin();

            // Since the process is already an administrator, Logon succeeds without switching to
            // another user, so no user is recorded.
            Assert.True(logon.Logon("Test product"));
            Assert.False(logon.LogonAsAnotherUser);
            Assert.Null(logon.User);
        }

        /// <summary>
        /// A provider that returns the product it was given, which may be null, as in the Chain
        /// registration.
        /// </summary>
        private sealed class Provider : IDeploymentProvider
        {
            private readonly IProductDeployment product;

            public Provider(BackVisualizationMode edition, IProductDeployment product)
            {
                Edition = edition;
                this.product = product;
            }

            public BackVisualizationMode Edition { get; }

            public IProductDeployment GetProduct() => product;
        }

        /// <summary>
        /// A product with a fixed name, edition and registry key and a temporary install path; its
        /// components are looked up in the mutable dictionary the test fills.
        /// </summary>
        private sealed class Product : IProductDeployment
        {
            public string Name => "Test product";

            public string InstallPath { get; } = Path.Combine(Path.GetTempPath(), "brarovo-tests-product");

            public BackVisualizationMode Edition => BackVisualizationMode.RMS;

            public string RegistryRootKey => @"Software\Brarovo\Test";

            public Dictionary<ProductComponentIdentity, IProductComponent> Components { get; } = new Dictionary<ProductComponentIdentity, IProductComponent>();

            public IProductComponent GetComponent(ProductComponentIdentity identity) => Components.GetOrDefault(identity);
        }
    }
}
