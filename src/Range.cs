/*
 * Defines a generic Min/Max pair, serialized to XML as Start and End, with an index accessor. The
 * int, float and Vector2 versions have single-value constructors that make a span one unit above
 * the value.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;

[Serializable]
[XmlTypeAttribute("IntRange", IncludeInSchema = true)]
public class IntRange : Range<int>
{
    public IntRange()
    {
    }
    /// <summary>
    /// Example: IntRange(5) gives Min 5 and Max 6.
    /// </summary>
    public IntRange(int value)
    {
        Min = value;
        Max = Min + 1;
    }
    public IntRange(int min, int max)
    {
        Min = min;
        Max = max;
    }
}

[Serializable]
public class Vector2Range : Range<Vector2>
{
    public Vector2Range()
    {
    }
    public Vector2Range(Vector2 value)
    {
        Min = value;
        // Adds one to both components, so (2, 3) gives Max (3, 4).
        Max = Min + Vector2.up + Vector2.right;
    }
}

[Serializable]
public class FloatRange : Range<float>
{
    public FloatRange()
    {
    }
    public FloatRange(float min)
    {
        Min = min;
        Max = Min + 1;
    }
    public FloatRange(float min, float max)
    {
        Min = min;
        Max = max;
    }
}

public class Range<T>
{
    [XmlElement("Start")]
    public T Min;

    [XmlElement("End")]
    public T Max;

    [XmlIgnore]
    public T this[int index]
    {
        get
        {
            // Index 0 reads Min; any other index, negatives included, reads Max.
            return index == 0 ? Min : Max;
        }
        set
        {
            if (index == 0)
            {
                Min = value;
            }
            else
            {
                Max = value;
            }
        }
    }

    public Range()
    {
        Max = Min = default(T);
    }
}
