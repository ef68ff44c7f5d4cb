using System;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace Brarovo.Deployment
{
	internal static class GuidExtensions
	{
		private const string UpgradeCodeRegistryKey =
			"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UpgradeCodes";

		// Fiddly GUID layout yadda yadda
		// https://docs.microsoft.com/en-us/windows/win32/msi/registering-a-product
		// https://docs.microsoft.com/en-us/windows/win32/msi/productcode
		private static readonly int[] GuidRegistryFormatPattern = { 8, 4, 4, 2, 2, 2, 2, 2, 2, 2, 2 }; 
		private static readonly Regex PackedGuidFormat = new(@"^[0-9a-fA-F]{32}$",
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);

		/// <summary>
		/// Searches for upgrade code of a product based on its product code within MSI database entries.
		/// </summary>
		/// <param name="productCode">The product code.</param>
		/// <returns>The corresponding upgrade code if it was found. <code>null</code> otherwise.</returns>
		public static Guid? GetUpgradeCode(Guid productCode)
		{
			string productCodeSearchString = productCode.GetPacked();

			using (var upgradeCodes = Registry.LocalMachine.OpenSubKey(UpgradeCodeRegistryKey))
			{
				if (upgradeCodes == null) return null;
				foreach (string packedUpgradeCode in upgradeCodes.GetSubKeyNames())
				{
					using (var upgradeCodeKey = upgradeCodes.OpenSubKey(packedUpgradeCode))
					{
						if (upgradeCodeKey == null) continue;

						var packedProductCodes = upgradeCodeKey.GetValueNames();
						if (packedProductCodes.Any(s => s.IndexOf(productCodeSearchString, StringComparison.OrdinalIgnoreCase) >= 0))
						{
							var packedGuid = upgradeCodeKey.Name.Split('\\').LastOrDefault();
							return packedGuid.GetUnpackedGuid();
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Converts <see cref="Guid"/> to packed format used in registry by MSI.
		/// </summary>
		/// <returns>Packed format of GUID</returns>
		public static string GetPacked(this Guid guid)
		{
			return guid.ToString("N").Reverse(GuidRegistryFormatPattern);
		}

		/// <summary>
		/// Converts packed (registry) string GUID representation to <see cref="Guid"/>
		/// </summary>
		/// <returns>Unpacked version of GUID</returns>
		/// <exception cref="FormatException">If passed string is not a valid GUID (packed)</exception>
		public static Guid GetUnpackedGuid(this string packedGuid)
		{
			if (packedGuid == null || !PackedGuidFormat.IsMatch(packedGuid))
				throw new FormatException(nameof(packedGuid));

			packedGuid = packedGuid.Reverse(GuidRegistryFormatPattern);
			return Guid.ParseExact(packedGuid, "N");
		}

		private static string Reverse(this string value, params int[] pattern)
		{
			var builder = new StringBuilder();
			int offset = 0;
			foreach (int blockLength in pattern)
			{
				builder.Append(new string(Enumerable.Reverse(value.Substring(offset, blockLength)).ToArray()));
				offset += blockLength;
			}
			return builder.ToString();
		}
	}
}
