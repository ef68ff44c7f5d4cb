/*
 * Result of a license connections request: a status, plus the rejected module id exactly when the
 * status isn't Success.
 */
using System;

namespace Brarovo.Licensing.Client
{
	public sealed class GetConnectionsResponse
	{
		public enum ResponseStatus
		{
			Success,
			Unlicensed,
			Expired,
			Exceeded
		}

		private readonly ResponseStatus status;
		private readonly int? rejectedModuleId;

		public GetConnectionsResponse(ResponseStatus status, int? rejectedModuleId = null)
		{
			// Success with a module id, or a failure status without one, throws; for example
			// Expired with module 5 passes, and Success with 5 throws.
			if ((status == ResponseStatus.Success) == rejectedModuleId.HasValue)
				throw new ArgumentOutOfRangeException("status", status, "Either status must be success or rejected module id must have value.");

			this.status = status;
			this.rejectedModuleId = rejectedModuleId;
		}

		public ResponseStatus Status
		{
			get { return status; }
		}

		public int RejectedModuleId
		{
			get
			{
				// Reading the id of a Success response throws instead of returning a default.
				if (!rejectedModuleId.HasValue)
					throw new InvalidOperationException("This is success response, here is no rejected module id.");

				return rejectedModuleId.Value;
			}
		}

		public override string ToString()
		{
			return rejectedModuleId.HasValue ? string.Format("Module {0} rejected: {1}", rejectedModuleId.Value, status) : status.ToString();
		}
	}
}
