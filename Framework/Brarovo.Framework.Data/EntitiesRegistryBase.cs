/*
 * Keeps one process-wide map from a name to a Type, shared by every subclass because the
 * dictionary is static on the base; AddType writes to it and TryGetType reads from it, both under
 * a lock on the dictionary itself.
 */
using System;
using System.Collections.Generic;
using Brarovo.Framework.Common;

namespace Brarovo.Framework.Data
{
    /// <summary>
    /// Реестр типов сущностей по именам, под которыми они приходят в XML.
    /// </summary>
    public abstract class EntitiesRegistryBase
    {
        private static readonly Dictionary<string, Type> typesByName = new Dictionary<string, Type>();

        public static void AddType(Type type, string name)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (name == null) throw new ArgumentNullException(nameof(name));
            // Registering an existing name replaces the earlier type; names are matched with the
            // default ordinal, case-sensitive string comparison.
            lock (typesByName)
                typesByName[name] = type;
        }

        internal static Type TryGetType(string name)
        {
            lock (typesByName)
                return typesByName.GetOrDefault(name);
        }
    }
}
