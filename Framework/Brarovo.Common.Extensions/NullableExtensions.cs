namespace Brarovo.Common.Extensions
{
    public static class NullableExtensions
    {
        /// <summary>
        /// Значение, а без него — значение типа по умолчанию, которое заменяет отсутствующее.
        /// </summary>
        public static T GetValueOrFakeDefault<T>(this T? value)
            where T : struct
        {
            return value ?? default(T);
        }
    }
}
