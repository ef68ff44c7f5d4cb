/*
 * Identifies one restriction within one module by pairing a module id with a restriction id, and
 * compares by value so it can act as a dictionary or set key.
 */
using System;
using System.Runtime.Serialization;

namespace Brarovo.Licensing.Core
{
    [DataContract(Namespace = "")]
    public sealed class RestrictionKey : IEquatable<RestrictionKey>
    {
        [DataMember]
        private readonly int moduleId;
        [DataMember]
        private readonly RestrictionId second;

        public RestrictionKey(int moduleId, RestrictionId restrictionId)
        {
            this.moduleId = moduleId;
            this.second = restrictionId;
        }

        public override int GetHashCode()
        {
            // Multiplying before XOR keeps swapped pairs apart: with 1 and 2 as the underlying
            // values, (1, 2) gives 397 ^ 2 = 399, while (2, 1) gives 794 ^ 1 = 795.
            return moduleId.GetHashCode() * 397 ^ second.GetHashCode();
        }

        public bool Equals(RestrictionKey other)
        {
            if (other == null)
                return false;
            return moduleId == other.moduleId && second == other.second;
        }

        public override bool Equals(object obj)
        {
            // Null and objects of other types compare unequal instead of failing the cast.
            if (obj == null || !(obj is RestrictionKey))
                return false;
            return Equals((RestrictionKey)obj);
        }

        public override string ToString()
        {
            return string.Format("[{0}, {1}]", moduleId, second);
        }
    }
}
