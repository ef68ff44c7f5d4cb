using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Framework.Common;

namespace Brarovo.Data
{
    public static class EntityExtensions
    {
        /// <summary>
        /// Упорядочивает сущности по имени на языке пользователя.
        /// </summary>
        public static IOrderedEnumerable<T> OrderByNameLocal<T>(this IEnumerable<T> entities)
            where T : NamedEntity
        {
            return entities.OrderBy(entity => entity.NameLocal, StringComparer.CurrentCulture);
        }

        /// <summary>
        /// Имена сущностей через запятую.
        /// </summary>
        public static string AsString<T>(this IEnumerable<T> entities)
            where T : NamedEntity
        {
            return entities.Join(", ", entity => entity.NameLocal);
        }
    }
}
