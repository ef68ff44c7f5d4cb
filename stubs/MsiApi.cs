// Stand-in for Windows Installer (msi.dll), which this machine lacks. It answers from the registry
// data that Windows Installer keeps: the related products of an upgrade code are the value names
// (packed product codes) under HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\<packed upgrade code>,
// and a product's properties are the values of HKLM\Software\Microsoft\Windows\CurrentVersion\Uninstall\{PRODUCT-CODE}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace Brarovo.Deployment
{
    public static class MsiApi
    {
        private const string UpgradeCodesKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\";
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";

        // Свойства продукта Windows Installer и значения записи удаления, где они хранятся.
        private static readonly Dictionary<string, string> PropertyValueNames = new Dictionary<string, string>
        {
            ["InstallLocation"] = "InstallLocation",
            ["VersionString"] = "DisplayVersion",
            ["ProductName"] = "DisplayName"
        };

        public static IEnumerable<Guid> GetRelatedProducts(Guid upgradeCode)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(UpgradeCodesKey + Packed(upgradeCode.ToString("N"))))
                return key == null ? new Guid[0] : key.GetValueNames().Select(name => Guid.ParseExact(Packed(name), "N")).ToArray();
        }

        public static string GetInfo(Guid productCode, string property)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(UninstallKey + productCode.ToString("B")))
                return key?.GetValue(PropertyValueNames[property])?.ToString();
        }

        public static string GetProductName(Guid productCode)
        {
            return GetInfo(productCode, "ProductName");
        }

        /// <summary>
        /// Windows Installer packs a GUID by reversing each of its first three groups and each byte of the rest;
        /// packing twice gives the GUID back.
        /// </summary>
        private static string Packed(string hex)
        {
            var builder = new StringBuilder();
            var offset = 0;
            foreach (var length in new[] { 8, 4, 4, 2, 2, 2, 2, 2, 2, 2, 2 })
            {
                builder.Append(hex.Substring(offset, length).Reverse().ToArray());
                offset += length;
            }
            return builder.ToString();
        }
    }
}
