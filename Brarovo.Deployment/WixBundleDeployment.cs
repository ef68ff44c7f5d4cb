/*
 * Locates products installed by WiX bundles and reports their properties and components from the
 * Windows registry and Windows Installer. Each static provider pairs a bundle upgrade code, an
 * edition and a registry subkey with a set of component definitions. InternalGetProduct scans the
 * 32-bit Uninstall registry entries for a bundle whose upgrade code list contains that code. On a
 * match it wraps the entry's key name in a ProductDeployment, which reads name, version and
 * install path from the same entry and resolves components through MsiApi by their own package
 * upgrade codes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using IO = System.IO;

using Brarovo.Framework.Common.Office;
using Microsoft.Win32;

namespace Brarovo.Deployment {
	/// <summary>
	/// Implementation of product deployment handler for
	/// the products installed with Wix bundles.
	/// </summary>
	internal sealed class WixBundleDeployment : DeploymentBase {
		#region Well-known deployments

		/// <summary>
		/// Reference to BrarovoFront.Net v8 product.
		/// </summary>
		public static readonly IDeploymentProvider Rms = DefineInstance(ProductUpgradeCodeGuid.Rms, BackVisualizationMode.RMS, DeploymentRegistry.RmsSubkey)
			.WithComponent(WellknownComponent.RmsServer)
			.WithComponent(WellknownComponent.RmsOffice)
			.WithComponent(WellknownComponent.Front)
			.WithComponent(WellknownComponent.Agent);

		/// <summary>
		/// Reference to BrarovoChain product.
		/// </summary>
		public static readonly IDeploymentProvider Chain = DefineInstance(ProductUpgradeCodeGuid.Chain, BackVisualizationMode.Chain, DeploymentRegistry.ChainSubkey)
			.WithComponent(WellknownComponent.ChainServer)
			.WithComponent(WellknownComponent.ChainOffice)
			.WithComponent(WellknownComponent.Front)
			.WithComponent(WellknownComponent.Agent);
		#endregion

		#region Single components

		/// <summary>
		/// Демо-версия braratro RMS 7.1x - 7.2x back office.
		/// </summary>
		public static readonly IDeploymentProvider StandaloneRmsBackOffice = DefineInstance(ProductUpgradeCodeGuid.StandaloneRmsOffice, BackVisualizationMode.RMS, DeploymentRegistry.RmsSubkey)
			.WithComponent(WellknownComponent.RmsOffice);

		/// <summary>
		/// Демо-версия BrarovoChain Back-Office.
		/// </summary>
		public static readonly IDeploymentProvider StandaloneChainBackOffice = DefineInstance(ProductUpgradeCodeGuid.StandaloneChainOffice, BackVisualizationMode.Chain, DeploymentRegistry.ChainSubkey)
			.WithComponent(WellknownComponent.ChainOffice);

		/// <summary>
		/// Демо-версия BrarovoFront v8.
		/// </summary>
		public static readonly IDeploymentProvider StandaloneFront = DefineInstance(ProductUpgradeCodeGuid.StandaloneFront, BackVisualizationMode.RMS, DeploymentRegistry.RmsSubkey)
			.WithComponent(WellknownComponent.Front)
			.WithComponent(WellknownComponent.Agent);
		#endregion

		#region Deployment management

		/// <summary>
		/// Builds a provider with no components yet; the WithComponent calls on the returned
		/// instance add them, and every instance shares the same manufacturer root key.
		/// </summary>
		private static DeploymentBase DefineInstance(Guid upgradeCode, BackVisualizationMode edition, string registryProductSubkey) {
			return new WixBundleDeployment {
				UpgradeCode = upgradeCode,
				Edition = edition,
				ManufacturerRegistryRootKey = DeploymentRegistry.ManufacturerRegistryRootKey,
				ProductRegistrySubkey = registryProductSubkey
			};
		}

		/// <summary>
		/// Gets upgrade code of deployment. Determines product by it's upgrade code GUID.
		/// </summary>
		public Guid UpgradeCode {
			get;
			private set;
		}

		/// <summary>
		/// Returns the name of the first Uninstall subkey whose BundleUpgradeCode value lists the
		/// given upgrade code, or null when the Uninstall key is missing or no entry matches. On a
		/// 64-bit system this reads the 32-bit view of the registry, not the native one.
		/// </summary>
		private static string GetBundleCode(Guid bundleUpgradeCode) {
			using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)) {
				using (var uninstallRoot = localMachine.OpenSubKey(DeploymentRegistry.SoftwareUninstallRootKey)) {
					if (uninstallRoot == null) {
						return null;
					}

					// The "B" format gives lowercase hex in braces, so the comparison below
					// ignores case to also match values written in upper case.
					string upgradeCodeSearch = bundleUpgradeCode.ToString("B");
					foreach (var subkeyName in uninstallRoot.GetSubKeyNames()) {
						using (var uninstallEntry = uninstallRoot.OpenSubKey(subkeyName)) {
							// A subkey removed after GetSubKeyNames ran opens as null and is
							// skipped.
							if (uninstallEntry == null) {
								continue;
							}
							// The value is read as a string array; a missing value or one stored
							// as another type becomes null, and the entry is skipped.
							var upgradeCodesArray = uninstallEntry.GetValue(DeploymentRegistry.UninstallBundleUpgradeCodeValue) as string[];

							if (upgradeCodesArray != null && upgradeCodesArray.Contains(upgradeCodeSearch, StringComparer.InvariantCultureIgnoreCase)) {
								return subkeyName;
							}
						}
					}
					return null;
				}
			}
		}

		/// <inheritDoc />
		protected override IProductDeployment InternalGetProduct() {
			// No matching bundle means the product is reported as not installed by returning null.
			string bundleCode = GetBundleCode(UpgradeCode);
			return bundleCode == null ? null : new ProductDeployment(bundleCode, this);
		}
		#endregion

		#region Private types
		/// <summary>
		/// Bundle upgrade codes, one per provider defined above; GetBundleCode matches them against
		/// the Uninstall entries.
		/// </summary>
		static class ProductUpgradeCodeGuid {
			#region WiX UpgradeCode variables

			public static readonly Guid Rms = new Guid("{0A03243D-AAA8-4CD2-B463-7DCB31627DB3}");
			public static readonly Guid Chain = new Guid("{E43245BC-D23B-40C4-B2C5-B81236CD1CC3}");
			public static readonly Guid StandaloneFront = new Guid("{E3969253-2000-4E33-9AFF-275764BBDEBD}");
			public static readonly Guid StandaloneRmsOffice = new Guid("{D2DC5F2A-7006-46EF-8DAE-4E511B1C391E}");
			public static readonly Guid StandaloneChainOffice = new Guid("{E4D74491-8BB1-4548-A890-3CDC80787E13}");

			#endregion
		}

		/// <summary>
		/// Upgrade codes of the individual packages, passed to MsiApi.GetRelatedProducts to find
		/// installed product codes.
		/// </summary>
		static class ComponentUpgradeCodeGuid {
			#region WiX UpgradeCode variables

			public static readonly Guid RmsServer = new Guid("{97136C66-3BE9-4575-AE0D-79F4DBF507D0}");
			public static readonly Guid ChainServer = new Guid("{918A953A-25BA-4D57-9F46-B361E44537A8}");
			public static readonly Guid RmsOffice = new Guid("{5EA956E5-DCF9-4AD0-9B74-B3CD5BD55A94}");
			public static readonly Guid ChainOffice = new Guid("{86D929BF-89E1-4E56-9A2D-8ADBBA9EBAE3}");
			public static readonly Guid Front = new Guid("{68E06150-7C96-437B-88AF-8F3A1DE0392C}");

			public static readonly Guid Support = new Guid("{A011ABA8-B5BE-4026-AC45-146B2D24C9B2}");

			#endregion
		}

		/// <summary>
		/// Known product components.
		/// </summary>
		/// <remarks>
		/// These constants are used for requesting components
		/// on conjecture that the component is installed by this deployment.
		/// This behavior decreases overhead on registry access.
		/// </remarks>
		static class WellknownComponent {
			/// <summary>
			/// Defines a component whose factory runs only when the component is requested for a
			/// deployment: it takes the first product related to the upgrade code, returns null if
			/// there is none, and otherwise builds a CommonProductComponent from that product's
			/// InstallLocation and the given subkey.
			/// </summary>
			static ComponentDefinition DefinePlainComponent(ProductComponentIdentity id, Guid componentUpgradeCode, string subkey) {
				if (id == null) {
					throw new ArgumentNullException("id");
				}

				var definition = id.DefineWith(deployment => {
					var installedProducts = MsiApi.GetRelatedProducts(componentUpgradeCode);

					var productCode = installedProducts.FirstOrDefault();
					// FirstOrDefault yields Guid.Empty for an empty sequence, so this catches the
					// not-installed case.
					if (productCode == default(Guid)) {
						return null;
					}

					string location = MsiApi.GetInfo(productCode, "InstallLocation");

					return new CommonProductComponent(deployment, location, subkey);
				});

				// IsComponentInstalled reads this Guid back to check installation without calling
				// the factory.
				definition.Metadata = componentUpgradeCode;
				return definition;
			}

			/// <summary>
			/// Same lookup as DefinePlainComponent, but the result is an ExecutableProductComponent
			/// that also carries the executable file name and an optional process name, null by
			/// default.
			/// </summary>
			static ComponentDefinition DefineExecutableComponent(ProductComponentIdentity id, Guid componentUpgradeCode, string subkey, string executable, string processName = null) {
				if (id == null) {
					throw new ArgumentNullException("id");
				}

				var definition = id.DefineWith(deployment => {
					var installedProducts = MsiApi.GetRelatedProducts(componentUpgradeCode);

					var productCode = installedProducts.FirstOrDefault();
					if (productCode == default(Guid)) {
						return null;
					}

					string location = MsiApi.GetInfo(productCode, "InstallLocation");

					return new ExecutableProductComponent(deployment, location, subkey, executable, processName);
				});

				definition.Metadata = componentUpgradeCode;
				return definition;
			}

			/// <summary>
			/// Server definitions for both products share the Server identity and subkey and differ
			/// only in the upgrade code searched.
			/// </summary>
			public static readonly ComponentDefinition RmsServer = DefinePlainComponent(RmsComponentId.Server, ComponentUpgradeCodeGuid.RmsServer, DeploymentRegistry.ServerSubKey);
			public static readonly ComponentDefinition ChainServer = DefinePlainComponent(RmsComponentId.Server, ComponentUpgradeCodeGuid.ChainServer, DeploymentRegistry.ServerSubKey);
			/// <summary>
			/// Both back-office definitions name the same executable; which one is found depends on
			/// the package upgrade code.
			/// </summary>
			public static readonly ComponentDefinition RmsOffice = DefineExecutableComponent(RmsComponentId.BackOffice, ComponentUpgradeCodeGuid.RmsOffice, DeploymentRegistry.BackOfficeSubKey, "BackOffice.exe");
			public static readonly ComponentDefinition ChainOffice = DefineExecutableComponent(RmsComponentId.BackOffice, ComponentUpgradeCodeGuid.ChainOffice, DeploymentRegistry.BackOfficeSubKey, "BackOffice.exe");
			public static readonly ComponentDefinition Front = DefineExecutableComponent(RmsComponentId.Front, ComponentUpgradeCodeGuid.Front, DeploymentRegistry.FrontSubKey, "Brarovo.Front.Main.exe");
			/// <summary>
			/// Agent is looked up by the Front package's upgrade code, so it is reported installed
			/// exactly when that package is, and it is built as a plain component under the Front
			/// subkey.
			/// </summary>
			public static readonly ComponentDefinition Agent = DefinePlainComponent(RmsComponentId.Agent, ComponentUpgradeCodeGuid.Front, DeploymentRegistry.FrontSubKey);
		}

		#region Product deployment

		/// <summary>
		/// Implementation of deployment handler for product installed with Wix bundle.
		/// </summary>
		sealed class ProductDeployment : ProductDeploymentBase<WixBundleDeployment> {

			#region Public methods and properties

			/// <inheritDoc />
			public ProductDeployment(string bundleCode, WixBundleDeployment context) : base(context) {
				// Null and empty codes are both rejected because the code becomes part of the
				// registry path read below.
				if (string.IsNullOrEmpty(bundleCode))
					throw new ArgumentException("bundleCode");
				BundleCode = bundleCode;
			}

			string BundleCode {
				get;
				set;
			}

			/// <inheritDoc />
			protected override string InternalGetProductProperty(ProductProperty property) {

				// Each call reopens the bundle's Uninstall entry in the 32-bit view, so values
				// reflect the registry at the time of the call; a removed entry yields null.
				using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)) {
					using (var bundle = localMachine.OpenSubKey(IO.Path.Combine(DeploymentRegistry.SoftwareUninstallRootKey,
						BundleCode))) {
						if (bundle == null) {
							return null;
						}

						switch (property) {
							case ProductProperty.Name:
								return bundle.GetValue(DeploymentRegistry.UninstallBundleDisplayNameValue, string.Empty).ToString();

							case ProductProperty.Version:
								return bundle.GetValue(DeploymentRegistry.UninstallBundleVersionValue, "0.0.0.0").ToString();

							case ProductProperty.InstallPath:
								return bundle.GetValue(DeploymentRegistry.UninstallBundleInstallLocationValue, string.Empty).ToString();

							default:
								// Any other ProductProperty value is rejected, with its numeric
								// value carried in the exception.
								throw new InvalidEnumArgumentException("property", (int)property, property.GetType());
						}
					}
				}
			}

			/// <inheritDoc />
			protected override bool IsComponentInstalled(ProductComponentIdentity identity) {
				// Without a definition, or with Metadata that is not a Guid as set by the Define
				// methods, the component is treated as absent.
				var componentDefinition = Context.GetComponentDefinition(identity);
				if (componentDefinition == null || !(componentDefinition.Metadata is Guid)) {
					return false;
				}

				var code = (Guid)componentDefinition.Metadata;
				// Any non-empty related product code counts as installed; a sequence holding only
				// Guid.Empty gives false.
				return MsiApi.GetRelatedProducts(code).Any(guid => guid != Guid.Empty);
			}
			#endregion
		}
		#endregion

		/// <summary>
		/// Registry key paths and value names used by the providers and by the Uninstall lookups.
		/// </summary>
		static class DeploymentRegistry {
			#region Common registry properties

			public const string ManufacturerRegistryRootKey = @"Software\braratro";

			public const string RmsSubkey = "RMS";
			public const string ChainSubkey = "Chain";

			public const string ServerSubKey = "Server";
			public const string FrontSubKey = "Front";
			public const string BackOfficeSubKey = "BackOffice";

			#endregion

			#region Control Panel registry properties

			// WiX MSI-bundle records upgrade codes for uninstall operation
			public const string SoftwareUninstallRootKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
			/// <summary>
			/// Value names read from a bundle's Uninstall entry; the upgrade code value is read as
			/// a multi-string array.
			/// </summary>
			public const string UninstallBundleUpgradeCodeValue = "BundleUpgradeCode";
			public const string UninstallBundleDisplayNameValue = "DisplayName";
			public const string UninstallBundleVersionValue = "BundleVersion";
			public const string UninstallBundleInstallLocationValue = "InstallLocation";

			#endregion

			#region Classes registry properties

			public const string ClassesInstallerDependentsKeyFormat = @"Installer\Dependencies\{0}\Dependents"; // {0} = UpgradeCode

			#endregion

			public const string SupportComponentRootKey = @"Software\braratro\Support";
		}
		#endregion
	}
}
