/*
 * Stores one object per type as a DataContract-serialized, DES-encrypted file in a folder given at
 * construction. Load and Save share a static lock, so file access is serialized across every
 * instance in the process. Load reports failure by returning false and logging, while Save lets
 * its exceptions propagate.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

using Brarovo.Framework.Common;

namespace Brarovo.Licensing.Client
{
	internal sealed class LicenseInformationAccessor : ILicenseInformationAccessor
	{
		private const string FileExt = ".lic";

		private static readonly object syncObj = new object();
		private static readonly Func<ICryptoTransform> encryptor;
		private static readonly Func<ICryptoTransform> decryptor;

		/// <summary>
		/// Key and IV are fixed for the process. Each call to a factory creates a fresh transform,
		/// so every stream gets its own.
		/// </summary>
		static LicenseInformationAccessor()
		{
			var key = Encoding.ASCII.GetBytes("KEY_PLCH");
			var iv = Encoding.ASCII.GetBytes("IV_PLCHD");
			var dCryptoServiceProvider = new DESCryptoServiceProvider();
			encryptor = () => dCryptoServiceProvider.CreateEncryptor(key, iv);
			decryptor = () => dCryptoServiceProvider.CreateDecryptor(key, iv);
		}

		private static CryptoStream GetCryptoStream(CryptoStreamMode mode, Stream baseStream)
		{
			var transform = mode == CryptoStreamMode.Write ? encryptor() : decryptor();
			return new CryptoStream(baseStream, transform, mode);
		}

		private readonly string licenseInformationFolder;

		internal LicenseInformationAccessor(string licenseInformationFolder)
		{
			this.licenseInformationFolder = licenseInformationFolder;
		}

		private static T Decrypt<T>(Stream baseStream)
		{
			using (var cryptoStream = GetCryptoStream(CryptoStreamMode.Read, baseStream))
			{
				var serializer = new DataContractSerializer(typeof(T));
				return (T)serializer.ReadObject(cryptoStream);
			}
		}

		public bool Load<T>(out T obj)
		{
			var log = LogFactory.Instance.GetLogger(typeof(LicenseInformationAccessor));
			obj = default(T);

			// The file name comes from the type's short name, so a type named Settings maps to
			// Settings.lic.
			var path = Path.Combine(licenseInformationFolder, typeof(T).Name + FileExt);
			log.DebugFormat("Try load '{0}' from '{1}'", typeof(T).Name, path);

			lock (syncObj)
			{
				if (!File.Exists(path))
				{
					log.Debug("File not found.");
					return false;
				}
				try
				{
					using (var baseStream = new FileStream(path, FileMode.Open, FileAccess.Read))
					{
						// An empty file is logged as an error and counted as not loaded instead of
						// being passed to the decryptor.
						if (baseStream.Length == 0)
						{
							log.Error("File is empty.");
							return false;
						}

						obj = Decrypt<T>(baseStream);
						return true;
					}
				}
				catch (Exception ex)
				{
					log.Error("Loading failed.", ex);
					return false;
				}
			}
		}

		private static void Encrypt<T>(Stream baseStream, T obj)
		{
			using (var cryptoStream = GetCryptoStream(CryptoStreamMode.Write, baseStream))
			{
				var serializer = new DataContractSerializer(typeof(T));
				serializer.WriteObject(cryptoStream, obj);
				// This writes the padded last block. Without it the file could be truncated and
				// fail to decrypt.
				cryptoStream.FlushFinalBlock();
			}
		}

		public void Save<T>(T obj)
		{
			var path = Path.Combine(licenseInformationFolder, typeof(T).Name + FileExt);
			lock (syncObj)
			{
				// FileMode.Create truncates any existing file, and WriteThrough asks the OS to
				// bypass its write cache.
				using (var baseStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough))
				{
					Encrypt(baseStream, obj);
				}
			}
		}
	}
}
