/// <summary>
/// Specializes ButtonCallback to an int payload with no added members.
/// </summary>
public class IntButtonCallback : ButtonCallback<int>
{
}
