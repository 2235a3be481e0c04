/*
 * A sequence of zero or one value: the parameterless constructor yields nothing, and the other
 * yields its value once, even if that value is null.
 */
using System.Collections;
using System.Collections.Generic;

public class Maybe<T> : IEnumerable, IEnumerable<T>
{
    IEnumerable<T> Values { get; set; }
    public Maybe()
    {
        Values = new T[] { };
    }
    public Maybe(T value)
    {
        Values = new[] { value };
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public IEnumerator<T> GetEnumerator()
    {
        return Values.GetEnumerator();
    }

}
