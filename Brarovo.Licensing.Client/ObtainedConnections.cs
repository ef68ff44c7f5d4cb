/*
 * Serializable record of connections got from the main license service, kept as a list of module
 * id and connection id pairs with a set id and a revision. The id is created lazily by
 * InitialaizeIdAndRevisionIfDefault. The revision changes only through IncrementRevision, and
 * AddRange and RemoveRange leave it alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Brarovo.Framework.Common;

namespace Brarovo.Licensing.Client
{
	/// <summary>
	/// Соединения, полученные от главного сервиса, с идентификатором и ревизией набора.
	/// </summary>
	[DataContract(Namespace = "")]
	public sealed class ObtainedConnections
	{
		[DataMember]
		private Guid id;
		[DataMember]
		private long revision;
		[DataMember]
		private readonly List<ObtainedConnection> connections = new List<ObtainedConnection>();

		public Guid Id
		{
			get { return id; }
		}

		public long Revision
		{
			get { return revision; }
		}

		public void InitialaizeIdAndRevisionIfDefault()
		{
			// A set that already has an id keeps both the id and its revision; only an empty id
			// gets a new id and revision zero.
			if (id != Guid.Empty)
				return;
			id = Guid.NewGuid();
			revision = 0;
		}

		public void IncrementRevision()
		{
			revision++;
		}

		public IEnumerable<ObtainedConnection> GetConnections()
		{
			return connections;
		}

		public ObtainedConnection TryGet(Guid connectionId)
		{
			// Each lookup returns the first match or null; AddRange appends items as they come, so
			// duplicate pairs can exist.
			return connections.FirstOrDefault(c => c.ConnectionId == connectionId);
		}

		public ObtainedConnection TryGet(int moduleId)
		{
			return connections.FirstOrDefault(c => c.ModuleId == moduleId);
		}

		public ObtainedConnection TryGet(int moduleId, Guid connectionId)
		{
			return connections.FirstOrDefault(c => c.ModuleId == moduleId && c.ConnectionId == connectionId);
		}

		public void AddRange(IEnumerable<ObtainedConnection> items)
		{
			connections.AddRange(items);
		}

		public void RemoveRange(IEnumerable<ObtainedConnection> items)
		{
			// ObtainedConnection doesn't override Equals, so removal matches the very same
			// instances, not equal module and connection ids.
			var removed = new HashSet<ObtainedConnection>(items);
			connections.RemoveAll(removed.Contains);
		}

		public override string ToString()
		{
			return string.Format("Id={0} Revision={1} Connections={2}", id, revision, connections.Join("; ", c => string.Format("({0}, {1})", c.ModuleId, c.ConnectionId)));
		}
	}

	[DataContract(Namespace = "")]
	public sealed class ObtainedConnection
	{
		[DataMember]
		private readonly int moduleId;
		[DataMember]
		private readonly Guid connectionId;

		public ObtainedConnection(int moduleId, Guid connectionId)
		{
			this.moduleId = moduleId;
			this.connectionId = connectionId;
		}

		public int ModuleId
		{
			get { return moduleId; }
		}

		public Guid ConnectionId
		{
			get { return connectionId; }
		}
	}
}
