using System;
using System.Collections.Generic;

using Brarovo.Framework.Common;

namespace Brarovo.Licensing.Client
{
	/// <summary>
	/// Главный сервис лицензирования.
	/// </summary>
	public interface IMainLicenseService
	{
		/// <param name="requests">Пары (идентификатор соединения, модуль).</param>
		GetConnectionsResponse GetConnections(IReadOnlyCollection<Pair<Guid, int>> requests, TimeSpan? timeout);

		/// <exception cref="BrarovoException">Сервис не освободил соединения.</exception>
		void ReleaseConnections(TimeSpan timeout, Guid[] connectionIds);

		bool IsValidConnectionIdForModule(int moduleId, Guid connectionId);

		bool GetDeveloperSandboxModeInfo();
	}
}
