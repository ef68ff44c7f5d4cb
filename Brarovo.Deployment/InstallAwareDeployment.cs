/*
 * Describes the RMS and Chain editions as MSI-installed deployment providers that find their
 * product by upgrade code through MsiApi. DefineInstance builds each provider from an edition and
 * registry subkeys, and WithComponent then attaches definitions from WellknownComponent, whose
 * factories build component objects for a deployment. InternalGetProduct returns a
 * ProductDeployment only when at least one product with the upgrade code is installed. That object
 * reads the name, version and install path from MSI. It decides whether a component is installed
 * from a registry flag, and falls back to an MSI lookup for components that carry their own
 * upgrade code.
 */
using System;
using System.Linq;
using System.IO;

using System.ComponentModel;
using Brarovo.Framework.Common.Office;

namespace Brarovo.Deployment
{
	/// <summary>
	/// Deployment manager for MSI-based products (discovered through their upgrade codes)
	/// </summary>
	internal sealed class InstallAwareDeployment : DeploymentBase
	{
		/// <summary>
		/// Upgrade code of the MSI product.
		/// </summary>
		public Guid UpgradeCode { get; private set; }

		/// <summary>
		/// Upgrade codes passed to MsiApi.GetRelatedProducts to find the installed product codes of
		/// each product.
		/// </summary>
		private static class UpgradeCodeGuid
		{
			// {4178D3CA-2A42-4115-8279-D88980552D99}
			public static readonly Guid Rms = new(0x4178d3ca, 0x2a42, 0x4115, 0x82, 0x79, 0xd8, 0x89, 0x80, 0x55, 0x2d, 0x99);

			// {8ABE93EA-0B21-47A4-BA37-C8C4256C1319}
			public static readonly Guid Chain = new(0x8abe93ea, 0x0b21, 0x47a4, 0xba, 0x37, 0xc8, 0xc4, 0x25, 0x6c, 0x13, 0x19);

			// {6EC3F5F1-21C4-4417-8190-3950684A857B}
			public static readonly Guid FineReaderEngine = new(0x6ec3f5f1, 0x21c4, 0x4417, 0x81, 0x90, 0x39, 0x50, 0x68, 0x4a, 0x85, 0x7b);
		}

		private static class WellknownComponent
		{
			private static ComponentDefinition DefinePlainComponent(ProductComponentIdentity id, string subfolder)
			{
				if (id == null)
					throw new ArgumentNullException(nameof(id));

				return id.DefineWith(deployment =>
					new CommonProductComponent(deployment, subfolder));
			}

			private static ComponentDefinition DefineExecutableComponent(ProductComponentIdentity id, 
				string subfolder, string executable, string processName = null)
			{
				if (id == null)
					throw new ArgumentNullException(nameof(id));

				return id.DefineWith(deployment =>
					new ExecutableProductComponent(deployment, subfolder, null, executable, processName));
			}

			/// <summary>
			/// Variant for a component shipped as its own MSI product; its folder is resolved from
			/// that product's InstallLocation when the factory runs, not when the definition is
			/// created.
			/// </summary>
			private static ComponentDefinition DefineExecutableComponent(ProductComponentIdentity id,
				Guid componentUpgradeCode, string subfolder, string subkey, string executable, string processName = null)
			{
				if (id == null)
					throw new ArgumentNullException(nameof(id));

				var def = id.DefineWith(deployment =>
				{
					// Guid is a value type, so FirstOrDefault yields Guid.Empty when no related
					// product is installed, and the factory then returns null instead of a
					// component.
					var componentCode = MsiApi.GetRelatedProducts(componentUpgradeCode).FirstOrDefault();
					if (componentCode == Guid.Empty) return null;
					var installFolder = MsiApi.GetInfo(componentCode, "InstallLocation");
					// A null subfolder uses the install location unchanged, as the
					// FineReaderEngine definition below does.
					var componentFolder = subfolder == null ? installFolder : Path.Combine(installFolder, subfolder);
					return new ExecutableProductComponent(deployment, componentFolder, subkey, executable, processName);
				});

				// Storing the upgrade code as Metadata lets IsComponentInstalled fall back to an
				// MSI check when the registry flag is absent.
				def.Metadata = componentUpgradeCode;
				return def;
			}

			public static readonly ComponentDefinition Server = DefinePlainComponent(RmsComponentId.Server, subfolder: "Server");

			public static readonly ComponentDefinition Office = DefineExecutableComponent(RmsComponentId.BackOffice, 
				subfolder: "Office", executable: "BackOffice.exe");

			public static readonly ComponentDefinition Front = DefineExecutableComponent(RmsComponentId.Front,
				subfolder: "Front.Net", executable: "braratroFront.Net.exe");

			public static readonly ComponentDefinition Agent = DefinePlainComponent(RmsComponentId.Agent, subfolder: "Front.Net");

			public static readonly ComponentDefinition FineReaderEngine = DefineExecutableComponent(CommonComponentId.FineReaderEngine, UpgradeCodeGuid.FineReaderEngine,
				subfolder: null, subkey: DeploymentRegistry.FineReaderEngineKey, executable: "Engine80LicenseManager.exe");
		}

		public static readonly IDeploymentProvider Rms = DefineInstance(UpgradeCodeGuid.Rms, BackVisualizationMode.RMS, DeploymentRegistry.RmsSubkey)
			.WithComponent(WellknownComponent.Server)
			.WithComponent(WellknownComponent.Office)
			.WithComponent(WellknownComponent.Front)
			.WithComponent(WellknownComponent.Agent)
			.WithComponent(WellknownComponent.FineReaderEngine);

		/// <summary>
		/// Chain gets Server, Office and FineReaderEngine only; Front and Agent are attached to RMS
		/// alone.
		/// </summary>
		public static readonly IDeploymentProvider Chain = DefineInstance(UpgradeCodeGuid.Chain, BackVisualizationMode.Chain, DeploymentRegistry.ChainSubkey)
			.WithComponent(WellknownComponent.Server)
			.WithComponent(WellknownComponent.Office)
			.WithComponent(WellknownComponent.FineReaderEngine);

		private static InstallAwareDeployment DefineInstance(Guid upgradeCode, BackVisualizationMode edition, string registryProductSubkey)
		{
			return new InstallAwareDeployment
			{
				UpgradeCode = upgradeCode,
				Edition = edition,
				ManufacturerRegistryRootKey = DeploymentRegistry.ManufacturerRegistryRootKey,
				ProductRegistrySubkey = registryProductSubkey
			};
		}

		protected override IProductDeployment InternalGetProduct()
		{
			return MsiApi.GetRelatedProducts(UpgradeCode).Any() ? new ProductDeployment(this) : null;
		}

		private sealed class ProductDeployment : ProductDeploymentBase<InstallAwareDeployment>
		{
			private const string StringInstalledValue = "Yes";

			private Guid? productCode;

			public ProductDeployment(InstallAwareDeployment context) : base(context)
			{
			}

			private Guid ProductCode
			{
				get
				{
					// Looked up on first use and cached for the life of this object. First cannot
					// fail at that moment only because InternalGetProduct found a related product
					// before creating this object. When several related products exist, the first
					// one returned is used.
					if (!productCode.HasValue)
						productCode = MsiApi.GetRelatedProducts(Context.UpgradeCode).First();
					return productCode.Value;
				}
			}

			protected override string InternalGetProductProperty(ProductProperty property)
			{
				switch (property)
				{
					case ProductProperty.Name:
						return MsiApi.GetProductName(ProductCode);
					case ProductProperty.Version:
						return MsiApi.GetInfo(ProductCode, "VersionString");
					case ProductProperty.InstallPath:
						return MsiApi.GetInfo(ProductCode, "InstallLocation");
					default:
						// Any other ProductProperty value throws instead of returning null.
						throw new InvalidEnumArgumentException(nameof(property), (int)property, property.GetType());
				}
			}

			protected override bool IsComponentInstalled(ProductComponentIdentity id)
			{
				if (id == null)
					throw new ArgumentNullException(nameof(id));

				var definition = Context.GetComponentDefinition(id);
				// The value name is built from the component name, so Server gives
				// ServerInstalled.
				object installedValue = GetProductRegistryValue(null, string.Format(DeploymentRegistry.InstalledValueNameFormat, id.Name));
				// Only definitions with a Guid in Metadata, here FineReaderEngine, get this
				// fallback; an installed MSI product is mapped to Yes so that both paths reach the
				// same comparison.
				if (installedValue == null && definition.Metadata is Guid componentUpgradeCode)
					installedValue = MsiApi.GetRelatedProducts(componentUpgradeCode).Any() ? StringInstalledValue : null;

				var installed = installedValue != null ? installedValue.ToString() : null;
				// The value is compared as text ignoring case, so Yes or YES counts, but a numeric
				// 1 becomes "1" and does not.
				return !string.IsNullOrEmpty(installed) && installed.Equals(StringInstalledValue, StringComparison.InvariantCultureIgnoreCase);
			}
		}

		private static class DeploymentRegistry
		{
			public const string FineReaderEngineKey = "Software\\Brarovo\\FineReaderEngine";
			public const string ManufacturerRegistryRootKey = "Software\\Brarovo";
			public const string RmsSubkey = "braratroRMS";
			public const string ChainSubkey = "braratroChain";
			public const string InstalledValueNameFormat = "{0}Installed";
		}
	}
}
