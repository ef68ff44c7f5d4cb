/*
 * Maps module ids to their restriction sets, using the same short i, k and v element names.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brarovo.Licensing.Core
{
    [CollectionDataContract(ItemName = "i", KeyName = "k", IsReference = false, Name = "RestrictionsByModules", Namespace = "", ValueName = "v")]
    public sealed class RestrictionsByModules : Dictionary<int, ModuleRestrictions>
    {
    }
}
