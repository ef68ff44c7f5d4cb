/*
 * Keeps one requested connection id per module, so repeated requests reuse the same id until
 * ResetRequested drops it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Brarovo.Framework.Common;

namespace Brarovo.Licensing.Client
{
	/// <summary>
	/// Идентификаторы запрошенных соединений по модулям; хранятся, пока запрос не сброшен.
	/// </summary>
	[DataContract(Namespace = "")]
	public sealed class RequestedConnections
	{
		[DataMember]
		private readonly Dictionary<int, Guid> connectionIds = new Dictionary<int, Guid>();

		public Guid GetRequestedOrRequestNew(int moduleId)
		{
			Guid connectionId;
			// The first request for a module creates and stores a new id, and later requests
			// return that id; after a reset, the next request creates a fresh one.
			if (!connectionIds.TryGetValue(moduleId, out connectionId))
				connectionIds[moduleId] = connectionId = Guid.NewGuid();
			return connectionId;
		}

		public void ResetRequested(int moduleId)
		{
			connectionIds.Remove(moduleId);
		}

		public override string ToString()
		{
			return connectionIds.Join("; ", pair => string.Format("({0}, {1})", pair.Key, pair.Value));
		}
	}
}
