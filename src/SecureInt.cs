using System;

/// <summary>
/// An int that is not held in plain form: it is stored XOR-ed with a mask that changes on every
/// set.
/// </summary>
[Serializable]
public class SecureInt
{
    private static readonly Random MaskSource = new Random();

    private int _mask;
    private int _maskedValue;

    public SecureInt(int value)
    {
        Value = value;
    }

    public int Value
    {
        get { return _maskedValue ^ _mask; }
        set
        {
            _mask = MaskSource.Next(int.MinValue, int.MaxValue);
            _maskedValue = value ^ _mask;
        }
    }
}
