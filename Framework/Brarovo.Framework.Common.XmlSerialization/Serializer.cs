/*
 * Reads an object of type T from an XML string with DataContractSerializer. When the flag is set,
 * a private resolver lets a type name that the serializer's known types cannot map be looked up by
 * that name in EntitiesRegistryBase.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Brarovo.Framework.Data;

namespace Brarovo.Framework.Common.XmlSerialization
{
    /// <summary>
    /// Чтение объектов из XML контракта данных.
    /// </summary>
    public static class Serializer
    {
        /// <param name="useEntitiesRegistry">Находить типы, зарегистрированные в <see cref="EntitiesRegistryBase"/>, по их именам.</param>
        public static T Deserialize<T>(string xml, bool useEntitiesRegistry)
        {
            if (xml == null) throw new ArgumentNullException(nameof(xml));
            var settings = new DataContractSerializerSettings();
            if (useEntitiesRegistry)
                settings.DataContractResolver = new EntitiesRegistryResolver();
            using (var reader = XmlReader.Create(new StringReader(xml)))
                return (T)new DataContractSerializer(typeof(T), settings).ReadObject(reader);
        }

        private sealed class EntitiesRegistryResolver : DataContractResolver
        {
            public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
            {
                // Known types take priority. Only a name they cannot map goes to
                // EntitiesRegistryBase.TryGetType, which receives the type name but not its
                // namespace.
                return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null) ?? EntitiesRegistryBase.TryGetType(typeName);
            }

            public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
            {
                // Writing uses only the default resolution, so the registry affects reading only.
                return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
            }
        }
    }
}
