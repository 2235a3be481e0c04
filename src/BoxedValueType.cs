/*
 * Wraps a struct in a serializable reference type, with implicit conversions both ways so the
 * wrapper can stand in for the bare value.
 */
using UnityEngine;
using System;

[Serializable]
public class BoxedValueType<T> where T : struct
{
    public T Value;

    public BoxedValueType()
    {
        Value = new T();
    }

    public BoxedValueType(T value)
    {
        Value = value;
    }

    public override string ToString()
    {
        return Value.ToString();
    }

    public static implicit operator T(BoxedValueType<T> d)
    {
        return d.Value;
    }

    public static implicit operator BoxedValueType<T>(T value)
    {
        return new BoxedValueType<T>(value);
    }
}
