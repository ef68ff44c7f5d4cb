/*
 * Immutable value that identifies a connection by module number, connection Guid and local flag.
 * Equality and hashing cover all three fields, so instances can act as dictionary or set keys.
 */
using System;

namespace Brarovo.Licensing.Client
{
	public struct ConnectionInfo : IEquatable<ConnectionInfo>
	{
		private readonly int moduleId;
		private readonly Guid connectionId;
		private readonly bool isLocal;

		public ConnectionInfo(int moduleId, Guid connectionId, bool isLocal)
		{
			this.moduleId = moduleId;
			this.connectionId = connectionId;
			this.isLocal = isLocal;
		}

		public int ModuleId
		{
			get { return moduleId; }
		}

		public Guid ConnectionId
		{
			get { return connectionId; }
		}

		public bool IsLocal
		{
			get { return isLocal; }
		}

		#region Equality and comparison
		/// <summary>
		/// Two values are equal only when all three fields match. Keep this in step with
		/// GetHashCode.
		/// </summary>
		public bool Equals(ConnectionInfo other)
		{
			return moduleId == other.moduleId
				&& connectionId.Equals(other.connectionId)
				&& isLocal.Equals(other.isLocal);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			return obj is ConnectionInfo && Equals((ConnectionInfo)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				var result = moduleId;
				// Each field is mixed in by multiplying the running hash by 397 and then XORing
				// the next field's hash. The unchecked block lets the multiplication wrap instead
				// of throwing under checked builds.
				result = result * 397 ^ connectionId.GetHashCode();
				result = result * 397 ^ isLocal.GetHashCode();
				return result;
			}
		}
		#endregion
	}
}
