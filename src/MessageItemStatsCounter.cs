/// <summary>
/// Message payload naming an item with a value; a string converts implicitly into one with Value 1.
/// </summary>
public class MessageItemStatsCounter
{
    public string Item;
    public int Value = 1;

    public static implicit operator MessageItemStatsCounter(string item)
    {
        return new MessageItemStatsCounter {Item = item};
    }
}
