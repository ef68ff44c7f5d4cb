/*
 * Map of restriction values keyed by module and restriction. PutState returns a changed copy and
 * leaves the original untouched, so a state once built never changes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Brarovo.Framework.Common;
using Brarovo.Licensing.Core;

namespace Brarovo.Licensing.Client
{
	/// <summary>
	/// Состояние ограничений по (модулю, ограничению).
	/// </summary>
	[DataContract(Namespace = "")]
	public sealed class RestrictionsState
	{
		[DataMember]
		private readonly Dictionary<RestrictionKey, object> states;

		public RestrictionsState()
		{
			states = new Dictionary<RestrictionKey, object>();
		}

		public RestrictionsState(Dictionary<RestrictionKey, object> states)
		{
			if (states == null) throw new ArgumentNullException(nameof(states));
			// The given dictionary is copied, so later changes by the caller don't reach this
			// state.
			this.states = new Dictionary<RestrictionKey, object>(states);
		}

		public bool IsStatePresent(int moduleId, RestrictionId restrictionId)
		{
			return states.ContainsKey(new RestrictionKey(moduleId, restrictionId));
		}

		/// <returns>Новое состояние с заданным значением.</returns>
		public RestrictionsState PutState(int moduleId, RestrictionId restrictionId, object value)
		{
			// Copying before the write is what keeps the current instance unchanged.
			var result = new RestrictionsState(states);
			result.states[new RestrictionKey(moduleId, restrictionId)] = value;
			return result;
		}

		public T GetStateSafe<T>(int moduleId, RestrictionId restrictionId, T defaultValue)
		{
			// Anything that isn't a T, null included, gives defaultValue; for example, a stored
			// long read as int gives the default.
			return states.GetOrDefault(new RestrictionKey(moduleId, restrictionId)) is T value ? value : defaultValue;
		}

		public override string ToString()
		{
			return states.Join("; ", pair => pair.Key + "=" + pair.Value);
		}
	}
}
