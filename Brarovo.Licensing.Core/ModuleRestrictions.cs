/*
 * Holds one module's restrictions, keyed by restriction id, for serialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Licensing.Core
{
    /// <summary>
    /// Short element names i, k and v keep entries compact, and data written under other names
    /// would no longer match.
    /// </summary>
    [CollectionDataContract(ItemName = "i", KeyName = "k", IsReference = false, Name = "ModuleRestrictions", Namespace = "", ValueName = "v")]
    public sealed class ModuleRestrictions : Dictionary<RestrictionId, Restriction>
    {
    }
}
