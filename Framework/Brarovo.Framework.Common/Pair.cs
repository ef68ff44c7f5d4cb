/*
 * Pair is an immutable holder of two values set once in its constructor; Tuples.Pair builds one
 * with inferred type arguments.
 */
namespace Brarovo.Framework.Common
{
    public class Pair<T1, T2>
    {
        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; }

        public T2 Second { get; }
    }

    public static class Tuples
    {
        public static Pair<T1, T2> Pair<T1, T2>(T1 first, T2 second)
        {
            return new Pair<T1, T2>(first, second);
        }
    }
}
