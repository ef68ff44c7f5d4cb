/*
 * Gives the rest of the program static, query-style access to which RMS and Chain parts are
 * installed, where they live and what their products are called. One DeploymentManager, filled in
 * the static constructor with MSI-based and WiX-bundle providers, answers every query. The
 * properties only pick an edition and a component id, and they turn a missing component, path or
 * file into false or String.Empty. The temp folder properties create their folder on each read,
 * and IsSystemRebootPending checks Windows registry keys without using the manager.
 */
using System;
using System.IO;
using System.Linq;

using Microsoft.Win32;
using Brarovo.Framework.Common.Office;

namespace Brarovo.Deployment
{
	/// <summary>
	/// Exposes logic for querying components of braratroRMS and braratroChain
	/// due to install aware deployments.
	/// </summary>
	public static class InstallerHelper
	{
		public const string RmsName = "braratroRMS";
		public const string ChainName = "braratroChain";
		public const string OfficeName = "braratroOffice";
		public const string FrontName = "braratroFront";

		private const string RmsTempFolderName = "braratroRMS";
		private const string ChainTempFolderName = "braratroChain";
		private static readonly DeploymentManager Manager;

		/// <summary>
		/// Runs once before any member is first used. GetProduct and GetCommonComponent take the
		/// first match the manager yields, so they depend on what it returns when several of these
		/// providers answer.
		/// </summary>
		static InstallerHelper()
		{
			Manager = new DeploymentManager();
			Manager.RegisterDeployment(InstallAwareDeployment.Rms);
			Manager.RegisterDeployment(InstallAwareDeployment.Chain);
			Manager.RegisterDeployment(WixBundleDeployment.Rms);
			Manager.RegisterDeployment(WixBundleDeployment.Chain);
			Manager.RegisterDeployment(WixBundleDeployment.StandaloneRmsBackOffice);
			Manager.RegisterDeployment(WixBundleDeployment.StandaloneChainBackOffice);
			Manager.RegisterDeployment(WixBundleDeployment.StandaloneFront);
		}

		public static bool IsServerInstalled
		{
			get { return Manager.IsComponentInstalled(BackVisualizationMode.RMS, RmsComponentId.Server); }
		}

		public static bool IsOfficeInstalled
		{
			get { return Manager.IsComponentInstalled(BackVisualizationMode.RMS, RmsComponentId.BackOffice); }
		}

		public static bool IsFrontInstalled
		{
			get { return Manager.IsComponentInstalled(BackVisualizationMode.RMS, RmsComponentId.Front); }
		}

		public static bool IsAgentInstalled
		{
			get { return Manager.IsComponentInstalled(BackVisualizationMode.RMS, RmsComponentId.Agent); }
		}

		public static string RmsServerInstallationFolder
		{
			get { return GetProductComponentPath(BackVisualizationMode.RMS, RmsComponentId.Server); }
		}

		public static string RmsFrontInstallationFolder
		{
			get { return GetProductComponentPath(BackVisualizationMode.RMS, RmsComponentId.Front); }
		}

		public static string RmsOfficeExecutablePath
		{
			get
			{
				// A null component casts to null and falls through to String.Empty; a component
				// that does not implement IExecutableProductComponent would make this cast throw
				// InvalidCastException.
				var officeComponent = (IExecutableProductComponent)GetRmsComponent(RmsComponentId.BackOffice);
				// The executable path is returned only if the file actually exists on disk.
				return officeComponent != null && File.Exists(officeComponent.ExecutableFilePath)
					? officeComponent.ExecutableFilePath
					: String.Empty;
			}
		}

		public static string RmsTempFolder
		{
			get { return GetTempFolder(RmsTempFolderName); }
		}

		public static string RmsMainRegistryKey
		{
			get
			{
				var deployment = GetProduct(BackVisualizationMode.RMS);
				// Empty when no registered provider reports an installed RMS product.
				return deployment != null ? deployment.RegistryRootKey : String.Empty;
			}
		}

		public static bool IsChainServerInstalled
		{
			get { return Manager.IsComponentInstalled(BackVisualizationMode.Chain, RmsComponentId.Server); }
		}

		public static bool IsChainOfficeInstalled
		{
			get { return Manager.IsComponentInstalled(BackVisualizationMode.Chain, RmsComponentId.BackOffice); }
		}

		public static string ChainServerInstallationFolder
		{
			get { return GetProductComponentPath(BackVisualizationMode.Chain, RmsComponentId.Server); }
		}

		public static string ChainTempFolder
		{
			get { return GetTempFolder(ChainTempFolderName); }
		}

		public static string ChainMainRegistryKey
		{
			get
			{
				var deployment = GetProduct(BackVisualizationMode.Chain);
				return deployment != null ? deployment.RegistryRootKey : String.Empty;
			}
		}

		public static bool IsFineReaderEngineInstalled
		{
			// Uses a component lookup instead of Manager.IsComponentInstalled, so this is true
			// whenever any provider produces a FineReaderEngine component.
			get { return GetCommonComponent(CommonComponentId.FineReaderEngine) != null; }
		}

		public static string FineReaderEngineInstallationFolder
		{
			get
			{
				var component = GetCommonComponent(CommonComponentId.FineReaderEngine);
				return component == null ? String.Empty : component.InstallPath;
			}
		}

		public static string FineReaderEngineLicenseManagerExecutable
		{
			get
			{
				var component = (IExecutableProductComponent)GetCommonComponent(CommonComponentId.FineReaderEngine);
				return component != null && File.Exists(component.ExecutableFilePath)
					? component.ExecutableFilePath
					: String.Empty;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the common windows reboot registry keys,
		/// for any reason, require the machine to be rebooted.
		/// </summary>
		/// <value><c>true</c> if is system reboot pending; otherwise, <c>false</c>.</value>
		public static bool IsSystemRebootPending
		{
			get
			{
				// Each entry names a key, a value name and a check; both checks ignore the value
				// name and return true as soon as the key exists.
				var suspectKeyNames = new (string Path, string ValueName, Func<RegistryKey, string, bool> ValueValidator)[]
				{
					(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending", null, (key, _) => key != null),
					(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired", null, (key, _) => key != null)
				};

				// On a 64-bit system the 64-bit view is opened explicitly, so a 32-bit process
				// reads the real keys instead of the redirected ones.
				using var baseLocalMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
					Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Default);

				foreach (var suspect in suspectKeyNames)
				{
					try
					{
						// OpenSubKey returns null for a missing key, which both validators turn
						// into false.
						using var currentKey = baseLocalMachineKey.OpenSubKey(suspect.Path);
						if (suspect.ValueValidator(currentKey, suspect.ValueName))
							return true;
					}
					catch (SystemException) {} // XXX: Swallow all odd errors (no matter file access, read operation fails, etc.) as inconclusive
				}

				return false;
			}
		}

		public static IProductComponent GetProductComponent(BackVisualizationMode edition, ProductComponentIdentity componentId)
		{
			return Manager.GetComponent(edition, componentId);
		}

		public static IProductComponent GetRmsComponent(ProductComponentIdentity componentId)
		{
			return Manager.GetComponent(BackVisualizationMode.RMS, componentId);
		}

		public static IProductComponent GetChainComponent(ProductComponentIdentity componentId)
		{
			return Manager.GetComponent(BackVisualizationMode.Chain, componentId);
		}

		public static IProductComponent GetCommonComponent(CommonComponentId componentId)
		{
			// Several products may return this common component; the first one is used, or null if
			// there is none.
			return Manager.GetComponent(componentId).FirstOrDefault();
		}

		public static string GetProductName(BackVisualizationMode edition)
		{
			var deployment = GetProduct(edition);
			if (deployment == null)
			{
				// The fixed names are returned only when no product is installed, and only in that
				// case do editions other than RMS and Chain throw.
				switch (edition)
				{
					case BackVisualizationMode.RMS:
						return RmsName;
					case BackVisualizationMode.Chain:
						return ChainName;
					default:
						throw new ArgumentOutOfRangeException(nameof(edition));
				}
			}
			
			return deployment.Name;
		}

		private static IProductDeployment GetProduct(BackVisualizationMode edition)
		{
			return Manager.GetProducts()
				.FirstOrDefault(deployment => deployment.Edition == edition);
		}

		private static string GetProductComponentPath(BackVisualizationMode edition, ProductComponentIdentity componentId)
		{
			var component = Manager.GetComponent(edition, componentId);
			// A path is reported only when the directory exists, so an install location that no
			// longer exists gives String.Empty.
			return component != null && Directory.Exists(component.InstallPath)
				? component.InstallPath
				: String.Empty;
		}

		private static string GetTempFolder(string subFolder)
		{
			string tempFolder = Path.Combine(Path.GetTempPath(), subFolder);
			// CreateDirectory does nothing if the folder already exists, so repeated reads return
			// the same path, the system temp path plus braratroRMS or braratroChain.
			Directory.CreateDirectory(tempFolder);
			return tempFolder;
		}
	}
}
