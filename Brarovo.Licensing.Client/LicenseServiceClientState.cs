using System;
using System.Runtime.Serialization;

namespace Brarovo.Licensing.Client
{
	/// <summary>
	/// Состояние, полученное от главного сервиса: хеши лицензии и ограничений, срок действия.
	/// </summary>
	[DataContract(Namespace = "")]
	public sealed class LicenseServiceClientState
	{
		[DataMember]
		public int LicenseHash { get; set; }

		[DataMember]
		public int RestrictionsStateHash { get; set; }

		[DataMember]
		public DateTime ValidTill { get; set; }

		public override string ToString()
		{
			return string.Format("LicenseHash={0} RestrictionsStateHash={1} ValidTill={2}", LicenseHash, RestrictionsStateHash, ValidTill);
		}
	}
}
