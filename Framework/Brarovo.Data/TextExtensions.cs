using System.Collections.Generic;
using Brarovo.Framework.Common;

namespace Brarovo.Data
{
    public static class TextExtensions
    {
        /// <summary>
        /// Текст перечисления: элементы через запятую в квадратных скобках.
        /// </summary>
        public static string AsText<T>(this IEnumerable<T> items)
        {
            return "[" + items.Join(", ") + "]";
        }
    }
}
