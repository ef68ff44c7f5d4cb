/*
 * Pairs a restriction id with a threshold of any type, and has no setters, so both fields are
 * filled only by deserialization.
 */
using System.Runtime.Serialization;

namespace Brarovo.Licensing.Core
{
    [DataContract (Namespace = "")]
    [KnownType(typeof(Restrictions.ConnectionsAndExpirations))]
    public sealed class Restriction
    {
        [DataMember]
        private RestrictionId id;
        /// <summary>
        /// Because the threshold is typed as object, the KnownType attribute lets the serializer
        /// read a ConnectionsAndExpirations stored here.
        /// </summary>
        [DataMember]
        private object threshold;

        public Restriction (){}

        public RestrictionId Id 
        { 
            get { return id; }
        }

        public object Threshold 
        { 
            get { return threshold; }
        }
    }
}
